// Stand-in for the PDF SDK the program calls (namespace pdftron.PDF), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.ReadingOrderDetector;
using PigWord = UglyToad.PdfPig.Content.Word;

namespace pdftron.PDF
{
    /// <summary>
    /// The words of a page, grouped into lines in reading order. Lines and words are numbered
    /// from 1; words in a line run left to right.
    /// </summary>
    public class TextExtractor
    {
        private List<List<TextWord>> lines = new List<List<TextWord>>();

        public TextExtractor()
        {
        }

        public void Begin(Page page)
        {
            Begin(page, null);
        }

        /// <summary>
        /// Reads the page's text. With a clip rectangle (in PDF user space, its corners in either
        /// order) only the words whose boxes overlap it are kept, and the lines left with no word
        /// are dropped.
        /// </summary>
        public void Begin(Page page, Rect clip)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            List<List<TextWord>> pageLines = page.Doc.GetTextLines(page.GetIndex());
            lines = new List<List<TextWord>>();
            if (clip == null)
            {
                lines.AddRange(pageLines);
                return;
            }

            double left = Math.Min(clip.x1, clip.x2);
            double right = Math.Max(clip.x1, clip.x2);
            double bottom = Math.Min(clip.y1, clip.y2);
            double top = Math.Max(clip.y1, clip.y2);
            foreach (List<TextWord> line in pageLines)
            {
                List<TextWord> kept = new List<TextWord>();
                foreach (TextWord word in line)
                {
                    if (word.x1 < right && word.x2 > left && word.y1 < top && word.y2 > bottom)
                    {
                        kept.Add(word);
                    }
                }
                if (kept.Count > 0)
                {
                    lines.Add(kept);
                }
            }
        }

        public int GetNumLines()
        {
            return lines.Count;
        }

        /// <summary>
        /// The first line; it is not valid when there is no text.
        /// </summary>
        public Line GetFirstLine()
        {
            return new Line(lines, 0);
        }

        public class Line
        {
            private readonly List<List<TextWord>> lines;
            private readonly int index;

            internal Line(List<List<TextWord>> lines, int index)
            {
                this.lines = lines;
                this.index = index;
            }

            public bool IsValid()
            {
                return index >= 0 && index < lines.Count;
            }

            /// <summary>
            /// The next line; past the last line it is not valid.
            /// </summary>
            public Line GetNextLine()
            {
                return new Line(lines, index + 1);
            }

            /// <summary>
            /// The line's number, counted from 1.
            /// </summary>
            public int GetCurrentNum()
            {
                return index + 1;
            }

            public int GetNumWords()
            {
                return IsValid() ? lines[index].Count : 0;
            }

            /// <summary>
            /// Word index0 (counted from 0); it is not valid past the ends of the line.
            /// </summary>
            public Word GetWord(int index0)
            {
                return new Word(IsValid() ? lines[index] : new List<TextWord>(), index0);
            }

            public Word GetFirstWord()
            {
                return GetWord(0);
            }
        }

        public class Word
        {
            private readonly List<TextWord> words;
            private readonly int index;

            internal Word(List<TextWord> words, int index)
            {
                this.words = words;
                this.index = index;
            }

            public bool IsValid()
            {
                return index >= 0 && index < words.Count;
            }

            public string GetString()
            {
                return words[index].text;
            }

            /// <summary>
            /// The word's box in PDF user space, with x1 &lt; x2 and y1 (bottom) &lt; y2 (top).
            /// </summary>
            public Rect GetBBox()
            {
                TextWord w = words[index];
                return new Rect(w.x1, w.y1, w.x2, w.y2);
            }

            /// <summary>
            /// The word's number in its line, counted from 1.
            /// </summary>
            public int GetCurrentNum()
            {
                return index + 1;
            }

