/*
 * Wraps a PDF file opened with the PDFNet library behind the ZenrinixDoc interface, for page
 * rendering to WPF bitmaps, text selection, search, word highlighting, link discovery and
 * printing. open() loads the same file into up to three PDFDoc instances: one always kept for text
 * and metadata, and separate optional ones for normal and fast rendering, each rendered under its
 * own lock. PDFWordIterator walks the words of one page through a TextExtractor, line by line,
 * forward or backward, left-to-right or right-to-left. Most text methods build one iterator, step
 * through it and dispose it, while find keeps one in _pdfWordIterator between calls so that a
 * repeated search continues from the last match. PDF boxes have their origin at the page bottom,
 * so every method returning rectangles flips y against the page's crop box height.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using ZensaVel;
using pdftron;
using pdftron.PDF;
using pdftron.Common;
using pdftron.SDF;

using System.Runtime.InteropServices;

namespace ZensaVel
{
    public class ZenrinixPDFDoc : ZenrinixDoc
    {
        /// <summary>
        /// Rendered only by getPageImage when bFastDraw is false, under _RenderLock; null unless
        /// the open mode asked for normal rendering.
        /// </summary>
        private PDFDoc normalRenderPdfDoc;
        /// <summary>
        /// Rendered only by getPageImage when bFastDraw is true, under _FastRenderLock; null unless
        /// the open mode asked for fast rendering.
        /// </summary>
        private PDFDoc fastRenderPdfDoc;
        /// <summary>
        /// Created by every open mode and used for page count, metadata, text, links, bookmarks and
        /// printing; null means no document is open, which close() checks.
        /// </summary>
        private  PDFDoc dataPdfDoc; 
        /// <summary>
        /// Static, so one flag covers every instance; Initialize sets it and Terminate clears it.
        /// </summary>
        private static bool bIsInitialized = false;
             
        /// <summary>
        /// Both are rebuilt on each open and both cache and anti-alias; only pdfAntiAlsRast smooths
        /// images. Each is used only under the lock of its render mode.
        /// </summary>
        private PDFRasterizer pdfFastRast, pdfAntiAlsRast;

        /// <summary>
        /// close() takes _RenderLock and then _FastRenderLock, so it waits for a render of either
        /// kind in progress before closing the documents.
        /// </summary>
        private object _RenderLock = null;
        private object _FastRenderLock = null;

        /// <summary>
        /// Read from dataPdfDoc in open; close() leaves it at the last document's count.
        /// </summary>
        private int _nPages;
        /// <summary>
        /// Kept across find calls; findInPage replaces it when there is no previous find string,
        /// the string changed, or the iterator sits on another page.
        /// </summary>
        private PDFWordIterator _pdfWordIterator;

        #region Memory Management
        /// <summary>
        /// Process-heap functions used by getPageImage to allocate the unmanaged pixel buffer that
        /// the rasterizer fills.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = false)]
        unsafe static extern void* HeapAlloc(void* hHeap, uint dwFlags, uint dwBytes);

        [DllImport("Kernel32.dll", SetLastError = false)]
        unsafe static extern bool HeapFree(void* hHeap, uint dwFlags, void* lpMem);

        [DllImport("Kernel32.dll", SetLastError = false)]
        unsafe static extern void* GetProcessHeap();

        #endregion

        /// <summary>
        /// Runs Initialize before the class is first used, so PDFNet is ready before any PDFDoc is
        /// created here. After a Terminate, the library stays down until Initialize is called
        /// again.
        /// </summary>
        static ZenrinixPDFDoc()
        {
            Initialize();
        }

        public override int NPages
        {
            get
            {
                return _nPages;
            }
        }

        /// <summary>
        /// The flag makes repeated calls initialize the library once.
        /// </summary>
        public static void Initialize()
        {
            if (!bIsInitialized)
            {
                PDFNet.Initialize("YOUR_PDFNET_LICENSE_KEY");
                bIsInitialized = true;
            }
        }

        /// <summary>
        /// Calls PDFNet.Terminate only when initialized, but clears the flag in every case.
        /// </summary>
        public static void Terminate()
        {
            if (bIsInitialized)
            {
                PDFNet.Terminate();
            }
            bIsInitialized = false;
        }

        /// <summary>
        /// No document is open yet. Reading order is LTR until open() runs detectDirection.
        /// </summary>
        public ZenrinixPDFDoc()
        {
            normalRenderPdfDoc = null;
            fastRenderPdfDoc = null;
            dataPdfDoc = null;

            readingOrder = ReadingOrder.LTR;

            _RenderLock = new object();
            _FastRenderLock = new object();
        }

        /// <summary>
        /// Open modes map to (normal, fast) render flags: data only (false, false), page display
        /// (true, true), fast only (false, true), normal only (true, false).
        /// </summary>
        public override void openForDataAccessOnly(string fileName)
        {
            open(fileName, false, false);
        }

        public override void openForPageDisplay(string fileName)
        {
            open(fileName, true, true);
        }

        public override void openForFastRenderingOnly(string fileName)
        {
            open(fileName, false, true);
        }

        public override void openForNormalRenderingOnly(string fileName)
        {
            open(fileName, true, false);
        }

        /// <summary>
        /// Each PDFDoc is a separate handle on the same file, so the render documents can be used
        /// under their own locks apart from the data document. Page size is taken from page 1. Any
        /// failure in any step becomes one exception whose message names only the file, and fields
        /// set before the failure keep their values.
        /// </summary>
        protected override void open(string fileName, bool bInitNormalRender, bool bInitFastRender)
        {
            try
            {
                // Closing first nulls all three documents, so a render document not requested this
                // time is null rather than left over from the previous file.
                close();

                dataPdfDoc = new PDFDoc(fileName);
                
                if (bInitNormalRender)
                {
                    normalRenderPdfDoc = new PDFDoc(fileName);
                }

                if (bInitFastRender)
                {
                    fastRenderPdfDoc = new PDFDoc(fileName);
                }

                _nPages = dataPdfDoc.GetPageCount();

                pdfFastRast = new PDFRasterizer(PDFRasterizer.Type.e_BuiltIn);
                pdfAntiAlsRast = new PDFRasterizer(PDFRasterizer.Type.e_BuiltIn);


                pdfFastRast.SetCaching(true);
                pdfFastRast.SetAntiAliasing(true);
                pdfFastRast.SetImageSmoothing(false);
                pdfAntiAlsRast.SetCaching(true);
                pdfAntiAlsRast.SetImageSmoothing(true);
                pdfAntiAlsRast.SetAntiAliasing(true);

                _filePathAndName = fileName;

                PDFDocInfo pdfInfo = dataPdfDoc.GetDocInfo();

                _titleFromFile = pdfInfo.GetTitle();
                _author = pdfInfo.GetAuthor();

                // Needs dataPdfDoc and _nPages set above, since it reads words from the first
                // pages.
                detectDirection();

                // Crop boxes are in points, 72 per inch. A 612 x 792 box gives 8.5 x 11 inches.
                // updatePage later overwrites these with the current page's size.
                Rect cropBox = getPageCropBox(1);

                _pageHeightInInches = cropBox.Height() / 72.0;
                _pageWidthInInches = cropBox.Width() / 72.0;

                // DocumentName is the file name without folder or extension, and ID is derived
                // from it.
                DocumentName = Path.GetFileNameWithoutExtension(fileName);
                ID = idFromName(DocumentName);

                _annotMan = new AnnotationsManager(this);
                openAnnotationsFile();
            }
            catch (Exception)
            {
                throw new Exception("Cannot open " + fileName);
            }
        }

        /// <summary>
        /// Nothing is closed when no data document is open, but all three fields are still nulled.
        /// The rasterizers and _pdfWordIterator are left as they are.
        /// </summary>
        public override void close()
        {
            if (dataPdfDoc != null)
            {
                lock (_RenderLock)
                {
                    lock (_FastRenderLock)
                    {
                        closeAnnotationsFile();

                        if (normalRenderPdfDoc != null)
                        {
                            normalRenderPdfDoc.Close();
                        }
                        if (fastRenderPdfDoc != null)
                        {
                            fastRenderPdfDoc.Close();
                        }
                        dataPdfDoc.Close();
                    }
                }
            }

            normalRenderPdfDoc = null;
            fastRenderPdfDoc = null;
            dataPdfDoc = null;
        }

        /// <summary>
        /// Samples at most the first 10 words of the document, across pages, and counts those
        /// isArabicStr accepts. RTL is chosen only when they are strictly more: 6 of 10 gives RTL,
        /// 5 of 10 gives LTR. A document with no words (0 to 0) or any exception gives LTR.
        /// </summary>
        private void detectDirection()
        {
            try
            {
                int i;

                int lCount = 0, rCount = 0;
                for (i = 1; i <= _nPages; i++)
                {
                    Page pdfPage = dataPdfDoc.GetPage(i);
                    PDFWordIterator tmpPdfWordIterator = new PDFWordIterator(pdfPage);

                    string curWord;
                    while ( (curWord = tmpPdfWordIterator.getNextWord()) != null)
                    {
                        if (isArabicStr(curWord))
                        {
                            rCount++;
                        }
                        else
                        {
                            lCount++;
                        }

                        // Ends the word loop for this page. The same test below then stops the
                        // page loop.
                        if (lCount + rCount >= 10)
                        {
                            break;
                        }
                    }

                    tmpPdfWordIterator.Dispose();

                    if (lCount + rCount >= 10)
                    {
                        break;
                    }
                }

                if (rCount > lCount)
                {
                    readingOrder = ReadingOrder.RTL;
                }
                else
                {
                    readingOrder = ReadingOrder.LTR;
                }
            }
            catch (Exception)
            {
                readingOrder = ReadingOrder.LTR;
            }
            
        }

        /// <summary>
        /// Index is 1-based and reads from the data document. PDFWordIterator and checkLinks get
        /// their pages through this.
        /// </summary>
        public Page getPDFPage( int indxB1)
        {
            return dataPdfDoc.GetPage(indxB1);
        }

        /// <summary>
        /// Renders one page under the lock of the chosen mode into an unmanaged 4-byte-per-pixel
        /// buffer and wraps it as a frozen Bgra32 BitmapSource. Passing -1 for one size derives it
        /// from the crop box's aspect ratio. Every exception, including the two thrown for a
        /// missing render document, is caught here, and the method then returns null, as it also
        /// does when the page is not found.
        /// </summary>
        unsafe public override BitmapSource getPageImage(int pageIndexB1, int WidthInPix, int HeightInPix, bool bFastDraw)
        {
            BitmapSource currentImageSource = null;
            byte* pixels = null;
            IntPtr pixelsPointer = IntPtr.Zero;
            void* hProcessHeap = null;
            try
            {
                lock ( (bFastDraw ? _FastRenderLock : _RenderLock) )
                {
                    if (bFastDraw && fastRenderPdfDoc == null)
                    {
                        throw new Exception("Requesting fast rendering from a document which was not opened for fast rendering");
                    }
                    
                    if (!bFastDraw && normalRenderPdfDoc ==null)
                    {
                        throw new Exception("Requesting normal rendering from a document which was not opened for normal rendering");
                    }

                    Page pg = bFastDraw ? fastRenderPdfDoc.GetPage(pageIndexB1) : normalRenderPdfDoc.GetPage(pageIndexB1);
                    PDFRasterizer pdfRast = bFastDraw ? pdfFastRast : pdfAntiAlsRast;

                    if (pg != null)
                    {
                        const int NumberOfComponents = 4;
                        double scaleFactor;
                        int stride;
                        Int64 bufferSize;
                        Rect cropRect = pg.GetCropBox();
                        if (WidthInPix == -1)
                        {
                            // Example: crop box 612 x 792 and HeightInPix 1100 give (int)(1100 *
                            // 612 / 792) = 850.
                            WidthInPix = (int)(HeightInPix * cropRect.Width() / cropRect.Height());
                        }
                        if (HeightInPix == -1)
                        {
                            HeightInPix = (int)(WidthInPix * cropRect.Height() / cropRect.Width());
                        }
                        // Scale comes from the width alone, applied to both axes, so when both
                        // sizes are given the height only sets the buffer's row count. 850 / 612
                        // is about 1.389.
                        scaleFactor = (double)WidthInPix / cropRect.Width();
                        // Rows are rounded up to a multiple of 4 bytes. With 4 components each row
                        // already is one, so 850 pixels give 3400.
                        stride = (((WidthInPix * NumberOfComponents) + 3) / 4) * 4;
                        // 1100 rows of 3400 bytes give 3,740,000 bytes.
                        bufferSize = HeightInPix * stride;
                        
                        hProcessHeap = GetProcessHeap();
                        pixels = (byte*)HeapAlloc(hProcessHeap, 0x00000004, (uint)(stride * HeightInPix));
                        pixelsPointer = new IntPtr(pixels);

                        Matrix2D mtx = new Matrix2D(scaleFactor, 0, 0, scaleFactor, 0, 0);
                        
                        pdfRast.Rasterize(pg, pixelsPointer, WidthInPix, HeightInPix, -stride, NumberOfComponents, mtx);

                        // BitmapSource.Create copies the pixels out of the unmanaged buffer, which
                        // is why the buffer can be freed right after.
                        currentImageSource = BitmapSource.Create(
                            WidthInPix, HeightInPix, DPI, DPI,
                            System.Windows.Media.PixelFormats.Bgra32, System.Windows.Media.Imaging.BitmapPalettes.WebPaletteTransparent,
                            pixelsPointer, (int)bufferSize, stride);

                        HeapFree(hProcessHeap, 0x00000000, pixels);
                    }
                }
            }
            catch (Exception)
            {
                // pixelsPointer is non-zero only once the buffer was allocated, so a failure
                // before allocation frees nothing.
                if (pixelsPointer != IntPtr.Zero)
                {
                    HeapFree(hProcessHeap, 0x00000000, pixels);
                }
            }

            // A frozen bitmap can be read from threads other than the one that created it.
            if (currentImageSource != null && currentImageSource.CanFreeze)
            {
                currentImageSource.Freeze();
            }
            return currentImageSource;
        }


        /// <summary>
        /// Index is 1-based. The box is in PDF points, read from the data document.
        /// </summary>
        private Rect getPageCropBox(int pageIndex)
        {
            Page pdfPage = dataPdfDoc.GetPage(pageIndex);
            return pdfPage.GetCropBox();
        }

        /// <summary>
        /// Copies the viewer's current page size into the viewer and resets the inch sizes to that
        /// page. A 612 x 792 page gives a ratio of about 0.773.
        /// </summary>
        public override void updatePage(IPageViewer pv)
        {
            Rect cropBox = getPageCropBox(pv.CurrentPageB1);
            pv.WidthInNativeUnits = cropBox.Width();
            pv.HeightInNativeUnits = cropBox.Height();
            pv.WidthToHeightRatio = pv.WidthInNativeUnits / pv.HeightInNativeUnits;

            _pageHeightInInches = cropBox.Height() / 72.0;
            _pageWidthInInches = cropBox.Width() / 72.0;          
        }

        public override void getPageNativeDims(int pageIndexB1, ref double pgW, ref double pgH)
        {
            Rect cropRect = getPageCropBox(pageIndexB1);
            pgW = cropRect.Width();
            pgH = cropRect.Height();
        }

        /// <summary>
        /// x, y, w, h use a top-left origin. A first pass, clipped to that rectangle, finds the
        /// first and last word inside it. A second pass walks the whole page from the first to the
        /// last of them, so every word between them in reading order is included. Rectangles are
        /// returned relative to (x, y), and theText gets the words joined by spaces, with a
        /// trailing space.
        /// </summary>
        public override List<System.Windows.Rect> getWordsRectsFromRect(int pageNoIndexB1, double x, double y, double w, double h, ref string theText)
        {
            List<System.Windows.Rect> retVal = new List<System.Windows.Rect>();
          
            System.Windows.Rect r;
            pdftron.PDF.Rect wordRect;

            StringBuilder textBuilder = new StringBuilder();

            double pageHeight = getPageCropBox(pageNoIndexB1).Height();

            pdftron.PDF.Rect pdfRect = new pdftron.PDF.Rect();

            // Flips y into PDF space: page height 792, y 100 and h 50 give y1 692 and y2 642.
            pdfRect.x1 = x;
            pdfRect.y1 = pageHeight - y;
            pdfRect.x2 = x + w;
            pdfRect.y2 = pageHeight - (y + h);

            //First we search for the first and the last words inside the rect
            PDFWordIterator pdfWordIterator;
            pdfWordIterator = new PDFWordIterator(this, pageNoIndexB1, ReadingDirection, true, null, pdfRect);

            pdftron.PDF.TextExtractor.Word currentWordInPage, firstWordInRect;
            pdftron.PDF.TextExtractor.Word lastWordInRect = null;

            firstWordInRect = currentWordInPage = pdfWordIterator.getNextPDFWord();
            while (currentWordInPage != null && currentWordInPage.IsValid())
            {
                lastWordInRect = currentWordInPage;
                currentWordInPage = pdfWordIterator.getNextPDFWord();
            }

            // Both are null only when the clipped pass found no valid word.
            if (firstWordInRect == null && lastWordInRect == null)
            {
                //No words inside the rect
                return retVal;
            }
           
            pdfWordIterator.Dispose();
            // No clip this time, so words are compared against their full, unclipped boxes.
            pdfWordIterator = new PDFWordIterator(this, pageNoIndexB1, ReadingDirection, true, null, null);

            currentWordInPage = pdfWordIterator.getNextPDFWord();
            bool bFindStarted = true;
            System.Windows.Rect lastWordGlyph = new System.Windows.Rect(0, 0, 0, 0);
            while (currentWordInPage != null && currentWordInPage.IsValid())
            {
                // isSameWord compares a word found in the clipped pass with a page word by box
                // containment.
                if (bFindStarted)
                {
                    // Keep looking for the first word in the set until we find it
                    if (!isSameWord(firstWordInRect, currentWordInPage) )
                    {
                        currentWordInPage = pdfWordIterator.getNextPDFWord();
                        continue;
                    }
                    else
                    {
                        bFindStarted = false;
                    }
                }

                textBuilder.Append(currentWordInPage.GetString());
                textBuilder.Append(" ");
                r = new System.Windows.Rect();

                wordRect = currentWordInPage.GetBBox();

                // Flips to top-left and offsets by the selection origin. A box bottom of 700 with
                // height 12 on a 792 page has its top at 80; with y 50 that gives 30.
                r.X = wordRect.x1 - x;
                r.Y = (pageHeight - wordRect.y1 - wordRect.Height()) - y;

                r.Width = wordRect.Width();
                r.Height = wordRect.Height();

                //Join words with small distance between them
                if (areAdjacentRects(lastWordGlyph, r))
                {
                    r.Width = r.Right - lastWordGlyph.Left;
                    r.X = lastWordGlyph.Left;
                    retVal.RemoveAt(retVal.Count - 1);
                }

                lastWordGlyph = r;

                retVal.Add(r);

                // Stops once the last word is reached; if it never matches, the loop runs to the
                // page's end.
                if (isSameWord(lastWordInRect, currentWordInPage) )
                {
                    break;
                }

                currentWordInPage = pdfWordIterator.getNextPDFWord();
            }

            pdfWordIterator.Dispose();

            theText = textBuilder.ToString();
            return retVal;
        }

        /// <summary>
        /// Writes the word and its box corners to the console.
        /// </summary>
        private void debugWord(pdftron.PDF.TextExtractor.Word wrd)
        {
            pdftron.PDF.Rect r1 = wrd.GetBBox();
            Console.WriteLine(wrd.GetString() + ": x1=" + r1.x1.ToString() + ", x2=" + r1.x2.ToString() + ", y1=" + r1.y1.ToString() + ", y2=" + r1.y2.ToString());
        }

        /// <summary>
        /// True when each edge of the first box lies on or inside the matching edge of the second.
        /// For example, x 10 to 20 inside x 5 to 30 matches, given the y edges also fit.
        /// </summary>
        private bool isSameWord(pdftron.PDF.TextExtractor.Word partOfWord, pdftron.PDF.TextExtractor.Word fullWord)
        {
            pdftron.PDF.Rect r1 = partOfWord.GetBBox();
            pdftron.PDF.Rect r2 = fullWord.GetBBox();

            if (r1.y1 >= r2.y1 &&
                r1.y2 <= r2.y2 &&
                r1.x1 >= r2.x1 &&
                r1.x2 <= r2.x2
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when both rectangles have exactly the same top and bottom and r2 starts 0 to
        /// 10 units right of r1's right edge. A gap of 12, or any overlap, keeps them separate.
        /// </summary>
        private bool areAdjacentRects(System.Windows.Rect r1, System.Windows.Rect r2)
        {
            double dX = r2.Left - r1.Right;

            if (r1.Top == r2.Top &&
                r1.Bottom == r2.Bottom &&
                dX >= 0 &&
                dX <= 10
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same top-left to PDF y flip as getWordsRectsFromRect. It returns the filtered
        /// words inside the rectangle, each followed by a space, or an empty string when there are
        /// none.
        /// </summary>
        public override string getTextFromRect(int pageNoIndexB1, double x, double y, double w, double h)
        {
            StringBuilder retVal = new StringBuilder();

            pdftron.PDF.Rect pdfRect = new pdftron.PDF.Rect();

            double pageHeight = getPageCropBox(pageNoIndexB1).Height();

            pdfRect.x1 = x;
            pdfRect.y1 = pageHeight - y;
            pdfRect.x2 = x + w;
            pdfRect.y2 = pageHeight - (y + h);

            PDFWordIterator pdfWordIterator = new PDFWordIterator(this, pageNoIndexB1, ReadingDirection, true, null, pdfRect);

            string curWord = pdfWordIterator.getNextWord();
            while (curWord != null)
            {
                retVal.Append(curWord);
                retVal.Append(" ");
                curWord = pdfWordIterator.getNextWord();
            }

            pdfWordIterator.Dispose();

            return retVal.ToString();
        }

        /// <summary>
        /// Searches from lastFindResult.pageNoB1, then one page at a time forward or backward,
        /// until a page yields rectangles or GetPage returns null past either end. When nothing is
        /// found, the last page's empty result is returned, whose page number is the starting page.
        /// </summary>
        public override FindResult find(Dictionary<string, string> findOptions, ref FindResult lastFindResult, bool bNext)
        {


            FindResult retVal = lastFindResult;

            Page tmpPage = this.dataPdfDoc.GetPage(lastFindResult.pageNoB1);
            int pgIdx = tmpPage.GetIndex();

            int pageOffset;
            int incPageByOne;
            if (bNext)
            {
                incPageByOne = 1;
            }
            else
            {
                incPageByOne = -1;
            }

            pageOffset = 0;

            while (tmpPage != null)
            {
                pgIdx = tmpPage.GetIndex();

                retVal = findInPage(tmpPage, findOptions, ref lastFindResult, bNext);

                if (retVal.rects != null && retVal.rects.Count > 0)
                {
                    break;
                }

                // Offsets are relative to the starting page: searching backward from page 5 tries
                // 5, 4, 3 and on.
                pageOffset += incPageByOne;
                // The offset is added to the starting page number.
                tmpPage = this.dataPdfDoc.GetPage(lastFindResult.pageNoB1 + pageOffset);
            }

            return retVal;
        }

        /// <summary>
        /// Splits findString on spaces and filters each part. It then matches them as consecutive
        /// words, reading the first in the search direction and the rest always forward. On success
        /// the result holds the page, a copy of the find string and one rectangle per word. On
        /// failure lastFindString is null, the page is the previous result's page, and rects are
        /// empty or null.
        /// </summary>
        public FindResult findInPage(Page tmpPage, Dictionary<string, string> findOptions, ref FindResult lastFindResult, bool bNext)
        {
            FindResult retVal;
            retVal = new FindResult();
            retVal.zenrinixDoc = this;
            retVal.docName = DocumentName;

            string curWord;

            int curPageNoB1 = tmpPage.GetIndex();

            Rect pgRect = getPageCropBox(curPageNoB1);

            char[] separator = new char[] { ' ' };

            string[] wordsToFind = findOptions["findString"].Split(separator);

            for (int wordIndx = 0; wordIndx < wordsToFind.Length; wordIndx++)
            {
                wordsToFind[wordIndx] = filterWord(wordsToFind[wordIndx], findOptions, false);
            }

            bool bIsMatchFound = false;

            if ( 
                    lastFindResult.lastFindString == null || lastFindResult.lastFindString.Equals(findOptions["findString"]) == false ||
                    ( this._pdfWordIterator != null && this._pdfWordIterator.CurrentPageIndexB1 != curPageNoB1 )
                )
            {
                if (_pdfWordIterator != null)
                {
                    // Clears the old iterator's references before it is replaced.
                    _pdfWordIterator.reset();
                }

                // bNext also picks the start: forward begins at the first line, backward at the
                // last line.
                _pdfWordIterator = new PDFWordIterator(this, curPageNoB1, ReadingDirection, bNext, findOptions);
            }
            else
            {
                // When searching backwards from the same position, the iterator, left on the last
                // word of the previous match, first steps back to its first word. The next step
                // then tests the word before the match, so the same match is not found again.
                if (bNext == false)
                {
                    // For a three-word phrase this steps back twice.
                    for (int iii = 1; iii < wordsToFind.Length; iii++)
                    {
                        curWord = _pdfWordIterator.getPreviousWord();
                    }
                }
            }

                while (true)
                {
                    if (bNext)
                    {
                        curWord = _pdfWordIterator.getNextWord();
                    }
                    else
                    {
                        curWord = _pdfWordIterator.getPreviousWord();
                    }

                    if (curWord == null)
                    {
                        break;
                    }

                    // findWord adds the matched word's rectangle to retVal.
                    if (findWord(pgRect, findOptions, ref retVal, ref curWord, ref wordsToFind[0]))
                    {
                        retVal.pageNoB1 = curPageNoB1;
                        retVal.lastFindString = (string)findOptions["findString"].Clone();
                    
                        bIsMatchFound = true;

                        //Now try to match the rest of words, if any (if there is more than one word in the match)
                        for (int wordIndx = 1; bIsMatchFound && (wordIndx < wordsToFind.Length); wordIndx++)
                        {
                            // Later words are read forward even in a backward search, since the
                            // phrase reads in page order.
                            curWord = _pdfWordIterator.getNextWord();

                            if (curWord == null || findWord(pgRect, findOptions, ref retVal, ref curWord, ref wordsToFind[wordIndx]) == false)
                            {
                                bIsMatchFound = false;
                                if (retVal.rects != null)
                                {
                                    retVal.rects.Clear();
                                }

                                if (bNext == false)
                                {
                                    // Steps back as many words as were read forward, which returns
                                    // to the matched first word. The next backward step then tests
                                    // the word before it.
                                    for (int iii = 0; iii < wordIndx; iii++)
                                    {
                                        curWord = _pdfWordIterator.getPreviousWord();
                                    }
                                }

                                break;
                            }
                        }

                        if (bIsMatchFound)
                        {
                            break;
                        }
                        else if (curWord == null)
                        {
                            break;
                        }
                    }
                }

            if (bIsMatchFound == false)
            {
                // Marks the page as searched without a match, so the next call starts a fresh
                // iterator.
                retVal.lastFindString = null;
                retVal.pageNoB1 = lastFindResult.pageNoB1;
                if (retVal.rects != null)
                { 
                    retVal.rects.Clear(); 
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matches through wordByWordMatch. The rectangle comes from the iterator's current word
        /// box, flipped to a top-left origin, and the list is created on the first match. Neither
        /// ref string is changed here.
        /// </summary>
        private bool findWord(Rect pgRect, System.Collections.Generic.Dictionary<string, string> findOptions, ref FindResult findResult, ref string wordString, ref string wordToFind)
        {
            bool retVal;

            if (wordByWordMatch(wordString, findOptions, wordToFind))
            {
                pdftron.PDF.Rect wordRect;
                double pageHeight = pgRect.Height();
                System.Windows.Rect r = new System.Windows.Rect(0, 0, 0, 0);

                wordRect = this._pdfWordIterator.CurrentWord.GetBBox();

                r.X = wordRect.x1;
                r.Y = pageHeight - wordRect.y1 - wordRect.Height();
                r.Width = wordRect.Width();
                r.Height = wordRect.Height();

                if (findResult.rects == null)
                {
                    findResult.rects = new List<System.Windows.Rect>();
                }

                findResult.rects.Add(r);
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Line and word numbers in wordsList are 1-based. An entry that does not exist on the page
        /// makes getWordAt return null, and it gets no rectangle.
        /// </summary>
        public override FindResult fillFindResults(int pgNo, List<DBWordSearchResult> wordsList)
        {
            FindResult retVal;

            retVal = new FindResult();
            retVal.zenrinixDoc = this;
            retVal.docName = DocumentName;
            retVal.rects = new List<System.Windows.Rect>();

            // One iterator serves every entry; getWordAt walks from the first line on each call,
            // so entries may come in any order.
            PDFWordIterator pdfWordIterator = new PDFWordIterator(this, pgNo, ReadingDirection, true, null);

            pdftron.PDF.TextExtractor.Word curPdfWord;
            pdftron.PDF.Rect curPdfRect;
            System.Windows.Rect r;

            double pageHeight = getPageCropBox(pgNo).Height();

            foreach (DBWordSearchResult res in wordsList)
            {
                curPdfWord = pdfWordIterator.getWordAt(res.lineNo, res.wordNo);
                if (curPdfWord == null)
                {
                    continue;
                }

                curPdfRect = curPdfWord.GetBBox();

                r = new System.Windows.Rect(0, 0, 0, 0);

                // Flips to a top-left origin like the other rectangle methods.
                r.X = curPdfRect.x1;
                r.Y = pageHeight - curPdfRect.y1 - curPdfRect.Height();
                r.Width = curPdfRect.Width();
                r.Height = curPdfRect.Height();

                if (retVal.rects == null)
                {
                    retVal.rects = new List<System.Windows.Rect>();
                }

                retVal.rects.Add(r);
            }

            pdfWordIterator.Dispose();

            return retVal;
        }

        /// <summary>
        /// Prints the data document through a new PDFViewCtrl.
        /// </summary>
        public override void print()
        {
            PDFViewCtrl pdfView = new PDFViewCtrl();
            pdfView.SetDoc(dataPdfDoc);
            pdfView.Print();
        }

        /// <summary>
        /// Root of the outline tree for the data document, or whatever PDFNet returns when there is
        /// none.
        /// </summary>
        public Bookmark getFirstBookmark()
        {
            return dataPdfDoc.GetFirstBookmark();
        }

        /// <summary>
        /// Walks the page's link annotations whose action is GoTo or URI. For each one it appends
        /// to three parallel lists: the target (a page number as text, or a URI), the type, and the
        /// rectangle. A skipped link adds to none of them, so the same index refers to the same
        /// link in all three lists.
        /// </summary>
        public override void checkLinks(int pgNo, List<System.Windows.Rect> rects, List<string> linkTo, List<LinkTypes> linkTypes ) 
        {
            Page tmpPage = this.getPDFPage(pgNo);
           
            Annot annot;
            pdftron.PDF.Annots.Link link;
            pdftron.PDF.Action link_action;
            Destination link_destination;
            Page page;
            int link_pageNumber;

            Rect tmpPDFRect;
            System.Windows.Rect jrect;
            int i;
            double pageHeight = getPageCropBox(pgNo).Height();
            
            for (i = 0; i < tmpPage.GetNumAnnots(); ++i)
            {
                annot = tmpPage.GetAnnot(i);

                if (annot.GetType() == Annot.Type.e_Link)
                {
                    link = new pdftron.PDF.Annots.Link(annot);

                    link_action = link.GetAction();
                    link_action.GetType();

                    if (link_action.GetType() == pdftron.PDF.Action.Type.e_GoTo || link_action.GetType() == pdftron.PDF.Action.Type.e_URI)
                    {

                        if (link_action.GetType() == pdftron.PDF.Action.Type.e_GoTo)
                        {
                            // A GoTo target is stored as its destination page's 1-based index,
                            // such as "5".
                            link_destination = link_action.GetDest();
                            page = link_destination.GetPage();
                            link_pageNumber = page.GetIndex();
                            linkTo.Add(Convert.ToString (link_pageNumber));
                            linkTypes.Add(LinkTypes.PAGENO);
                        }
                        else {
                            Obj action_dict = link_action.GetSDFObj();
                            action_dict.GetType();
                            if (action_dict.IsDict())
                            {
                                pdftron.SDF.DictIterator itr = action_dict.GetDictIterator();
                                string uri;
                                uri = null;
                                // Scans the action dictionary for a key named URI with a string
                                // value, stopping at the first one.
                                while (itr.HasNext())
                                {
                                    Obj key = itr.Key();
                                    Obj val = itr.Value();

                                    if (key.IsName() &&
                                        key.GetName().Equals("URI") &&
                                        val.IsString()
                                        )
                                    {
                                        uri = val.GetAsPDFText();
                                        break;
                                    }
                                    itr.Next();
                                }

                                // A URI action without a string URI, or one that is not a
                                // dictionary, is skipped and the scan goes on with the next link.
                                if (uri == null)
                                {
                                    continue;
                                }

                                linkTo.Add(uri);
                                linkTypes.Add(LinkTypes.INTERNET);

                            }
                            else
                            {
                                continue;
                            }
                        }

                        // Reached only for kept links, after target and type were added. The
                        // rectangle is flipped to a top-left origin.
                        jrect = new System.Windows.Rect();
                        tmpPDFRect = annot.GetRect();

                        jrect.X = tmpPDFRect.x1;
                        jrect.Y = pageHeight - tmpPDFRect.y1 - tmpPDFRect.Height();
                        jrect.Width = tmpPDFRect.Width();
                        jrect.Height = tmpPDFRect.Height();

                        rects.Add(jrect);
                    }
                }
            }
        }

        /// <summary>
        /// Extracts text from a band 3 units high across the full page width around y, in top-left
        /// coordinates, and returns the first word of the band's first line whose box spans x. It
        /// returns null when the band has no line or no word covers x. With page height 792 and y
        /// 100, the band runs from 690 to 693.
        /// </summary>
        public override string getWordUnderPoint(int pgNo, double x, double y)
        {
            string retVal;

            Page tmpPage = this.dataPdfDoc.GetPage(pgNo);


            Rect thePDFRect = new Rect();
                  
            thePDFRect.x1 = 0;

            double pageHeight = getPageCropBox(pgNo).Height();

            thePDFRect.y1 = pageHeight - (y-1);
            thePDFRect.x2 = tmpPage.GetPageWidth();
            thePDFRect.y2 = pageHeight - (y + 2);

            TextExtractor txtExtr = new TextExtractor();
            txtExtr.Begin(tmpPage, thePDFRect);

            TextExtractor.Line line;
            line = txtExtr.GetFirstLine();
            
            if (line.IsValid() == false)
            {
                return null;
            }

            retVal = null;
            TextExtractor.Word word;
            Rect pgWordRect;
            for (int wordIndex = 0; wordIndex < line.GetNumWords(); wordIndex++)
            {
                word = line.GetWord(wordIndex);
                pgWordRect = word.GetBBox();
                if (pgWordRect.x1 <= x && pgWordRect.x2 >= x)
                {
                    retVal = word.GetString();
                    break;
                }
            }
            
            return retVal;
        }

    }

    /// <summary>
    /// A null word means the walk is at a line's edge, so the next step takes that line's first or
    /// last word. Forward steps go left to right within a line in LTR and right to left in RTL,
    /// then move to the next line; backward steps swap the sides and move to earlier lines.
    /// </summary>
    public class PDFWordIterator: ZenrinixDocWordIterator
    {
        private pdftron.PDF.TextExtractor textExtractor;
        private pdftron.PDF.Page page;
        private pdftron.PDF.TextExtractor.Line line;
        private pdftron.PDF.TextExtractor.Word word;

        /// <summary>
        /// The word last returned; findWord reads its box after a match.
        /// </summary>
        public pdftron.PDF.TextExtractor.Word CurrentWord
        {
            get
            {
                return word;
            }
        }

        public override int CurrentPageIndexB1
        {
            get
            {
                return page.GetIndex();
            }
        }
        
        /// <summary>
        /// 1-based, as getPrevLine's minus-2 step relies on.
        /// </summary>
        public override int CurrentLineIndex
        {
            get
            {
                return line.GetCurrentNum();
            }
        }

        /// <summary>
        /// 1-based, as getWordToLeft's minus-2 step relies on.
        /// </summary>
        public override int CurrentWordIndex
        {
            get
            {
                return word.GetCurrentNum();
            }
        }

        /// <summary>
        /// In LTR the line's last word is the one whose 1-based number equals the word count. In
        /// RTL, which walks right to left, it is word 1.
        /// </summary>
        public override bool IsCurWordLastWord
        {
            get
            {
                if (direction == ZenrinixDoc.ReadingOrder.LTR)
                {
                    if (CurrentWordIndex == line.GetNumWords())
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (CurrentWordIndex == 1)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// No clip rectangle, so the whole page is extracted.
        /// </summary>
        public PDFWordIterator(ZenrinixPDFDoc zenrinixPdfDoc, int pgIndex, ZenrinixDoc.ReadingOrder ro, bool startFromBegnining, System.Collections.Generic.Dictionary<string, string> ep)
            : this(zenrinixPdfDoc, pgIndex, ro, startFromBegnining, ep, null)
        {
        }

        /// <summary>
        /// pgIndex is 1-based and resolved through the data document. rct, when given, limits
        /// extraction to that box. startFromBegnining picks the first or the last line, and word
        /// starts null so the first step takes that line's edge word. ep is kept for filterWord,
        /// and a failure creating the extractor is shown in a message box.
        /// </summary>
        public PDFWordIterator(ZenrinixPDFDoc zenrinixPdfDoc, int pgIndex, ZenrinixDoc.ReadingOrder ro, bool startFromBegnining, System.Collections.Generic.Dictionary<string, string> ep, pdftron.PDF.Rect rct)
        {
            pdftron.PDF.Page pg = zenrinixPdfDoc.getPDFPage(pgIndex);

            extractionOptions = ep;

            try
            {
                textExtractor = new pdftron.PDF.TextExtractor();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }

            page = pg;

            if (rct == null)
            {
                textExtractor.Begin(page);
            }
            else
            {
                textExtractor.Begin(page, rct);
            }
            
            if (startFromBegnining)
            {
                line = textExtractor.GetFirstLine();
            }
            else
            {
                line = getLastLine();
            }

            direction = ro;

            word = null;
        }

        /// <summary>
        /// Forward walk of a whole page with no extraction options; direction is not assigned here.
        /// </summary>
        public PDFWordIterator(pdftron.PDF.Page pg)
        {
            try
            {
                textExtractor = new pdftron.PDF.TextExtractor();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }

            page = pg;
            textExtractor.Begin(page);
            line = textExtractor.GetFirstLine();
            word = null;
        }

        /// <summary>
        /// Only drops references; the iterator cannot step again afterwards.
        /// </summary>
        public override void reset()
        {
            textExtractor = null;
            page = null;
            line = null;
            word = null;
        }

        /// <summary>
        /// Returns the next word filtered through extractionOptions, or null once the page is
        /// exhausted.
        /// </summary>
        public override string getNextWord()
        {
            word = getNextPDFWord();
           
            if (word != null && word.IsValid()) 
            {
                return ZenrinixDoc.filterWord(word.GetString(), extractionOptions, true);
            }

            return null;
        }
        
        /// <summary>
        /// Lines with no words in the current direction are skipped. Past the page's last word this
        /// returns null and leaves line invalid, which getPreviousWord checks for.
        /// </summary>
        public pdftron.PDF.TextExtractor.Word getNextPDFWord()
        {
            while (line.IsValid())
            {
                if (this.direction == ZenrinixDoc.ReadingOrder.LTR)
                {
                    word = getWordToRight();
                }
                else
                {
                    word = getWordToLeft();
                }
                
                if (word != null && word.IsValid())
                {
                    return word;
                }
                else
                {
                    line = line.GetNextLine();
                    word = null;
                }
            }

            return null;
        }     

        #region Standard Methods
        private pdftron.PDF.TextExtractor.Line getPrevLine()
        {
            return getLineAt(line.GetCurrentNum() - 2);
        }

        /// <summary>
        /// Null on a page with no lines.
        /// </summary>
        private pdftron.PDF.TextExtractor.Line getLastLine()
        {
            return getLineAt(textExtractor.GetNumLines() - 1);
        }

        /// <summary>
        /// idx is 0-based. It walks from the first line each time, so the cost grows with idx.
        /// Clearing word makes the next step start at that line's edge.
        /// </summary>
        private pdftron.PDF.TextExtractor.Line getLineAt(int idx)
        {
            pdftron.PDF.TextExtractor.Line tmpLine = null;

            if (idx < 0 || idx >= textExtractor.GetNumLines())
            {
                return null;
            }

            tmpLine = textExtractor.GetFirstLine();
            
            for (int iii = 1; iii <= idx; iii++)
            {
                tmpLine = tmpLine.GetNextLine();
            }

            word = null;
            return tmpLine;
        }

        /// <summary>
        /// Both numbers are 1-based: (2, 3) reads line index 1 and GetWord(2). It also clears the
        /// current word through getLineAt.
        /// </summary>
        public pdftron.PDF.TextExtractor.Word getWordAt(int lineIndex, int wordIndex)
        {
            pdftron.PDF.TextExtractor.Line tmpLine;

            tmpLine = getLineAt(lineIndex - 1);

            if (tmpLine == null)
            {
                return null;
            }

            if (wordIndex < 1 || wordIndex > tmpLine.GetNumWords())
            {
                return null;
            }

            return tmpLine.GetWord(wordIndex - 1);
        }

        /// <summary>
        /// Starts at the line's first word when there is no current word; otherwise takes the next
        /// one.
        /// </summary>
        private pdftron.PDF.TextExtractor.Word getWordToRight()
        {
            if (word == null || !word.IsValid())
            {
                return line.GetFirstWord();
            }
            else
            {
                return word.GetNextWord();
            }
        }

        /// <summary>
        /// Starts at the line's last word when there is none; otherwise takes the word before the
        /// current one. Its 1-based number 3 gives GetWord(1), the second word, and word 1 gives
        /// null.
        /// </summary>
        private pdftron.PDF.TextExtractor.Word getWordToLeft()
        {
            pdftron.PDF.TextExtractor.Word retVal;

            if (word == null || !word.IsValid() )
            {
                if (line.GetNumWords() > 0)
                {
                    retVal = line.GetWord(line.GetNumWords() - 1);
                }
                else
                {
                    retVal = null;
                }
            }
            else
            {
                if (word.GetCurrentNum() > 1)
                {
                    retVal = line.GetWord(word.GetCurrentNum() - 2);
                }
                else
                {
                    retVal = null;
                }
            }

            return retVal;
        }

        public override string getPreviousWord()
        {
            // A forward step past the page's last word leaves an invalid line; a step back from
            // there gives that last word again.
            if (line != null && !line.IsValid())
            {
                line = getLastLine();
            }
            // Ends when getPrevLine returns null above the first line. Line is then left null, so
            // further calls return null.
            while (line != null && line.IsValid())
            {
                if (this.direction == ZenrinixDoc.ReadingOrder.LTR)
                {
                    word = getWordToLeft();
                }
                else
                {
                    word = getWordToRight();
                }

                if (word != null && word.IsValid())
                {
                    return ZenrinixDoc.filterWord(word.GetString(), extractionOptions, true);
                }
                else
                {
                    line = getPrevLine();
                    word = null;
                }
            }

            return null;
        }
        #endregion
    }
}
