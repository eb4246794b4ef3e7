/*
 * Adapts an SDFDocument to the ZenrinixDoc interface so the viewer can open a file, count, render
 * and print pages, search text, read text under a rectangle or point, and list a page's links.
 * Most public members take 1-based page numbers and turn them into the engine's native index with
 * getNativePageIndexB0, which adds SDFDocument.FIRSTPAGE. Searching runs find, which walks pages
 * and calls findInPage, which calls findWord; the word iterator is kept in a field between calls,
 * so repeated finds carry on from the previous hit. Rendering runs getPageImage, which calls
 * drawPageOnDC, and print reuses drawPageOnDC with DPI raised for the job. open must run first,
 * because sdfDoc stays null until it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using System.Windows.Interop;

using System.IO;

using ZensaVel.sdfEngine;

namespace ZensaVel
{
    /// <summary>
    /// Holds one engine document and one search iterator; most members dereference sdfDoc without a
    /// check, so they need open or SdfDocObject to have set it.
    /// </summary>
    public class ZenrinixSDFDoc : ZenrinixDoc
    {
        /// <summary>
        /// Set by open or by the SdfDocObject setter and set back to null by close.
        /// </summary>
        SDFDocument sdfDoc;
        /// <summary>
        /// Kept across findInPage calls so that a repeated search for the same string on the same
        /// page resumes after the last hit instead of starting the page again.
        /// </summary>
        SDFWordIterator _sdfWordIterator;

        /// <summary>
        /// Gives the page count used by print as the dialog's maximum page and as the last page of
        /// an all-pages job.
        /// </summary>
        public override int /* B1 */NPages { get { return sdfDoc.getNPagesNoMasters(); } }

        public ZenrinixSDFDoc () 
		{
            // getWordUnderPoint passes this reading order to its word iterator.
            readingOrder = ZenrinixDoc.ReadingOrder.LTR;
            sdfDoc = null;
        }

        public SDFDocument SdfDocObject { get { return sdfDoc; } 
            set { sdfDoc = value; }
        }

        /// <summary>
        /// Starts on the page of lastFindResult and moves one page per pass in the search direction
        /// until findInPage returns at least one rectangle or getSDFPage returns null. For example,
        /// going backward from page 3 it tries native indexes FIRSTPAGE + 2, then FIRSTPAGE + 1,
        /// then FIRSTPAGE, and so on.
        /// </summary>
        public override FindResult find (Dictionary <string, string> findOptions, ref FindResult lastFindResult, bool bNext)
        {
            FindResult retFindResult = lastFindResult;
            
            SDFPage tmpPage = sdfDoc.getSDFPage(getNativePageIndexB0(lastFindResult.pageNoB1));
            int cntr = tmpPage.getPageIndex();
            // The step is +1 for forward and -1 for backward, and diff adds it up so each pass
            // looks one page further from the starting page.
            sbyte plus = (sbyte)(bNext ? 1 : -1);
            int diff = 0;

            while (tmpPage != null)
            {
                cntr = tmpPage.getPageIndex();
                retFindResult = findInPage (tmpPage, findOptions, ref lastFindResult, bNext);
                // A page with no hit comes back with its rectangles cleared, which is what keeps
                // the loop going.
                if (retFindResult.rects != null && retFindResult.rects.Count > 0)
                    break;
                diff += plus;
                tmpPage = sdfDoc.getSDFPage (getNativePageIndexB0(lastFindResult.pageNoB1) + diff);
            }            
            // If no page matched, this is the last page's failed result, with lastFindString null
            // and pageNoB1 still the starting page.
            return retFindResult;
        }

        /// <summary>
        /// Splits the search text into words and finds them as a phrase on one page: the first word
        /// is looked for in the search direction, and each later word must match the next non-space
        /// word read forward. The result gets one rectangle per matched word.
        /// </summary>
        public FindResult findInPage (SDFPage tmpPage, Dictionary<string, string> findOptions, ref FindResult lastFindResult, bool bNext)
        {
            FindResult retFindResult = new FindResult();

            retFindResult.zenrinixDoc = this;
            retFindResult.docName = DocumentName;


            {
                string wordString;

                // Splitting on single spaces turns "red car" into two words that are matched in
                // turn; each word is then passed through filterWord with the same options.
                string[] findStrings = findOptions["findString"].Split ( ' ' );


                for (int i = 0; i < findStrings.Length; i++)
                {
                    findStrings[i] = ZenrinixDoc.filterWord (findStrings[i], findOptions, false);
                }

                bool bFound = false;
  
                // A new iterator is built when there is no previous string, when the string has
                // changed, or when the kept iterator is on another page. Otherwise the old one is
                // reused so the search goes on from the last hit.
                if (lastFindResult.lastFindString == null ||  !lastFindResult.lastFindString.Equals (findOptions["findString"]) ||
                    (_sdfWordIterator != null && getNativePageIndexB0(_sdfWordIterator.CurrentPageIndexB1) != tmpPage.getPageIndex()))
                {
                    if (_sdfWordIterator != null)
                        _sdfWordIterator.reset ();
   
                    // The native index n becomes the 1-based page n - FIRSTPAGE + 1, which is the
                    // inverse of getNativePageIndexB0.
                    _sdfWordIterator = new SDFWordIterator(this, tmpPage.getPageIndex() - SDFDocument.FIRSTPAGE + 1 /* B1 */, ReadingDirection, bNext, findOptions);
                }
                else if (!bNext)
                {
                    // When going backward, the iterator, left on the last word of the previous
                    // match, steps back to its first word, past the space that ends each line, so
                    // the next step tests the word before the match and the same hit is not
                    // returned again.
                    for (int i = 1; i < findStrings.Length; i++)
                        while ((wordString = _sdfWordIterator.getPreviousWord()) == " ");
                }             

                // Takes one word at a time in the search direction until the iterator runs out,
                // which ends the search on this page.
                while ((wordString = bNext ? _sdfWordIterator.getNextWord() : _sdfWordIterator.getPreviousWord()) != null)
                {
                    if (findWord (tmpPage, findOptions, ref retFindResult, ref wordString, ref findStrings[0]))
                    {
                        // The page number and string are recorded as soon as the first word
                        // matches; if the rest of the phrase then fails, the block after the loop
                        // puts pageNoB1 back and clears lastFindString.
                        retFindResult.pageNoB1 = tmpPage.getPageIndex() - SDFDocument.FIRSTPAGE + 1;  // B1
						retFindResult.lastFindString = (string)(findOptions["findString"].Clone ());

                        bFound = true;

                        // Each remaining search word is compared with the next word that is not a
                        // space or a line break; a null word means the page ran out partway
                        // through the phrase.
                        for (int i = 1; bFound && i < findStrings.Length; i++)
                        {
                            while ((wordString = _sdfWordIterator.getNextWord()) == " " || wordString == "\r\n" && wordString != null);
                            
                            if (wordString == null || !findWord (tmpPage, findOptions, ref retFindResult, ref wordString, ref findStrings[i]))
                            {
                                bFound = false;
                                if (retFindResult.rects != null)
                                    retFindResult.rects.Clear ();
                                // When going backward, this undoes the words consumed by the
                                // partial match, and the line-end spaces skipped among them, so
                                // the scan resumes one word before where the phrase started.
                                if (!bNext)
                                    for (int j = 0; j < i; j++)
                                        while ((wordString = _sdfWordIterator.getPreviousWord ()) == " ");
                                break;
                            }
                        }

                        // Stops on a full phrase match, or when the page ran out while the later
                        // words were being read.
                        if (bFound || wordString == null)
                            break;

                    }
                }
                                   
                // Clearing lastFindString makes the next find with the same text build a fresh
                // iterator instead of resuming a finished one.
                if (!bFound)
                {
                    retFindResult.lastFindString = null;
                    retFindResult.pageNoB1 = lastFindResult.pageNoB1;
                    if (retFindResult.rects != null)
                        retFindResult.rects.Clear ();
                }

                return retFindResult;
            }
        }

        /// <summary>
        /// On a match, builds the rectangle from the iterator's current word and line. It scales by
        /// 72000 / 4800, which is 15, and adds the block's offsets. For example, a word at x 100
        /// and width 40 in a block with across 2000 gets X = 1500 + 2000 = 3500 and Width = 600.
        /// </summary>
        private bool findWord (SDFPage tmpPage, Dictionary<string, string> findOptions, ref FindResult findResult, ref string wordString, ref string wordToFind)
        {
            if (wordByWordMatch (wordString, findOptions, wordToFind))
            {
                Rect pgRect = new Rect (0, 0, tmpPage.getWidth (), tmpPage.getHeight ());

                double pgHeight = pgRect.Height;

                Rect wordRect = new Rect ();
	      
                // last word was found so find it's coords and push a rect for it onto the page's search rect list
                wordRect.X = _sdfWordIterator.CurrentWord.x * 72000 / 4800 + _sdfWordIterator.CurrentLine.parentBlock.data.across;
                wordRect.Width = _sdfWordIterator.CurrentWord.width * 72000 / 4800;
                wordRect.Y = _sdfWordIterator.CurrentLine.top * 72000 / 4800 + _sdfWordIterator.CurrentLine.parentBlock.data.down;
                wordRect.Height = (_sdfWordIterator.CurrentLine.bottom - _sdfWordIterator.CurrentLine.top) * 72000 / 4800;

                // The list is created on the first match, so a result with no hit may still hold a
                // null list.
                if (findResult.rects == null)
                    findResult.rects = new List<Rect> ();


                /* absolute values are good */
                findResult.rects.Add (wordRect);

                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Turns stored search hits, each given as a line and word number, into rectangles on one
        /// page, using the same scaling as findWord.
        /// </summary>
        public override FindResult fillFindResults (int pgNo, List <DBWordSearchResult> wordsList)
        {
            FindResult retFindResult = new FindResult ();
            retFindResult.zenrinixDoc = this;
            retFindResult.docName = DocumentName;
            SDFPage tmpPage = sdfDoc.getSDFPage (pgNo);
            retFindResult.rects = new List <Rect> ();

            SDFWordIterator sdfWordIter = new SDFWordIterator (this, pgNo, ReadingDirection, true, null);

            Rect pgRect = new Rect (0, 0, tmpPage.getWidth (), tmpPage.getHeight ());

            double pgHeight = pgRect.Height;
            Rect wordRect;

            foreach (DBWordSearchResult res in wordsList)
            {
                // A line or word that is not on the page gets no rectangle.
                if (sdfWordIter.getWordAt (res.lineNo, res.wordNo) == null)
                    continue;

                wordRect = new Rect ();
	            // last word was found so find it's coords and push a rect for it onto the page's search rect list
	            wordRect.X = sdfWordIter.CurrentWord.x * 72000 / 4800 + sdfWordIter.CurrentLine.parentBlock.data.across;
	            wordRect.Width = sdfWordIter.CurrentWord.width * 72000 / 4800;
	            wordRect.Y = sdfWordIter.CurrentLine.top * 72000 / 4800 + sdfWordIter.CurrentLine.parentBlock.data.down;
	            wordRect.Height = (sdfWordIter.CurrentLine.bottom - sdfWordIter.CurrentLine.top) * 72000 / 4800;

	            if (retFindResult.rects == null)
		            retFindResult.rects = new List <Rect> ();


	            /* absolute values are good */
	            retFindResult.rects.Add (wordRect);
            }
            // The iterator is disposed here because it was made only for this call.
            sdfWordIter.Dispose ();

            return retFindResult;
        }


        /// <summary>
        /// The four open variants differ only in the two rendering flags they pass to open.
        /// </summary>
        public sealed override void openForDataAccessOnly (string fileName)
		{
			open (fileName, false, false);
		}

        public sealed override void openForPageDisplay (string fileName)
		{
			open (fileName, true, true);
		}

        public sealed override void openForFastRenderingOnly (string fileName)
		{
			open (fileName, false, true);
		}

        public sealed override void openForNormalRenderingOnly (string fileName)
		{
			open (fileName, true, false);
		}

		/// <summary>
		/// Creates and opens a new engine document, then takes the display name and the title from
		/// the file name without its folder or extension. For example, Atlas.sdf gives "Atlas". The
		/// ID comes from that name, and an annotations manager is made before the annotations file
		/// is opened.
		/// </summary>
		protected sealed override void open (string fileName, bool bInitNormalRender, bool bInitFastRender)
        {
			_filePathAndName = fileName;

            sdfDoc = new SDFDocument();
            sdfDoc.open (fileName);

			DocumentName = Path.GetFileNameWithoutExtension (fileName);
			_titleFromFile  = DocumentName;
            _author = "";

			ID = idFromName(DocumentName);
			
			_annotMan = new AnnotationsManager (this);
			
			openAnnotationsFile ();
        }

        /// <summary>
        /// Closes the annotations before the document. When no document is open it only sets the
        /// field to null, so calling it again does no harm.
        /// </summary>
        public override void close()
        {
            if (sdfDoc != null)
            {
				closeAnnotationsFile ();
                sdfDoc.close();
            }

			sdfDoc  = null;
        }

        public override List <Rect> getWordsRectsFromRect (int pageNoIndexB1, double x, double y, double w, double h, ref string theText)
        {
            return null;
        }

        /// <summary>
        /// Reads every word the iterator returns inside the given rectangle and joins them in
        /// order, including the space and line-break strings it returns.
        /// </summary>
        public override string getTextFromRect (int pageNoIndexB1, double x, double y, double w, double h)
        {
            StringBuilder sb = new StringBuilder();
            SDFPage tmpPage = sdfDoc.getSDFPage(this.getNativePageIndexB0(pageNoIndexB1)  /* B0 */);
            Rect rectInPage = new Rect (x, y, w, h);

            SDFWordIterator sdfWordIter = new SDFWordIterator(this, pageNoIndexB1, ReadingDirection, true, null, rectInPage);

            string wordString = sdfWordIter.getNextWord();

            while (wordString != null)
            {
                sb.Append(wordString);
                wordString = sdfWordIter.getNextWord();
            }
            sdfWordIter.Dispose();

            return sb.ToString();
        }

        /// <summary>
        /// Draws the page into a DrawingVisual and renders that into a bitmap. The size arguments
        /// are passed by reference because drawPageOnDC fills in whichever one was given as -1, and
        /// the bitmap must be sized after that.
        /// </summary>
        public override BitmapSource getPageImage (int pageIndexB1, int WidthInPix, int HeightInPix, bool bFastDraw)
        {
            int pageIndexB0 = getNativePageIndexB0(pageIndexB1);

            sdfDoc.readAllPageData (pageIndexB0);

            DrawingVisual drawingVisual = new DrawingVisual();
            // Retrieve the DrawingContext in order to create new drawing content.
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            // Draw the page into the DrawingContext.
            drawPageOnDC (drawingContext, pageIndexB1, ref WidthInPix, ref HeightInPix);

            // Persist the drawing content.
            drawingContext.Close();
            
            RenderTargetBitmap bmp;
            
            // Fast drawing turns off anti-aliasing and renders at the requested size. Normal
            // drawing doubles both the pixel size and the DPI, so the image covers the same area
            // with four times the pixels.
            if (bFastDraw)
            {
                drawingVisual.SetValue (RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
                bmp = new RenderTargetBitmap (WidthInPix, HeightInPix, DPI /* 72 */, DPI /* 72 */, PixelFormats.Pbgra32);
            }
            else
                bmp = new RenderTargetBitmap (WidthInPix * 2, HeightInPix * 2, DPI * 2, DPI * 2, PixelFormats.Pbgra32);
            
            bmp.Render (drawingVisual);

            // WPF lets a frozen bitmap be read from threads other than the one that made it.
            if (bmp.CanFreeze)
                bmp.Freeze();

            return bmp;
        }

        /// <summary>
        /// Keeps the page's aspect ratio. If WidthInPix is -1, the width is worked out from the
        /// height; otherwise the height is worked out from the width and the height passed in is
        /// replaced. For example, a page 612000 by 792000 with HeightInPix 1000 gets WidthInPix
        /// 772, and with DPI 72 the scale is 1000 / 792 ≈ 1.263.
        /// </summary>
        public void drawPageOnDC (DrawingContext dc, int pageIndexB1, ref int WidthInPix, ref int HeightInPix)
        {
            int pageIndexB0 = getNativePageIndexB0(pageIndexB1);

            sdfDoc.readAllPageData (pageIndexB0);
            sdfDoc.readAllPageData (pageIndexB0);
            SDFPage tmpPage = sdfDoc.getSDFPage (pageIndexB0);

            double scaleForPrintVisual;  // divide pixels by this to get page size in points for printing visual

            if (WidthInPix == -1)
            {
                WidthInPix = (int)(((double)HeightInPix * (double)tmpPage.getWidth()) / tmpPage.getHeight());
                scaleForPrintVisual = (double)HeightInPix / (tmpPage.getHeight() * DPI / 72000.0);
            }
            else 
            {
                HeightInPix = (int)(((double)WidthInPix * (double)tmpPage.getHeight()) / tmpPage.getWidth());
                scaleForPrintVisual = (double)WidthInPix / (tmpPage.getWidth() * DPI / 72000.0);
            }

            tmpPage.draw(dc, scaleForPrintVisual, 96);
        }

        /// <summary>
        /// Page 1 maps to FIRSTPAGE, page 2 to FIRSTPAGE + 1, and so on.
        /// </summary>
        public int getNativePageIndexB0(int  pageIndexB1)
        {
            return pageIndexB1 - 1 + SDFDocument.FIRSTPAGE /* B0 */;
        }

        /// <summary>
        /// Reports the document-wide page size, so every page index gets the same dimensions.
        /// </summary>
        public override void getPageNativeDims (int pageIndexB1, ref double pgW, ref double pgH)
        {
            pgW = sdfDoc.getPgWidth ();
            pgH = sdfDoc.getPgHeight ();
        }

        /// <summary>
        /// The native units are 72000 per inch here, so a height of 792000 gives 11 inches.
        /// </summary>
        public override void updatePage (IPageViewer pv)
        {
            double w = 800, h = 0;

            getPageNativeDims (pv.CurrentPageB1 - 1, ref w, ref h);

            pv.WidthInNativeUnits = w;
            pv.HeightInNativeUnits = h;
            pv.WidthToHeightRatio = pv.WidthInNativeUnits / pv.HeightInNativeUnits;

            _pageHeightInInches = h / 72000.0;
            _pageWidthInInches = w / 72000.0;
        }

		/// <summary>
		/// Asks for a page range, then prints each page as its own visual at 300 DPI, scaled to fit
		/// the printable area without distortion.
		/// </summary>
		public override void print ()
		{
			PrintDialog dlg = new PrintDialog ();
			dlg.MinPage = 1;
			dlg.MaxPage = (uint)NPages;
			dlg.UserPageRangeEnabled = true;

			// Display the dialog. Printing goes on unless the user cancels it.
			if (dlg.ShowDialog () != false)
			{
				double width = dlg.PrintableAreaWidth, // of page to be filled with image (not same as printHorzResolution or printVertResolution)
					height = dlg.PrintableAreaHeight;  // ie. users printable area

				int printRangeFirstPageNo, printRangeLastPageNo;

				if (dlg.PageRangeSelection == PageRangeSelection.AllPages)
				{
					printRangeFirstPageNo = 1;
					printRangeLastPageNo = NPages;
				}
				else
				{
					printRangeFirstPageNo = dlg.PageRange.PageFrom;
					printRangeLastPageNo = dlg.PageRange.PageTo;
				}

				// DPI is a member used by rendering too, so its value is put back after printing.
				int displayDPI = DPI;
				DPI = 300;

				DrawingVisual drawingVisual;
				DrawingContext drawingContext;

				double pgW = 1, pgH = 1;

				int WidthInPxConstrToArea;
				int HeightInPxConstrToArea;

				for (int pageIndexB1 = printRangeFirstPageNo; pageIndexB1 <= printRangeLastPageNo; pageIndexB1++)
				{
					drawingVisual = new DrawingVisual();
					drawingContext = drawingVisual.RenderOpen();

					ResourceDictionary mainResDict = App.mainTextResourceDictionary;

					getPageNativeDims (pageIndexB1, ref pgW, ref pgH); // pgW and pgH - not modified in this call

					// A page wider in proportion than the printable area is fitted to the area's
					// width, and any other page is fitted to its height. For example, an area of
					// 800 by 1000 (ratio 0.8) and a page ratio of 0.773 take the else branch:
					// height 3000 px and width about 2318 px.
					if ((pgW / pgH) > (width / height))
					{
						WidthInPxConstrToArea = (int)(width / 100 * DPI);
						HeightInPxConstrToArea = (int)(WidthInPxConstrToArea * pgH / pgW);
					}
					else // page more elongated than paper
					{
						HeightInPxConstrToArea = (int)(height / 100 * DPI);
						WidthInPxConstrToArea = (int)(HeightInPxConstrToArea * pgW / pgH);
					}

					// format and draw one page to the drawing context
					drawPageOnDC (drawingContext, pageIndexB1, ref WidthInPxConstrToArea, ref HeightInPxConstrToArea);
					drawingContext.Close();

					// print the drawing context
					dlg.PrintVisual (drawingVisual, (mainResDict["Pages"] as string) + pageIndexB1);
				}
				DPI = displayDPI;
			}
		}

        /// <summary>
        /// Adds one entry to each of the three lists for every link on the page, in the same order,
        /// so equal indexes describe the same link. Page data is read first if it has not been
        /// loaded yet.
        /// </summary>
        public override void checkLinks (int pgNo, List<Rect> rects, List <string> linkTo, List <LinkTypes> linkTypes)
        {
            SDFPage sdfPage = sdfDoc.getSDFPage (getNativePageIndexB0(pgNo));

            if (!sdfPage.isPageDataRead())
                sdfDoc.readAllPageData(getNativePageIndexB0(pgNo));

            SDFLink[] links = sdfPage.getLinks ();

            if (links == null || links.Length == 0)
                return;

            Rect rect;

            foreach (SDFLink link in links)
            {
                rect = link.getRect ();
                rects.Add (rect);

                // For both page-number link types only the text before the first comma is kept, so
                // "12,340" gives "12".
                if (link.getType () == SDFLink.LINK_TYPE_PAGENO_PARANO || link.getType () == SDFLink.LINK_TYPE_PAGENO_YPOS)
                {
                    linkTypes.Add (LinkTypes.PAGENO);
                    string[] linkDest = link.getText ().Split (',');
                    linkTo.Add (linkDest [0]);
                }
                else if (link.getType () == SDFLink.LINK_TYPE_INTERNET)
                {
                    linkTypes.Add (LinkTypes.INTERNET);
                    linkTo.Add (link.getText ());
                }
                else if (link.getType() == SDFLink.LINK_TYPE_PICTURE)
                {
                    linkTypes.Add(LinkTypes.PICTURE);
                    linkTo.Add(link.getText());
                }
                else if (link.getType() == SDFLink.LINK_TYPE_MOVIE)
                {
                    linkTypes.Add(LinkTypes.MOVIE);
                    linkTo.Add(link.getText());
                }
                else if (link.getType() == SDFLink.LINK_TYPE_FILE)
                {
                    linkTypes.Add(LinkTypes.FILE);
                    linkTo.Add(link.getText());
                }
                else if (link.getType() == SDFLink.LINK_TYPE_AUDIO_FILE)
                {
                    linkTypes.Add(LinkTypes.AUDIO_FILE);
                    linkTo.Add(link.getText());
                }
                else
                {
                    // Any other link type is added as NONE with its raw text, so the three lists
                    // stay the same length.
                    linkTypes.Add(LinkTypes.NONE);
                    linkTo.Add (link.getText ());
                }
            }
        }

        /// <summary>
        /// Looks for a word whose box contains the point by walking words from an iterator limited
        /// to a band around y. It returns null if no word is hit, and a hit made of Arabic text is
        /// reversed before it is returned.
        /// </summary>
        public override string getWordUnderPoint (int pgNo, double x, double y)
        {
            string theWord;
            SDFPage tmpPage = sdfDoc.getSDFPage (pgNo);

            Rect lineRect = new Rect ();
            lineRect.X = 0; lineRect.Y = (y-1); lineRect.Width = tmpPage.getWidth (); lineRect.Height = (y+2);
            int pgH = tmpPage.getHeight ();

            SDFWordIterator sdfWordIter = new SDFWordIterator (this, pgNo, readingOrder, true, null, lineRect);

            theWord = null;

            SDFWord sdfWord;
            bool bNewLine = false;
            Rect wordRect;
            // A line end returns a null word with bNewLine set. The loop skips it and goes on
            // rather than treating it as the end of the words.
            while ((sdfWord = sdfWordIter.getNextSDFWord (ref bNewLine)) != null || bNewLine)
            {
                if (sdfWord != null)
                {
                    wordRect = new Rect ();
                    // Same conversion as findWord: word and line values are scaled by 15 and
                    // offset by the block's position.
                    wordRect.X = sdfWord.x * 72000 / 4800 + sdfWordIter.CurrentLine.parentBlock.data.across;
                    wordRect.Width = sdfWord.width * 72000 / 4800;
                    wordRect.Y = sdfWordIter.CurrentLine.top * 72000 / 4800 + sdfWordIter.CurrentLine.parentBlock.data.down;
                    wordRect.Height = (sdfWordIter.CurrentLine.bottom - sdfWordIter.CurrentLine.top) * 72000 / 4800;

                    // The band also keeps the lines below the point, so the word's y is tested too.
                    if (wordRect.X <= x && wordRect.Right >= x && wordRect.Y <= y && wordRect.Bottom >= y)
                    {
                        theWord = sdfWord.ToString ();
                        break;
                    }
                }
                else
                    continue;
            }
            // Disposed after the loop, so it is released whether or not a word was found.
            sdfWordIter.Dispose ();

            if (theWord != null && ZenrinixDoc.isArabicStr (theWord))
                theWord = ZenrinixDoc.reverseArabicStr (theWord);

            return theWord;
        }
	}


}
