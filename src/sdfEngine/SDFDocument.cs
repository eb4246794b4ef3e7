/*
 * Opens an SDF file and reads its header, tables and page headers into memory. After checking the
 * tag and version, open uses the head table's offsets to read the font, image, colour, format,
 * page and link sections in that order, all through one shared input stream. Pages read here hold
 * only their headers; readAllPageData later loads a page's blocks through the same stream, so
 * every read depends on the position the previous one left. Pages whose index is below FIRSTPAGE
 * are master pages, and page numbers passed to gethighLightText count from FIRSTPAGE. The class
 * also keeps an in-memory list of page annotations and computes highlight rectangles for ranges of
 * words.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

using ZensaVel.sdfEngine.FontUtils;

namespace ZensaVel.sdfEngine
{
    public class SDFDocument
    {
        /// <summary>
        /// Two separate option sets: the QURAN_ values and the FO_ values reuse the same bit
        /// positions, so a bit from one set reads as a different option in the other.
        /// </summary>
        public static int QURAN_IGNORE_DIACS = 0x00000004;
        public static int QURAN_IGNORE_MARKS = 0x00000001;
        public static int QURAN_ENTIRE_WORD = 0x00000002;
        public static int QURAN_ABSOLUTE_MATCH = 0x00000008;

        public static int FO_MATCHCASE        = 0x00000001;		// search is case-sensitive
        public static int FO_FULLWORD         = 0x00000002;		// must whole part only
        public static int FO_IGNOREDIACS      = 0x00000004;		// ignore dyer's alef, madda & hamza above alef
        public static int FO_IGNOREYADOTS     = 0x00000008;		// follow alef maksoura to alef maksora & yaa
        public static int FO_IGNOREALEFHAMZA  = 0x00000010;		// alephs w/o hamzah to alephs w/ hamza
        public static int FO_BACKWORD         = 0x00000020;		// search backwords

        private string fileName;
        private FileStream bis;
        private SDFDataInputStream dis;

        private short version;
        private SDFImage[] images;
        private short nImages;

        private Color[] colors;
        private short nColors;

        private string[] fonts;
        private short nFonts;

        private SDFFormat[] formats;
        private short nFormats;

        private SDFPage[] pages;
        private short nPages;

        /// <summary>
        /// Block type codes with the same values as SDFPage's GLYPHS_BLOCK to OVAL_BLOCK constants,
        /// which are the ones SDFPage.readAllData switches on.
        /// </summary>
        public static int GLYPHSBLOCK = 1;
        public static int PICTUREBLOCK = 2;
        public static int LINEBLOCK = 3;
        public static int RECTBLOCK = 4;
        public static int RRECTBLOCK = 5;
        public static int OVALBLOCK = 6;

        public static int SDF_PICT = 0;
        public static int SDF_PICT_GRADIENT = 1;

        public static int LINEAR_GRADIENT = 0;
        public static int CIRCULAR_GRADIENT = 1;

        /// <summary>
        /// Page indices below this value are master pages; getNPagesNoMasters, gethighLightText and
        /// the links loop in open all offset by it, and SDFPage only follows master numbers below
        /// it.
        /// </summary>
        public static int FIRSTPAGE = 52;

        public enum SDF_VERSION { I_VERSION_2 = 200 }

        // Bits of SDFFormat.style.
        [Flags]
        public enum SDF_FONT_STYLE { I_FS_ITALIC = 1, I_FS_BOLD = 2, I_FS_UNDERLINE = 4 }

        /// <summary>
        /// Static, so it is shared by every document in the process: the first open call creates it
        /// and installs the font file from the resources folder beside the executable, and later
        /// opens reuse it.
        /// </summary>
        public static FontInstaller fontInstaller = null;

        /// <summary>
        /// One page size read from the pages section; every SDFPage reports these values as its own
        /// width and height.
        /// </summary>
        private int pgWidth, pgHeight;
        /// <summary>
        /// Created only at the end of open, so addMark, removeMark and getMark need a completed
        /// open call first.
        /// </summary>
        private List<Annotation> marks; // to mark pages with notes

        /// <summary>
        /// Throws when the tag is not sdf1, when the version is not I_VERSION_2 (200), or when a
        /// section tag other than link is missing from the head table; failures in the links
        /// section alone are ignored.
        /// </summary>
        public void open(string fileName)
        {
            this.fileName = fileName;
            int i;

            // open the file
            try
            {
                // FileShare.Read lets other readers open the same file while this document holds
                // it.
                bis = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception e)
            {
                throw e;
            }
            dis = new SDFDataInputStream(bis);

            // check to see if it is an SDF file or not
            string tag = dis.readTag();
            if (!tag.Equals("sdf1"))
            {
                throw new Exception("This is not a valid SDF file.");
            }

            // get the file version
            version = dis.readSDFShort();
            if (version != (int)SDF_VERSION.I_VERSION_2)
            {
                throw new Exception("Incorrect SDF version.");
            }

            // skip unused header bytes
            int l = dis.readSDFInt();
            // The header carries its own length, which is read first and then passed to skipSDF
            // before the head table.
            dis.skipSDF(l);

            // The head table must be read before any section, since each section below is found by
            // its tag through getOffset, passed to skipSDF, and then read as a count followed by
            // that many records.
            SDFHeadTable headTable = new SDFHeadTable();
            headTable.readHeadTable(dis);

            // info block
            i = headTable.getOffset("cmnt");
            dis.skipSDF(i);
            int iStartOffset = (int)dis.readSDFUnsignedInt();

            // fonts block
            i = headTable.getOffset("font");
            dis.skipSDF(i);
            nFonts = dis.readSDFShort();
            fonts = new string[nFonts];

            // Runs only on the first open in the process; the null check keeps the font file from
            // being installed again.
            if(null==fontInstaller){
                fontInstaller = new FontInstaller();
                fontInstaller.installFonts(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\resources\\udf.udf",108,106);
            }

            // Each font name is a fixed 42-byte record, cut at the first zero byte or kept whole
            // when there is none; e.g. bytes 41 42 43 00 followed by other bytes give k = 3 and a
            // three-character name.
            for (int j = 0; j < nFonts; j++)
            {
                byte[] b=dis.ReadBytes(42);
                int k=0;
                for(;k < b.Length && b[k] != 0;k++){}
                string fn=SDFDataInputStream.byteArrayToStr(b);
                fonts[j] = fn.Substring(0,k);
            }

            // images block
            i = headTable.getOffset("imge");
            dis.skipSDF(i);
            nImages = dis.readSDFShort();
            images = new SDFImage[nImages];
            for (int j = 0; j < nImages; j++)
            {
                images[j] = new SDFImage();
                images[j].read(dis);
            }

            i = headTable.getOffset("colr");
            dis.skipSDF(i);
            nColors = dis.readSDFShort();
            colors = new Color[nColors];
            // Each colour takes four bytes; the first three are passed to FromRgb in reverse
            // order, so the first byte read becomes the blue channel and the third the red one,
            // and the fourth byte is dropped.
            for (int j = 0; j < nColors; j++)
            {
                int r = dis.ReadByte();
                int g = dis.ReadByte();
                int b = dis.ReadByte();
                dis.ReadByte();
                colors[j] = Color.FromRgb((byte)b, (byte)g, (byte)r);
            }

            // formats block
            i = headTable.getOffset("frmt");
            dis.skipSDF(i);
            nFormats = dis.readSDFShort();
            formats = new SDFFormat[nFormats];
            for (int j = 0; j < nFormats; j++)
            {
                formats[j] = new SDFFormat();
                formats[j].read(dis);
            }

            // pages block
            i = headTable.getOffset("page");
            dis.skipSDF(i);


            // The page size comes before the page count and applies to the whole document.
            pgWidth = dis.readSDFInt();
            pgHeight = dis.readSDFInt();

            nPages = dis.readSDFShort();
            pages = new SDFPage[nPages];
            // Only page headers are read here; each page's blocks are loaded later, on demand, by
            // readAllPageData.
            for (int j = 0; j < nPages; j++)
            {
                pages[j] = new SDFPage(this, j);
                pages[j].read(dis);
                // Index alone decides the role: indices 0 to FIRSTPAGE - 1 are masters, every
                // later page is a content page.
                if (j < FIRSTPAGE)
                {
                    pages[j].setIsMaster(true);
                }
                else
                {
                    pages[j].setIsMaster(false);
                }
            }

            // links block
            try
            {
                // Master pages have no link entries: the link headers for all pages from FIRSTPAGE
                // on are read first, then each page's link records and texts. Any exception,
                // including the one getOffset throws when there is no link tag, is swallowed, so
                // the document still opens with the remaining pages' link data unread.
                i = headTable.getOffset("link");
                dis.skipSDF(i);
                for (int j = SDFDocument.FIRSTPAGE; j < nPages; j++)
                {
                    pages[j].readLinkHeader(dis);
                }
                for (int j = SDFDocument.FIRSTPAGE; j < nPages; j++)
                {
                    pages[j].readLinks(dis);
                }
            }
            catch (Exception e)
            {
            }
            marks = new List<Annotation>();
        }

        /// <summary>
        /// Takes a zero-based index that counts master pages, and returns null outside 0 to nPages
        /// - 1 instead of throwing.
        /// </summary>
        public SDFPage getSDFPage(int pgNo)
        {
            if (pgNo < 0 || pgNo > nPages - 1)
            {
                return null;
            }
            return pages[pgNo];
        }

        /// <summary>
        /// No range check; the page loads its blocks through the shared stream and does nothing
        /// when they are already loaded.
        /// </summary>
        public void readAllPageData(int pgNo)
        {
            pages[pgNo].readAllData(dis);
        }

        /// <summary>
        /// Negative when the file holds fewer than FIRSTPAGE pages.
        /// </summary>
        public int getNPagesNoMasters() { return nPages - SDFDocument.FIRSTPAGE; }
        public int getNPagesWithMasters() { return nPages; }


        public short getVersion() { return version; }

        public SDFImage getSDFImage(int imageIndex)
        {
            return images[imageIndex];
        }

        /// <summary>
        /// Closes the reader before the FileStream under it; any exception is written to the
        /// console, not thrown.
        /// </summary>
        public void close()
        {
            try
            {
                dis.Close();
                bis.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public int getPgWidth() { return pgWidth; }
        public int getPgHeight() { return pgHeight; }

        /// <summary>
        /// These index lookups have no range check, so an index beyond the tables read in open
        /// raises IndexOutOfRangeException.
        /// </summary>
        public SDFFormat getFormat(short fmtIndex) { return formats[fmtIndex]; }
        public Color[] getColors() { return colors; }
        public short getNColors() { return nColors; }
        public short getNFormats() { return nFormats; }
        public Color getColor(short colorIndex) { return colors[colorIndex]; }
        public string getFontName(short fontIndex) { return fonts[fontIndex]; }

        /// <summary>
        /// Returns one rectangle per line from startLineNo to endLineNo of one block. It returns
        /// null when an argument is below 1, when the end comes before the start, or when the
        /// block's type is not exactly SDFGlyphsBlock. All arguments are one-based, and pageNo
        /// counts from the first non-master page. The page's data must already be loaded, since
        /// getBlock reads the blocks array that SDFPage.readAllData fills.
        /// </summary>
        public Rect[] gethighLightText(int pageNo, int blockSeq, int startLineNo, int startWordNo, int endLineNo, int endWordNo)
        {
            Rect[] result = null;

            int space = 0;
            int rX;

            // Convert every one-based argument to a zero-based index before the checks below.
            pageNo--;
            blockSeq--;
            startLineNo--;
            startWordNo--;
            endLineNo--;
            endWordNo--;

            if (pageNo < 0 || blockSeq < 0 || startLineNo < 0 || startWordNo < 0)
                return null;
            if (endLineNo < startLineNo)
                return null;
            if (endLineNo == startLineNo && endWordNo < startWordNo)
                return null;

            // pageNo 1 becomes 0 and then maps to page index FIRSTPAGE, the first non-master page.
            SDFPage page = getSDFPage(pageNo + SDFDocument.FIRSTPAGE);

            // GetType equality needs the exact type, so a subclass of SDFGlyphsBlock also leaves
            // result null.
            if (page.getBlock(blockSeq).GetType().Equals(typeof(SDFGlyphsBlock)))
            {
                space = endLineNo - startLineNo + 1;
                result = new Rect[space];

                for (int k = 0; k < space; k++)
                {
                    result[k] = new Rect();
                }

                // Word and line coordinates are multiplied by 15 and offset by the block's across
                // and down values to give rectangle positions, then truncated to int.
                double across = page.getBlock(blockSeq).data.across;
                double down = page.getBlock(blockSeq).data.down;
                // nWords includes the trailing space word that SDFLine.readAllData appends, so
                // nWords - 2 is the last real word; a negative value means the line has no real
                // words and gets an empty rectangle.
                int maxWordIndex = page.getBlock(blockSeq).data.lines[startLineNo].nWords - 2;
                if (maxWordIndex < 0)
                {
                    result[0].X = 0;
                    result[0].Y = 0;
                    result[0].Width = 0;
                    result[0].Height = 0;
                }
                else
                {
                    // The first line runs from the left edge of its last word to the right edge of
                    // startWordNo, so its words are laid out right to left; e.g. across 0, last
                    // word x 10, start word x 40 and width 8 give X 150, right edge 720 and Width
                    // 570.
                    result[0].X = (int)(across + page.getBlock(blockSeq).data.lines[startLineNo].words[maxWordIndex].x * 15);
                    result[0].Y = (int)(down + page.getBlock(blockSeq).data.lines[startLineNo].top * 15);
                    int xtemp = (int)(across + (page.getBlock(blockSeq).data.lines[startLineNo].words[startWordNo].x + page.getBlock(blockSeq).data.lines[startLineNo].words[startWordNo].width) * 15);
                    int ytemp = (int)(down + page.getBlock(blockSeq).data.lines[startLineNo].bottom * 15);
                    // When a following line exists, its top rX is greater than X and it lies above
                    // this line's bottom, the bottom is clipped to rX so the rectangle stops at
                    // the next line.
                    if (startLineNo + 1 < page.getBlock(blockSeq).data.nLines)
                    {
                        rX = (int)(down + page.getBlock(blockSeq).data.lines[startLineNo + 1].top * 15);
                        if (rX > result[0].X && ytemp > rX)
                            ytemp = rX;
                    }
                    result[0].Width = xtemp - result[0].X;
                    result[0].Height = ytemp - result[0].Y;

                }
                int e;
                // Middle lines are covered in full, from the last word's left edge to the right
                // edge of word 0; a line without real words gets X and Y of 0 and keeps its zero
                // size.
                for (e = 1; e < space - 1; e++)
                {
                    maxWordIndex = page.getBlock(blockSeq).data.lines[e + startLineNo].nWords - 2;
                    int xtempRec = 0;
                    int ytempRec = 0;
                    if (maxWordIndex < 0)
                    {
                        result[e].X = 0;
                        result[e].Y = 0;
                    }
                    else
                    {
                        result[e].X = (int)(across + page.getBlock(blockSeq).data.lines[e + startLineNo].words[maxWordIndex].x * 15);
                        result[e].Y = (int)(down + page.getBlock(blockSeq).data.lines[e + startLineNo].top * 15);
                        xtempRec = (int)(across + (page.getBlock(blockSeq).data.lines[e + startLineNo].words[0].x + page.getBlock(blockSeq).data.lines[e + startLineNo].words[0].width) * 15);
                        ytempRec = (int)(down + page.getBlock(blockSeq).data.lines[e + startLineNo].bottom * 15);

                        if (e + startLineNo + 1 < page.getBlock(blockSeq).data.nLines)
                        {
                            rX = (int)(down + page.getBlock(blockSeq).data.lines[e + startLineNo + 1].top * 15);
                            if (rX > result[e].X && ytempRec > rX)
                                ytempRec = rX;
                        }
                        result[e].Width = xtempRec - result[e].X;
                        result[e].Height = ytempRec - result[e].Y;
                    }
                }
                // An endWordNo that names the trailing space word is moved back to the last real
                // word.
                if (endWordNo == page.getBlock(blockSeq).data.lines[endLineNo].nWords - 1)
                {
                    endWordNo--;
                }
                if (endWordNo < 0)
                { result[space - 1].X = 0; result[space - 1].Y = 0; result[space - 1].Width = 0; result[space - 1].Height = 0; }
                else
                {
                    // temp keeps the X already set on this rectangle, which the single-line case
                    // below needs after X is replaced.
                    int temp = (int)result[space - 1].X;
                    result[space - 1].X = (int)(across + page.getBlock(blockSeq).data.lines[endLineNo].words[endWordNo].x * 15);
                    // With several lines, the last rectangle runs from endWordNo's left edge to
                    // the right edge of word 0, clipped to the next line as above.
                    if (space > 1)
                    {
                        result[space - 1].Y = (int)(down + page.getBlock(blockSeq).data.lines[endLineNo].top * 15);
                        int xtempRecLast = (int)(across + (page.getBlock(blockSeq).data.lines[endLineNo].words[0].x + page.getBlock(blockSeq).data.lines[endLineNo].words[0].width) * 15);
                        int ytempRecLast = (int)(down + page.getBlock(blockSeq).data.lines[endLineNo].bottom * 15);
                        if (endLineNo + 1 < page.getBlock(blockSeq).data.nLines)
                        {
                            rX = (int)(down + page.getBlock(blockSeq).data.lines[endLineNo + 1].top * 15);
                            if (rX > result[space - 1].X && ytempRecLast > rX)
                                ytempRecLast = rX;
                        }
                        result[space - 1].Width = xtempRecLast - result[space - 1].X;
                        result[space - 1].Height = ytempRecLast - result[space - 1].Y;
                    }
                    else
                    {
                        // Single line: X moves right to endWordNo's left edge and Width shrinks by
                        // the same amount, so the right edge stays at startWordNo; e.g. X 150 and
                        // Width 570 with an end word at 300 give X 300 and Width 420.
                        result[space - 1].Width -= (int)(across + page.getBlock(blockSeq).data.lines[endLineNo].words[endWordNo].x * 15 - temp);
                    }
                }
            }
            return result;
        }


        public int getBookId()
        {
            // The id is the hash of the file name string, so different path strings for the same
            // file give different ids.
            return getSdfURL().GetHashCode();
        }

        public string getSdfURL()
        {
            return fileName;
        }

        public void addMark(Annotation a)
        {
            this.marks.Add(a);
        }

        public void removeMark(Annotation a)
        {
            marks.Remove(a);
        }

        /// <summary>
        /// Builds a new list on each call with the annotations whose PageNoB1 equals pageNo, in the
        /// order they were added; the list is empty when none match.
        /// </summary>
        public List<Annotation> getMark(int pageNo)
        {
            List<Annotation> theList = new List<Annotation>();
            for (int i = 0; i < marks.Count; i++)
            {
                if (marks[i].PageNoB1 == pageNo)
                    theList.Add(marks[i]);
            }
            return theList;
        }
    }
}
