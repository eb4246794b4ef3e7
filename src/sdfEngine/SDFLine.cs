using System;

namespace ZensaVel.sdfEngine
{
    public class SDFLine
    {
        public Int32 lineBase; // Y- position of the base line of this (arbitrary) line of text
        public Int32 top; // Y- position of the highest part of this (arbitrary) line of text
        public Int32 bottom; // Y- position of the lowest part of this (arbitrary) line of text
        public Int16 nWords; // number of words in this (arbitrary) line of text
        public Int32 wordsOffset;
        public SDFWord[] words;
        public Int32 lineIndex;
        public SDFBlock parentBlock;

        /// <summary>
        /// Header only; words stays null until readAllData.
        /// </summary>
        public void read(SDFDataInputStream dis, SDFBlock pb, int li)
        {
            lineBase = dis.readSDFInt();
            top = dis.readSDFInt();
            bottom = dis.readSDFInt();
            nWords = dis.readSDFShort();
            wordsOffset = dis.readSDFInt();
            words = null;
            lineIndex = li;
            parentBlock = pb;
        }

        public void readAllData(SDFDataInputStream dis)
        {
            // With zero words, words stays null and nWords stays 0, so no space word is appended.
            if (nWords == 0)
            {
                return;
            }
            dis.skipSDF(wordsOffset);
            words = new SDFWord[nWords + 1]; // add one for the last space
            // All word headers are read first, then all word data, in the file's order.
            for (int i = 0; i < nWords; i++)
            {
                words[i] = new SDFWord();
                words[i].read(dis, i);
            }
            for (int i = 0; i < nWords; i++)
            {
                words[i].readAllData(dis);
            }
            // nWords now includes a trailing space word with x 0 and width 0; gethighLightText
            // depends on it. Example: 5 words gives nWords 6, with words[5] as the space. Calling
            // readAllData again would add another, so call it once per line.
            nWords++; // add one for the last space
            words[nWords - 1] = new SDFWord();
            words[nWords - 1].nChars = 1;
            words[nWords - 1].chars = new byte[words[nWords - 1].nChars];
            words[nWords - 1].chars[0] = (byte)' ';
            words[nWords - 1].nGlyphs = 0;
            words[nWords - 1].glyphs = null;
            words[nWords - 1].x = 0;
            words[nWords - 1].width = 0;
            words[nWords - 1].wordIndex = nWords - 1;
        }
    };
}
