/*
 * Walks the words of one SDF page in a reading order built from its glyph blocks, optionally
 * limited to a rectangle. Begin keeps the glyph blocks that overlap the rectangle and orders them
 * with sortBlocksOnLocation. It then flattens their lines into sortedLines, which the line-moving
 * methods index. The position is shared state: line and currentLineIndex pick the line, and word
 * is null before a line's first word or after its last. getNextWord and getPreviousWord step
 * through that state, while getLineAt and getWordAt jump to a given position.
 */
using ZensaVel.sdfEngine;


using System.Windows;
using System.Collections.Generic;
namespace ZensaVel
{
    public class SDFWordIterator : ZenrinixDocWordIterator
    {
        SDFPage page;
        /// <summary>
        /// Current line for word stepping; becomes null once a walk runs past either end of
        /// sortedLines, while currentLineIndex stays at the edge index.
        /// </summary>
        SDFLine line;
        /// <summary>
        /// Null means no word of the current line has been taken yet, so the next step starts at an
        /// edge word.
        /// </summary>
        SDFWord word;
        SDFBlock[] sortedBlocks;
        SDFLine[] sortedLines;
        int currentLineIndex;
        public SDFWord CurrentWord { get { return word; } }
        public SDFLine CurrentLine { get { return sortedLines[currentLineIndex]; } }
        /// <summary>
        /// Converts the engine's page index to a 1-based number: a page whose getPageIndex equals
        /// FIRSTPAGE reports 1.
        /// </summary>
        public override int CurrentPageIndexB1 { get { return page.getPageIndex() - SDFDocument.FIRSTPAGE + 1; } }
        public override int CurrentLineIndex { get { return currentLineIndex; } }
        public override int CurrentWordIndex { get { return word.wordIndex; } }
        public override bool IsCurWordLastWord
        { 
            get 
            {
                    // getWordAt and the forward walk count wordIndex from 0 in reading order in
                    // either direction, and SDFLine.readAllData appends one space after the line's
                    // last word, so that word is at nWords - 2.
                    return CurrentWordIndex == sortedLines[currentLineIndex].nWords - 2;
            } 
        }
        public SDFWordIterator(ZenrinixSDFDoc sdfDoc, int pgIndex, ZenrinixDoc.ReadingOrder ro, bool startFromBegnining, Dictionary<string, string> ep) : this(sdfDoc, pgIndex, ro, startFromBegnining, ep, default(Rect))
        {
        }

		
		public SDFWordIterator(ZenrinixSDFDoc sdfDoc, int pgIndex, ZenrinixDoc.ReadingOrder ro, bool startFromBegnining, Dictionary<string, string> ep, Rect rct) 
		{
			// pgIndex goes through getNativePageIndexB0 before the engine lookup, so callers pass
			// the document's own index.
			SDFPage sdfPage = sdfDoc.SdfDocObject.getSDFPage(sdfDoc.getNativePageIndexB0(pgIndex));

			extractionOptions = ep;
			// reset clears the position fields but not extractionOptions, which were set just
			// before it.
			reset();
			page = sdfPage;
			
			// Block and line data must be loaded before Begin inspects the page's blocks.
			if (!sdfPage.isPageDataRead())
			{
				sdfDoc.SdfDocObject.readAllPageData(sdfDoc.getNativePageIndexB0(pgIndex));
			}
			if (rct.Width == 0)
				Begin(page);
			else
				Begin(page, rct);

 				// Starting at the last line suits a backward walk with getPreviousWord; word is
 				// null, so the first step takes the line's edge word.
 				line = startFromBegnining ? GetFirstLine() : GetLastLine();
			direction = ro;
			word = null;
		}

		/// <summary>
		/// Unlike the other constructor, this one neither loads page data nor sets
		/// extractionOptions or direction.
		/// </summary>
		public SDFWordIterator(SDFPage pg)
		{
			page = pg;
			Begin(page);
            line = GetFirstLine();			
            word = null;
		}

		public override void reset() 
		{
		    page = null;
		    line = null;
		    word = null;
		    sortedBlocks = null;
		    sortedLines = null;
		    
		    currentLineIndex = 0;
		}
		
		SDFLine getLineAt(int idx)
		{
            SDFLine newLine = null;
            // Out-of-range indexes return null and leave line, currentLineIndex and word unchanged.
            if (idx >= 0 && idx < GetNumLines())
            {
                newLine = sortedLines[idx];
                line = newLine;
                currentLineIndex = idx;
                word = null;
            }
            return newLine;
         }
            

        public SDFWord getWordAt(int lineIndex, int wordIndex)
        {
            // A failed line lookup leaves the iterator where it was, but a valid line index moves
            // it even if wordIndex is then rejected.
            SDFLine line = getLineAt(lineIndex); 
            if (line == null)
                return null;
            if ((wordIndex < 0) || (wordIndex > line.nWords - 1))
                return null;
            
            // On success the iterator's current word moves here, and getLineAt has moved the
            // current line used by getNextSDFWord and getPreviousWord to its line.
            word = line.words[wordIndex];
            return word;
        }