            /// <summary>
            /// The next word in the line; past the last word it is not valid.
            /// </summary>
            public Word GetNextWord()
            {
                return new Word(words, index + 1);
            }
        }
    }

    internal class TextWord
    {
        internal readonly string text;
        internal readonly double x1, y1, x2, y2;

        internal TextWord(string text, double x1, double y1, double x2, double y2)
        {
            this.text = text;
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }
    }

    /// <summary>
    /// Groups a page's words into lines. PdfPig's layout analysis finds the text blocks and
    /// lines and the blocks' reading order; in a block the lines run top to bottom and in a line
    /// the words left to right. Nothing here depends on timing, so a page always gives the same
    /// lines.
    /// </summary>
    internal static class PageText
    {
        internal static List<List<TextWord>> GetLines(UglyToad.PdfPig.Content.Page page)
        {
            List<PigWord> words = page.GetWords().Where(w => !string.IsNullOrWhiteSpace(w.Text)).ToList();
            List<List<TextWord>> retVal = new List<List<TextWord>>();
            if (words.Count == 0)
            {
                return retVal;
            }

            List<List<PigWord>> groups;
            try
            {
                groups = layoutLines(words);
            }
            catch (Exception)
            {
                groups = null;
            }
            if (groups == null || groups.Sum(g => g.Count) != words.Count)
            {
                groups = simpleLines(words);
            }

            foreach (List<PigWord> group in groups)
            {
                List<TextWord> line = group.Select(makeWord).ToList();
                if (group[0].TextOrientation == TextOrientation.Horizontal)
                {
                    line = line.OrderBy(w => w.x1).ToList();
                }
                retVal.Add(line);
            }
            return retVal;
        }

        private static List<List<PigWord>> layoutLines(List<PigWord> words)
        {
            DocstrumBoundingBoxes.DocstrumBoundingBoxesOptions options = new DocstrumBoundingBoxes.DocstrumBoundingBoxesOptions();
            options.MaxDegreeOfParallelism = 1;
            IReadOnlyList<TextBlock> blocks = new DocstrumBoundingBoxes(options).GetBlocks(words);
            IEnumerable<TextBlock> ordered = UnsupervisedReadingOrderDetector.Instance.Get(blocks);

            List<List<PigWord>> retVal = new List<List<PigWord>>();
            foreach (TextBlock block in ordered)
            {
                IEnumerable<TextLine> blockLines = block.TextLines;
                if (block.TextOrientation == TextOrientation.Horizontal)
                {
                    blockLines = blockLines.OrderByDescending(l => l.BoundingBox.Top).ThenBy(l => l.BoundingBox.Left);
                }
                foreach (TextLine line in blockLines)
                {
                    if (line.Words.Count > 0)
                    {
                        retVal.Add(line.Words.ToList());
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// The fallback: words from the top down, a word joining the line it overlaps vertically by
        /// at least half the smaller height.
        /// </summary>
        private static List<List<PigWord>> simpleLines(List<PigWord> words)
        {
            List<List<PigWord>> retVal = new List<List<PigWord>>();
            double lineBottom = 0, lineTop = 0;
            foreach (PigWord word in words.OrderByDescending(w => w.BoundingBox.Top).ThenBy(w => w.BoundingBox.Left))
            {
                double bottom = word.BoundingBox.Bottom;
                double top = word.BoundingBox.Top;
                if (retVal.Count > 0)
                {
                    double overlap = Math.Min(top, lineTop) - Math.Max(bottom, lineBottom);
                    double smaller = Math.Min(top - bottom, lineTop - lineBottom);
                    if (overlap > 0 && overlap >= smaller / 2)
                    {
                        retVal[retVal.Count - 1].Add(word);
                        lineBottom = Math.Min(lineBottom, bottom);
                        lineTop = Math.Max(lineTop, top);
                        continue;
                    }
                }
                retVal.Add(new List<PigWord> { word });
                lineBottom = bottom;
                lineTop = top;
            }
            return retVal;
        }

        /// <summary>
        /// For level text the box runs from the first letter's start to the last letter's advance
        /// and spans the font's ascent and descent, so the words of one line in one font share
        /// their top and bottom. Other text gets the box around its glyphs.
        /// </summary>
        private static TextWord makeWord(PigWord word)
        {
            Rect box = Rect.FromPig(word.BoundingBox);
            if (word.TextOrientation == TextOrientation.Horizontal && word.Letters.Count > 0)
            {
                double left = double.MaxValue, right = double.MinValue;
                double bottom = double.MaxValue, top = double.MinValue;
                foreach (Letter letter in word.Letters)
                {
                    left = Math.Min(left, Math.Min(letter.StartBaseLine.X, letter.EndBaseLine.X));
                    right = Math.Max(right, Math.Max(letter.StartBaseLine.X, letter.EndBaseLine.X));
                    PdfRectangle loose = letter.GlyphRectangleLoose;
                    if (loose.Height > 0)
                    {
                        bottom = Math.Min(bottom, loose.Bottom);
                        top = Math.Max(top, loose.Top);
                    }
                }
                if (right > left)
                {
                    box.x1 = left;
                    box.x2 = right;
                }
                if (top > bottom)
                {
                    box.y1 = bottom;
                    box.y2 = top;
                }
            }
            return new TextWord(word.Text, box.x1, box.y1, box.x2, box.y2);
        }
    }
}
