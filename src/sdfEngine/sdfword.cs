/*
 * Holds one word of an SDF page. read fills the fixed header fields from the stream, and
 * readAllData later follows the stored offsets to load the character bytes and glyph records.
 * ToString takes the bytes as Windows-1256 text, makes a .NET string of them and reverses it when
 * it is Arabic.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;




namespace ZensaVel.sdfEngine
{
    public class SDFWord
    {
        public short nChars;
        public int charsOffset;
        public byte[] chars;
        public int wordIndex;
        public short nGlyphs;
        public int glyphsOffset;
        public SDFGlyph[] glyphs;
        public int x;
        public short width;


        /// <summary>
        /// Leaves chars and glyphs null, to be filled only by readAllData; the header order is
        /// character count, offset, glyph count, offset, x, width.
        /// </summary>
        public void read(SDFDataInputStream dis, int wi)
        {
            nChars = dis.readSDFShort();
            charsOffset = dis.readSDFInt();
            chars = null;
            nGlyphs = dis.readSDFShort();
            glyphsOffset = dis.readSDFInt();
            glyphs = null;
            // x is read unsigned, so it ranges from 0 to 65535 and is held in an int.
            x = dis.readSDFUnsignedShort();
            width = dis.readSDFShort();
            
            wordIndex = wi;
        }

        public sealed override string ToString()
        {
            string wo;
            Encoding anEncoding = Encoding.GetEncoding("windows-1256");
            Encoding unicode = Encoding.Unicode;
            // A word with no characters has no chars array and gives an empty string.
            byte[] unicodeBytes = Encoding.Convert(anEncoding, unicode, chars ?? new byte[0]);
            Char[] unicodeChars = new Char[unicode.GetCharCount(unicodeBytes, 0, unicodeBytes.Length)];
            unicode.GetChars(unicodeBytes, 0, unicodeBytes.Length, unicodeChars, 0);
            wo = new String(unicodeChars);
            if (ZenrinixDoc.isArabicStr(wo))
            {
                wo = ZenrinixDoc.reverseArabicStr(wo);
            }
            return wo;
        }

        public void readAllData(SDFDataInputStream dis)
        {
            int i;
            // A zero or negative count reads nothing and leaves the array null from read;
            // characters are loaded before glyphs, each after skipping its own offset.
            if (nChars > 0)
            {
                dis.skipSDF(charsOffset);
                chars = new byte[nChars];
                dis.Read(chars, 0, nChars);
            }
            if (nGlyphs > 0)
            {
                dis.skipSDF(glyphsOffset);
                glyphs = new SDFGlyph[nGlyphs];
                for (i = 0; i < nGlyphs; i++)
                {

                    glyphs[i] = new SDFGlyph();
                    glyphs[i].read(dis);

                }
            }
        }
    }
}