        /// <summary>
        /// Each call advances one word within line; at the end of a line (or on an empty line) it
        /// returns null with bNewLine set and moves to the next line.
        /// </summary>
        public SDFWord getNextSDFWord(ref bool bNewLine)
        {
            bNewLine = false;
            if (line == null)
                return null;
            
            if (line.nWords == 0)
                word = null;
            else if (word == null)
                word = line.words[0];
            else if (word.wordIndex == (line.nWords - 1))
                word = null;
            else
                word = line.words[word.wordIndex + 1];

            // If the the last word was the last word of the line
            // get the next line otherwise return
            if (word == null)
            {
                // After the last line GetNextLine returns null, so later calls return null with
                // bNewLine false; word stays null, so the next line starts at words[0].
                line = GetNextLine();
                bNewLine = true;
                return null;
            }
            
            return word;
         }

         /// <summary>
         /// For a line holding words a and b this yields a, b, then the line break, then the next
         /// line's words; null means the page is exhausted.
         /// </summary>
         public override string getNextWord()
         {
             bool bNewLine = false;
             SDFWord nextWord = getNextSDFWord(ref bNewLine);
            if (nextWord != null)
            {
                string wordStr = nextWord.ToString();

                return ZenrinixDoc.filterWord(wordStr, extractionOptions, true);
            }
            else if (bNewLine == true)
                return "\r\n";
            else
                return null;
         }

         /// <summary>
         /// Steps backward through the same state, skipping empty lines and emitting no line-break
         /// marker; returns null once it moves before the first line.
         /// </summary>
         public override string getPreviousWord()
         {
            while (line != null)
            {
                if (line.nWords == 0)
                    word = null;
                else if (word == null)
                    word = line.words[line.nWords - 1];
                else if (word.wordIndex > 0)
                    word = line.words[word.wordIndex - 1];
                else
                    word = null;

                if (word != null)
                    return ZenrinixDoc.filterWord(word.ToString(), extractionOptions, true);

                // If the word was the first word of the line
                // get the previous line otherwise return

                line = GetPrevLine();
                word = null;
            }


            return null;
         }

        public SDFLine GetNextLine()
        {
            // At the last line currentLineIndex is left unchanged and null is returned.
            if (currentLineIndex < sortedLines.Length - 1)
            {
                return sortedLines[++currentLineIndex];
            }
         else
            return null;
        }

        public SDFLine GetFirstLine()
        {
            currentLineIndex = 0;
            // currentLineIndex is reset to 0 even when there are no lines.
            if (sortedLines.Length == 0)
                return null;
            return sortedLines[currentLineIndex];
        }

        public SDFLine GetPrevLine()
        {
            if (currentLineIndex > 0)
                return sortedLines[--currentLineIndex];
            else
                return null;
        }

        public SDFLine GetLastLine()
        {
            if (sortedLines.Length == 0)
            {
                currentLineIndex = 0;
                return null;
            }

            currentLineIndex = sortedLines.Length - 1;
            return sortedLines[currentLineIndex];
        }

        public int GetNumLines()
        {
            return sortedLines.Length;
        }

        /// <summary>
        /// Holds a block with a copy of its position so the sort can swap entries by value.
        /// </summary>
        private struct LocationData
        {
            public double x;
            public double y;
            public SDFBlock block;
        }

        public void Begin(SDFPage pg)
        {
            Begin(pg, default(Rect));
        }

