/*
 * Serves as the abstract base for an open book, with a PDF or SDF subclass picked from the file
 * name's ending. The base keeps the shared state: metadata, page size, bookmarks, reading order,
 * the annotations manager, the last viewed page and the rendering DPI. Subclasses supply opening,
 * closing, rendering, text extraction and search. Static helpers decide whether a string is mostly
 * Arabic or Latin, reverse it and normalise words for search; wordByWordMatch builds on them.
 * createSummary reads highlights and notes page by page, crops page images and writes an HTML
 * folder. Dispose and the finalizer both go through Dispose(bool), which calls the abstract close
 * at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;

using ZensaVel.Sources.Dialogs;

namespace ZensaVel
{
    public abstract class ZenrinixDoc: IDisposable
    {

        /// <summary>
        /// Reading direction of the book; getWordIterator passes it on to the word iterators.
        /// </summary>
        public enum ReadingOrder
        {
            LTR,
            RTL
        }

        /// <summary>
        /// Set only after close has returned in Dispose(bool), so close runs at most once per
        /// object.
        /// </summary>
        protected bool m_disposed;

        protected int _id;
        protected AnnotationsManager _annotMan;
        

        protected ReadingOrder readingOrder;
        protected int _indexOfContentsPage;
        /// <summary>
        /// Page numbers in this class are 1-based unless a name says otherwise; the constructor
        /// starts this at 1.
        /// </summary>
        protected int _lastViewedPageNoB1; // 1 based

        protected string _filePathAndName;
        protected List<BookmarkItem> _bookmarks;
        protected string _docName;
        protected string _titleFromFile;
        protected string _author;
        protected double _pageHeightInInches;
        protected double _pageWidthInInches;
        /// <summary>
        /// Starts at 96 in the constructor; subclasses may read it when rendering.
        /// </summary>
        private int _dpi;
        private bool _isRasterising;

        
        public abstract int NPages { get; }
        
             


        public double PageHeightInInches
        {
            get { return _pageHeightInInches; }
        }

        public double PageWidthInInches
        {
            get { return _pageWidthInInches; }
        }
        public bool isRasterising
        {
            get { return _isRasterising; }
            set { _isRasterising = value; }
        }
        

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        
        
        

        public int DPI
        {
            get { return _dpi; }
            set { _dpi = value; }
        }

        

        public string FilePathAndName
        {
            get { return _filePathAndName; }
        }
        
             

        public ReadingOrder ReadingDirection
        {
            get { return readingOrder; }
        }

        public List<BookmarkItem> Bookmarks
        {
            get { return _bookmarks; }
            set { _bookmarks = value; }
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive comparison; on duplicate names the first in
        /// list order wins, and null means no match.
        /// </summary>
        public BookmarkItem getBookmarkFromName(string bmName)
        {
            foreach (BookmarkItem bm in _bookmarks)
            {
                if (bm.name.Equals(bmName))
                    return bm;
            }
            return null;
        }


       
        /// <summary>
        /// The constructor sets this to -1.
        /// </summary>
        public int IndexOfContentsPage
        {
            get { return _indexOfContentsPage; }
            set { _indexOfContentsPage = value; }
        }

        

        public string DocumentName
        {
            get { return _docName; }
            set { _docName = value; }
        }

        public string TitleFromFile
        {
            get { return _titleFromFile; }
        }

        public string Author
        {
            get { return _author; }
        }
        
       
        public AnnotationsManager AnnotMan
        {
            get { return _annotMan; }
        }
        
       

        public int LastViewedPageNoB1
        {
            get { return _lastViewedPageNoB1; }
            set { _lastViewedPageNoB1 = value; }
        }
        
       
     
        /// <summary>
        /// Sets the defaults the rest of the class relies on: contents page -1, last viewed page 1,
        /// an empty bookmark list and 96 DPI.
        /// </summary>
        public ZenrinixDoc()
        {
           IndexOfContentsPage = -1;
           LastViewedPageNoB1 = 1;
           Bookmarks = new List<BookmarkItem>();

          
            DPI = 96;

            

        }

        #region IDisposable Members

        public void Dispose()
        // Implementation of dispose pattern
        {
            Dispose(true); // call Dispose(bool) below
            GC.SuppressFinalize(this); // tell garbage collector not to call finalizer
        }

        /// <summary>
        /// Both the user path and the finalizer path call close; calledByUser does not change what
        /// runs. If close throws, m_disposed stays false, so a later call tries again.
        /// </summary>
        protected void Dispose(bool calledByUser)
        {
            if (!m_disposed)
            {

                close();
                
                m_disposed = true; // this means Dispose has been called
            }
        }

        // this destructor will run only if the Dispose method 
        // does not get called, i.e. it won't run if we call Dispose.
        ~ZenrinixDoc()
        {
            Dispose(false); // we are calling dispose, 
                            // but indicating Dispose not called by the user
        }
        #endregion


        /// <summary>
        /// Any exception from opening is caught and shown in a message box, not passed on. This
        /// includes the NullReferenceException thrown when _annotMan has not been assigned.
        /// </summary>
        public void openAnnotationsFile()
        {
            try
            {
                _annotMan.open();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// Unlike openAnnotationsFile, this checks for null first, so it is a no-op when no manager
        /// exists.
        /// </summary>
        public void closeAnnotationsFile()
        {
            if (_annotMan != null)
                _annotMan.close();
        }

        #region abstract functions

        public abstract FindResult fillFindResults(int pgNo, List<DBWordSearchResult> wordsList);

        public abstract FindResult find(Dictionary<string, string> findOptions, ref FindResult lastFindResult, bool bNext);
        
       
        /// <summary>
        /// EndsWith with ignoreCase true and a null culture matches the ending in any case, so
        /// "Book.PDF" gives a ZenrinixPDFDoc. The suffix has no dot, so any name ending in those
        /// three letters matches. Every other ending returns null.
        /// </summary>
        public static ZenrinixDoc getTheRightZenrinixDoc(string name)
        {
            if (name.EndsWith("pdf", true, null))
                return new ZenrinixPDFDoc();
            else if (name.EndsWith("sdf", true, null))
                return new ZenrinixSDFDoc();
      

            return null;
        }

        /// <summary>
        /// The book ID made from its name. The same name gives the same ID in every run, as the
        /// .ant header and the library and index databases need; string.GetHashCode changes per run.
        /// </summary>
        public static int idFromName(string name)
        {
            // Polynomial hash with base 31, for example "ab" gives 97*31 + 98 = 3105. An empty
            // name gives 0.
            int id = 0;
            // unchecked lets long names wrap around int, so IDs can be negative; equal names still
            // give equal IDs.
            foreach (char c in name)
                id = unchecked(id * 31 + c);
            return id;
        }

        #region data extraction
        public abstract string getTextFromRect(int pageNoIndexB1, double x, double y, double w, double h);
        public abstract List<Rect> getWordsRectsFromRect(int pageNoIndexB1, double x, double y, double w, double h, ref string theText);
        public abstract BitmapSource getPageImage(int pageIndexB1, int WidthInPix, int HeightInPix, bool bFastDraw);

        public abstract void getPageNativeDims(int pageIndexB1, ref double pgW, ref double pgH);
         public abstract void checkLinks(int pgNo, List<Rect> rects, List<string> linkTo, List<LinkTypes> linkTypes);

        public abstract string getWordUnderPoint(int pgNo, double x, double y);

        /// <summary>
        /// Parameters pass unchanged to the iterator constructor; which iterator is built depends
        /// only on the exact runtime type.
        /// </summary>
        public ZenrinixDocWordIterator getWordIterator(int pgIndex, ReadingOrder ro, bool startFromBegnining, Dictionary<string, string> ep)
        {

            // This compares exact runtime types, so a subclass of ZenrinixPDFDoc or ZenrinixSDFDoc
            // gets null.
            if (this.GetType().Equals(typeof(ZenrinixPDFDoc)))
                return new PDFWordIterator((ZenrinixPDFDoc)this, pgIndex, ro, startFromBegnining, ep);
            else if (this.GetType().Equals(typeof(ZenrinixSDFDoc)))
                return new SDFWordIterator((ZenrinixSDFDoc)this, pgIndex, ro, startFromBegnining, ep);

            return null;
        }

        /// <summary>
        /// Counts characters in 'A'..'z' (this range also holds [ \ ] ^ _ and `) and in the Arabic
        /// block U+0600–U+06FF. Ties count as Arabic, so "abc" gives false, while "" or "123" give
        /// true.
        /// </summary>
        public static bool isArabicStr(string str)
        {
            char[] strChars= str.ToCharArray();
            int arbChars = 0, engChars = 0;
            foreach (char ch in strChars)
            {
                if (ch >= 'A' && ch <= 'z') 
                    engChars++;
                if (ch >= 0x600 && ch <= 0x6FF)
                    arbChars++;
            }
            if(arbChars<engChars) return false;
            return true;
        }

        /// <summary>
        /// Reverses UTF-16 code units one by one, so "abc" becomes "cba". Surrogate pairs and
        /// combining marks are reversed along with everything else.
        /// </summary>
        public static string reverseArabicStr(string str)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                result.Append(str[str.Length-1-i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Options are compared with bool.ToString(), so only the exact strings "True" and "False"
        /// take effect; "true" or a missing key leaves the word unchanged. Arabic words may be
        /// reversed first, then have diacritics stripped and hamza forms folded, in that order.
        /// Other words are only lowercased, and only when matchCase is "False".
        /// </summary>
        public static string filterWord(string srcWord, Dictionary<string, string> filterOptions, bool reverseArabic)
        {
            string s = srcWord;
            
            if (isArabicStr(s))
            {
                if (reverseArabic)
                    s = reverseArabicStr(s);
                if (filterOptions != null)
                {
                    if (filterOptions.ContainsKey("ignoreDiac"))
                    {
                        if (filterOptions["ignoreDiac"] == true.ToString())
                        {
                            StringBuilder result = new StringBuilder();
                            // Each char widens to uint here, so the range tests compare code
                            // points within the Basic Multilingual Plane.
                            foreach (uint ch in s.ToCharArray())
                            {
                                // The three skipped ranges are Arabic marks: U+0610–U+0616, the
                                // harakat U+064B–U+0658 and the Quranic annotation signs
                                // U+06D6–U+06ED.
                                if (ch >= 0x0610 && ch <= 0x0616) continue;
                                if (ch >= 0x064B && ch <= 0x0658) continue;
                                if (ch >= 0x06D6 && ch <= 0x06ED) continue;
                                result.Append((char)ch);
                            }
                            s = result.ToString();
                        }
                    }

                    if (filterOptions.ContainsKey("ignoreHamza"))
                    {
                        if (filterOptions["ignoreHamza"] == true.ToString())
                        {
                            StringBuilder result = new StringBuilder();
                            for (int j = 0; j < s.Length; j++)
                            {
                                // Alef variants with madda, hamza above or below, wasla and wavy
                                // hamza, plus U+0675, are all replaced by the bare alef U+0627.
                                // Stripping and folding then compare equal.
                                if (s[j] == 0x622 || s[j] == 0x623 || s[j]== 0x625 || s[j] == 0x671 || s[j]== 0x672
                                || s[j] == 0x673 || s[j] == 0x675)
                                   result.Append('\u0627');
                                else
                                    result.Append(s[j]);
                            }
                            s = result.ToString();
                        }
                    }
                
                }
            }
            else // english
            {
                if (filterOptions != null)
                {
                    if (filterOptions.ContainsKey("matchCase"))
                    {
                        if (filterOptions["matchCase"] == false.ToString())
                        {
                            s = s.ToLower();
                        }
                    }
                   
                }
            }

            return s;
           
        }
       
        /// <summary>
        /// Only srcStr is filtered, with no reversing; strToFind is compared as given, so it should
        /// already be normalised the same way. findOptions must hold "wholeWord", or the indexer
        /// throws KeyNotFoundException. Any value other than "False" means exact equality.
        /// </summary>
        protected bool wordByWordMatch(string srcStr, Dictionary<string, string> findOptions, string strToFind)
        {
            srcStr = filterWord(srcStr, findOptions, false);

            if (findOptions["wholeWord"] == false.ToString())
            {
                if (srcStr.Contains(strToFind))
                    return true;
                else
                    return false;
            }
            else
            {
                if (srcStr.Equals(strToFind))
                    return true;
                else
                    return false;
            }
            
        }

        /// <summary>
        /// Writes to a folder named after the summary file, without its extension, placed next to
        /// it, and puts index.html inside. Pages run from startSummPage through startSummPage +
        /// nSummPages - 1 and are passed as 1-based indices. Highlights become cropped PNGs and
        /// notes become div blocks, page by page in that order.
        /// </summary>
        public void createSummary(string summaryFileName, int startSummPage, int nSummPages, 
            bool bIsSaveHighlights, bool bIsSaveNotes)
        {
            string DirPath = Path.GetDirectoryName(summaryFileName) + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension(summaryFileName);
            string docName = Path.GetFileNameWithoutExtension(summaryFileName);

            FileStream fs = null;
            StreamWriter hw = null;
            try
            {
                Directory.CreateDirectory(DirPath);
                fs = new FileStream(DirPath+Path.DirectorySeparatorChar+"index.html", FileMode.Create);
                hw = new StreamWriter(fs);
                // Placeholders only: getPageNativeDims overwrites w and h through ref before
                // scaleRatio is computed.
                double w = 800.0, h = 0;
            

                hw.WriteLine("<html>\n<head><meta http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\">\n<title>"
                    + docName + "</title>\n</head>\n<body>\n");
                for (int pg = startSummPage; pg < startSummPage + nSummPages; pg++)
                {
                    if (bIsSaveHighlights)
                    {
                        List<Highlight> theList = AnnotMan.getHighlightsForPage(pg);

                        // Renders at 800 pixels wide; -1 is passed for the height.
                        BitmapSource page = this.getPageImage(pg, 800, -1, true);
                        this.getPageNativeDims(pg, ref w, ref h);
                        // Maps native page units to the 800-pixel image. For example, a native
                        // width of 612 gives a ratio of about 1.307, so a highlight at x = 100 is
                        // cropped from pixel about 130.7.
                        double scaleRatio = 800.0 / w;
                        foreach (Highlight highlight in theList)
                        {
                            WriteableBitmap bmSrc = PageViewer.copyIntoBitmap(page, highlight.X * scaleRatio, highlight.Y * scaleRatio, highlight.W * scaleRatio, highlight.H * scaleRatio);
                            // A null crop is skipped, so that highlight gets neither a PNG nor an
                            // img line.
                            if (bmSrc != null)
                            {
                                using FileStream file1 = new FileStream(DirPath + Path.DirectorySeparatorChar + highlight.AnnotID + ".png", FileMode.Create);
                                PngBitmapEncoder encoder = new PngBitmapEncoder();
                                encoder.Interlace = PngInterlaceOption.On;
                                encoder.Frames.Add(BitmapFrame.Create(bmSrc));
                                encoder.Save(file1);
                                // The image file and its img tag share the AnnotID name, so each
                                // tag points at the PNG just saved in the same folder.
                                hw.WriteLine("\n<img style=\"padding:2px\" src=\"" + highlight.AnnotID + ".png\">\n<br style=\"clear:all\">\n");
                                file1.Close();
                            }
                        }
                    }

                    if (bIsSaveNotes)
                    {
                        List<Note> theList = AnnotMan.getNotesForPage(pg);
                        foreach (Note n in theList)
                        {
                            // Notes that isArabicStr counts as Arabic get dir="RTL" so they show
                            // right to left.
                            if (isArabicStr(n.TheText))
                                hw.WriteLine("<div dir=\"RTL\">");
                            else
                                hw.WriteLine("<div>");
                            hw.WriteLine(n.TheText);
                            hw.WriteLine("</div><br/>");
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any exception stops the remaining pages; files already written stay on disk. The
                // writer is closed before its stream so buffered text is flushed.
                string msg = App.mainTextResourceDictionary["SummaryCreationFail"] as string;
                MessageDlgBox exceptDlg = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, msg);
                exceptDlg.ShowDialog();
                
                if (hw != null)
                    hw.Close();
                if (fs != null)
                    fs.Close();

                return;
            }
            
            // Same order on success: the StreamWriter is closed first so its buffer reaches the
            // FileStream.
            hw.Close();
            fs.Close();
            string msg1 = App.mainTextResourceDictionary["SummaryCreate"] as string 
                + "\n" + DirPath + "\n" +App.mainTextResourceDictionary["SummaryCreate2"];
            MessageDlgBox dlg = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, msg1);
            dlg.ShowDialog();
            
        }

        #endregion

        

        #endregion
        public abstract void updatePage(IPageViewer pv);
        public abstract void print();
      
        public abstract void openForDataAccessOnly(string fileName);
        public abstract void openForPageDisplay(string fileName);
        public abstract void openForFastRenderingOnly(string fileName);
        public abstract void openForNormalRenderingOnly(string fileName);
        /// <summary>
        /// The four public open variants sit alongside this protected open, which takes separate
        /// flags for normal and fast rendering setup.
        /// </summary>
        protected abstract void open(string fileName, bool bInitNormalRender, bool bInitFastRender);
        /// <summary>
        /// Called from Dispose(bool) on both the Dispose and the finalizer paths.
        /// </summary>
        public abstract void close();

    }
}