        public void Begin(SDFPage sDFPage, Rect rc)
        {
            // A zero-width rectangle means the whole page.
            if (rc.Width == 0)
                rc = new Rect(0,0, sDFPage.getWidth(), sDFPage.getHeight());

            LocationData[] locData;
            int i;
            int j;
            int nBlocks;
            int lineTop;
            int lineBottom;
            int nLatinStarts;
            int nExtendedStarts;
            int dir;
            SDFBlock block;
            List<SDFLine> sortedLinesList = new List<SDFLine>();
            locData = new LocationData[sDFPage.getNBlocks()];
            nBlocks = 0;
            nLatinStarts = 0;
            nExtendedStarts = 0;
            for (i = 0; i < sDFPage.getNBlocks(); i++)
            {
                block = sDFPage.getBlock(i);
                if (block.data.type1 == SDFDocument.GLYPHSBLOCK)
                {
                    // A block qualifies when its left edge lies strictly inside the rectangle's
                    // span, or the rectangle's left edge lies strictly inside the block; the
                    // vertical test is the same with down and height.
                    if ((rc.Left < block.data.across && rc.Right > block.data.across)
                        || (rc.Left > block.data.across && rc.Left < block.data.across + block.data.width))
                    {
                        if ((rc.Top < block.data.down && rc.Bottom > block.data.down)
                            || (rc.Top > block.data.down && rc.Top < block.data.down + block.data.height))
                        {
                            locData[nBlocks] = new LocationData();
                            locData[nBlocks].y = block.data.down;
                            locData[nBlocks].x = block.data.across;
                            locData[nBlocks].block = block;

                            // Count the script of the first character to pick the horizontal reading direction.
                            if (block.data.nLines > 0 && block.data.lines[0].nWords > 0 && block.data.lines[0].words[0].nChars > 0)
                            {
                                int firstChar = block.data.lines[0].words[0].chars[0];
                                // Starts in A–Z or a–z count as Latin; starts in 192–237 are
                                // counted separately.
                                if ((firstChar >= 65 && firstChar <= 90) || (firstChar >= 97 && firstChar <= 122))
                                    nLatinStarts++;
                                else if (firstChar >= 192 && firstChar <= 237)
                                    nExtendedStarts++;
                            }
                            nBlocks++;
                        }
                    }
                }
            }

            // dir 1 orders a row by ascending x and dir 0 by descending x; a tie, including no
            // counted starts, gives 0.
            dir = (nExtendedStarts >= nLatinStarts) ? 0 : 1;
            sortBlocksOnLocation(locData, nBlocks, dir);
            SDFBlock[] orderedBlocks = new SDFBlock[nBlocks];

            for (i = 0; i < nBlocks; i++)
                orderedBlocks[i] = locData[i].block;

            for (i = 0; i < nBlocks; i++)
            {
                for (j = 0; j < orderedBlocks[i].data.nLines; j++)
                {
                    // Line edges are scaled by 72000/4800 (15) in integer arithmetic and offset by
                    // the block's down, e.g. top 40 in a block at down 3000 gives 3600.
                    lineTop = (orderedBlocks[i].data.lines[j].top * 72000) / 4800 + orderedBlocks[i].data.down;
                    lineBottom = (orderedBlocks[i].data.lines[j].bottom * 72000) / 4800 + orderedBlocks[i].data.down;
                    // A line is kept when either edge falls inside Top..Bottom inclusive, so a
                    // line with both edges outside is dropped.
                    if ((lineTop >= rc.Top && lineTop <= rc.Bottom) || (lineBottom >= rc.Top && lineBottom <= rc.Bottom))
                        sortedLinesList.Add(orderedBlocks[i].data.lines[j]);
               }
            }
            sortedBlocks = orderedBlocks;
            sortedLines = new SDFLine[sortedLinesList.Count];
            int lnCnt = 0;
            foreach (SDFLine ln in sortedLinesList)
                sortedLines[lnCnt++] = ln;
        }

		/// <summary>
		/// Orders blocks top to bottom, then re-sorts each run of blocks lying within kMaxYDiff of
		/// the run's first block by x in the direction dir selects. Both passes are exchange sorts
		/// in place; zero or one block leaves the array unchanged.
		/// </summary>
		private void sortBlocksOnLocation(LocationData[] locData, int nBlocks, int dir = 0)
		{
			if (nBlocks == 1)
				return;

			// Sort on y direction.


			for (int i = 0; i < nBlocks - 1; i++)
			{
				for (int j = i + 1; j < nBlocks; j++)
				{
					if (locData[i].y > locData[j].y)
					{
						LocationData ld = locData[i];
						locData[i] = locData[j];
						locData[j] = ld;
					}
				}
			}

			// Sort on x direction.

			const int kMaxYDiff = 9600;
			for (int i = 1, left; i < nBlocks; i++)
			{
				// A block more than kMaxYDiff below its predecessor starts no run with it.
				if ((locData[i].y - locData[i - 1].y) > kMaxYDiff)
					continue;

				left = i - 1;
				int right = i;
				// With y ascending, right ends at the last block still within kMaxYDiff of
				// locData[left].
				for (int j = right + 1; j < nBlocks; j++)
				{
					if ((locData[j].y - locData[left].y) > kMaxYDiff)
						continue;

					right = j;
				}

				for (int j = left; j < right; j++)
				{
					for (int k = j + 1; k <= right; k++)
					{
						if (dir == 1)
						{
							if (locData[j].x > locData[k].x)
							{
								LocationData ld = locData[j];
								locData[j] = locData[k];
								locData[k] = ld;
							}
						}
						else
						{
							if (locData[j].x < locData[k].x)
							{
								LocationData ld = locData[j];
								locData[j] = locData[k];
								locData[k] = ld;
							}
						}
					}
				}

				// Together with the loop's increment, the next run is tested from right + 1
				// onward, e.g. y values 0, 5000 and 20000 form a run of blocks 0 and 1 and leave
				// block 2 alone.
				i = right + 1;
			}
		}
    };
}
