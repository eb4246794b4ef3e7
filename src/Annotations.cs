using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Ink;

namespace ZensaVel
{
    /// <summary>
    /// This is the common superclass for all types of anotations, for example notes or highglights. It supports the creator's name, creation time and background color properties, as well as a unique name that is assigned by the application
    /// </summary>
    public abstract class Annotation
    {
        /// <summary>
        /// Initializes a new instance of the Annotation class
        /// </summary>
        /// <param name="doc">The book currently being read</param>
        /// <param name="pageIndexB1">The one-based page index of the annotation</param>
        public Annotation(ZenrinixDoc doc, int pageIndexB1)
        {
            // The book id is captured so each record can be matched to its book; read() later
            // overwrites it with the stored value.
            this._bookID = doc.ID;
            // Creation time and creator come from the local clock and the logged-in Windows user;
            // read() replaces both for loaded records.
            this._creationTime = System.DateTime.Now;
            this._creatorName = System.Environment.UserName;
            this.PageNoB1 = pageIndexB1;
        }

        /// <summary>
        /// Initializes a new instance of the Annotation class using all required information
        /// </summary>
        /// <param name="doc">The book currently being read</param>
        /// <param name="pageIndexB1">The one-based page index of the annotation</param>
        /// <param name="name">The annotation's unique name</param>
        /// <param name="x">The x-coordinate of the annotation within the page</param>
        /// <param name="y">The y-coordinate of the annotation within the page</param>
        /// <param name="w">The width of the annotation</param>
        /// <param name="h">The height of the annotation</param>
        public Annotation(ZenrinixDoc doc, int pageIndexB1, string name, double x, double y, double w, double h)
            : this(doc, pageIndexB1)
        {
            this._annotID = name;
            this.X = x;
            this.Y = y;
            this.W = w;
            this.H = h;
        }
        
        protected string _creatorName;
        protected System.DateTime _creationTime;
        protected string _annotID;
        protected long _bookID;
        protected int _pageNoB1;
        protected double _x;
        protected double _y;
        protected double _w;
        protected double _h;
        private Color bgColor;
        protected bool _bSelected;
        public Color BgColor
        {
            get { return bgColor; }
            set { bgColor = value; }
        }

        /// <summary>
        /// Subclasses override this to release their own data; the base only clears the creator
        /// name.
        /// </summary>
        public virtual void cleanUp()
        {
            _creatorName = null;
        }
        /// <summary>
        /// Gets or sets The creator's name
        /// </summary>
        public string CreatorName
        {
            get { return _creatorName; }
            set { _creatorName = value; }
        }

        /// <summary>
        /// Gests the cretion time of the highlight
        /// </summary>
        public System.DateTime CreationTime
        {
            get { return _creationTime; }
        }

        /// <summary>
        /// Gets the name assigned to the highlight by the application
        /// </summary>
        public string AnnotID
        {
            get { return _annotID; }
        }

        public long BookID
        {            
            get { return _bookID; }
        }

        public int PageNoB1
        {
            get { return _pageNoB1; }
            set { _pageNoB1 = value; }
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the highlight within the page
        /// </summary>
        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of the highlight within the page
        /// </summary>
        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        /// Gets or sets the width of the highlight
        /// </summary>
        public double W
        {
            get { return _w; }
            set { _w = value; }
        }

        /// <summary>
        /// Gets or sets the height of the highlight
        /// </summary>
        public double H
        {
            get { return _h; }
            set { _h = value; }
        }

        /// <summary>
        /// Gets or sets the selectedness status of the highlight
        /// </summary>
        public bool Selected
        {
            get { return _bSelected; }
            set { _bSelected = value; }
        }
        
        /// <summary>
        /// Field order here is the record layout read back by read(); subclasses that append fields
        /// must call this first so the base part stays at the start of each record.
        /// </summary>
        public virtual void save(BinaryWriter bw)
        {
            bw.Write(BookID);
            bw.Write(AnnotID);
            bw.Write(CreatorName);            
            bw.Write(CreationTime.Ticks); 
            bw.Write(PageNoB1);            
            bw.Write(X);
            bw.Write(Y);
            bw.Write(W);
            bw.Write(H);
            bw.Write(Selected);
            // Colour bytes are written A, R, G, B, matching the argument order of Color.FromArgb
            // in read().
            bw.Write(bgColor.A);
            bw.Write(bgColor.R);
            bw.Write(bgColor.G);                       
            bw.Write(bgColor.B);
        }

        /// <summary>
        /// Override this method if there is a version 2 divergence in highlight reading or get rid of the version 2 altogether
        /// </summary>
        /// <param name="br"></param>
        /// <param name="annotVersion"></param>
        public virtual void read(BinaryReader br, short annotVersion)
        {           
            _bookID = br.ReadInt64();
            _annotID = br.ReadString();
            _creatorName = br.ReadString();
            // Only the ticks are stored, so the DateTimeKind of the creation time comes back as
            // Unspecified.
            _creationTime = new DateTime(br.ReadInt64());
            _pageNoB1 = br.ReadInt32();
            _x = br.ReadDouble();
            _y = br.ReadDouble();
            _w = br.ReadDouble();
            _h = br.ReadDouble();
            _bSelected=br.ReadBoolean();
            // Arguments are evaluated left to right, so the four bytes are taken in the A, R, G, B
            // order that save() wrote them.
            bgColor = Color.FromArgb(br.ReadByte(), br.ReadByte(), br.ReadByte(), br.ReadByte());
        }        
    }

    public class AnnotationsManager
    { 
        private const string SIGNATURE = "ONSA"; //which stands for ZENRINIX NOTES AND HIGHLIGHTS
        public const short ANNOT_VERSION2 = 80;
        public const short ANNOT_VERSION1 = 64;
        public const short CURRENT_ANNOT_VERSION = ANNOT_VERSION2;
        private List<List<Highlight>> highlightsB1; //One list of hls per page
        private List<List<Note>> notesB1; //One list of Notes per page
        private List<PenAnnotation> penAnnotsB1;

        private string annotsFileName;
        private ZenrinixDoc zenrinixDoc;
        public AnnotationsManager(ZenrinixDoc od)
        {
            zenrinixDoc = od;
            highlightsB1 = new List<List<Highlight>>();
            notesB1 = new List<List<Note>>();
            penAnnotsB1 = new List<PenAnnotation>();
            // The lists get NPages + 1 entries so that a one-based page number can index them
            // directly; entry 0 is never filled by open() or save(), which start at page 1. A
            // 10-page book gets 11 entries per list.
            for (int z = zenrinixDoc.NPages, i = 0; i <= z; i++)//this is a list of lists - the first index represents the page index
            {
                this.highlightsB1.Add(new List<Highlight>());
                this.notesB1.Add(new List<Note>());
                this.penAnnotsB1.Add(new PenAnnotation(od, i));
            }
            // The side file sits in the book's folder and is named after the document, so a book
            // at C:\Books\a.pdf named "Atlas" uses C:\Books\Atlas.ant.
            annotsFileName = System.IO.Path.GetDirectoryName(zenrinixDoc.FilePathAndName) + "\\"
                + zenrinixDoc.DocumentName + ".ant";                
        }

        /// <param name="pageIndexB1">One-based page index</param>
        public Highlight addHighlight(int pageIndexB1, String name, double x, double y, double w, double h, System.Windows.Media.Color clr)
        {            
            Highlight hl = new Highlight(zenrinixDoc, pageIndexB1, name, x, y, w, h, clr);
            // pageIndexB1 must be between 1 and the book's page count, since it indexes the
            // per-page lists directly.
            this.highlightsB1[pageIndexB1].Add(hl);
            return hl;
        }
        /// <summary>
        /// Adds an existing highlight to its page
        /// </summary>
        /// <param name="hl"></param>
        public void addHighlight(Highlight hl)
        {
            this.highlightsB1[hl.PageNoB1].Add(hl);
        }
        /// <param name="pageIndexB1">One-based page index</param>
        public Note addNote(int pageIndexB1, String name, double x, double y, double w, double h)
        {            
            Note nw = new Note(zenrinixDoc, pageIndexB1, name, x, y, w, h);
            this.notesB1[pageIndexB1].Add(nw);
            return nw;
        }

        public void deleteHighlight(int pageIndexB1, String name)
        {
            // If no highlight has this name, null is passed to Remove, which finds nothing and
            // leaves the list unchanged.
            highlightsB1[pageIndexB1].Remove(getHighlightForName(pageIndexB1, name));
        }

        public void deleteNote(int pageIndexB1, String name)
        {
            notesB1[pageIndexB1].Remove(getNoteForName(pageIndexB1, name));
        }

        public List<Highlight> getHighlightsForPage(int pageIndexB1)
        {
            return highlightsB1[pageIndexB1];
        }

        public Highlight getHighlightForName(int pageIndexB1, String name)
        {
            return getHighlightForName(getHighlightsForPage(pageIndexB1), name);
        }

        public Note getNoteForName(int pageIndexB1, String name)
        {
            return getNoteForName(getNotesForPage(pageIndexB1), name);
        }

        public Highlight getHighlightForName(List<Highlight> hls, String name)
        {
            foreach (Highlight hl in hls)
            {
                // The first match wins; names are expected to be unique within a page.
                if (hl.AnnotID == name)
                    return hl;
            }
            return null;
        }

        public Note getNoteForName(List<Note> notes, String name)
        {
            foreach (Note nt in notes)
            {
                if (nt.AnnotID == name)
                    return nt;
            }
            return null;
        }

        public List<Note> getNotesForPage(int pageIndexB1)
        {
            return notesB1[pageIndexB1];
        }
        public PenAnnotation getPenAnnotForPage(int pageIndexB1)
        {
            return penAnnotsB1[pageIndexB1];
        }
        /// <summary>
        /// Saves every page, from 1 to NPages, and all four kinds of data to the book's own side
        /// file.
        /// </summary>
        public void save()
        {
            this.save(this.annotsFileName, 1, zenrinixDoc.NPages, true, true, true, true);
        }


        /// <summary>
        /// Saves the annotations of the document to an annotation file
        /// </summary>
        /// <param name="fileName">The path of the annotation file</param>
        /// <param name="startPage">The page number of the first page whose annotations are saved</param>
        /// <param name="nPages">The number of pages for which to save annotations</param>
        /// <param name="bIsSaveHighlights">Whether or not to save highlights</param>
        /// <param name="bIsSaveNotes">Whether or not to save notes</param>
        public void save(String fileName, int startPage, int nPages, bool bIsSaveHighlights, bool bIsSaveNotes, bool bIsSavePenNotes, bool bIsSaveBookmarks)
        {            
            // FileMode.Create truncates an existing file, so a partial save (fewer pages, or some
            // kinds switched off) replaces everything previously stored in that file.
            FileStream file = new FileStream(fileName, FileMode.Create);
            using BinaryWriter bw = new BinaryWriter(file);
            // Header order is signature, version, name, id, start page, page count;
            // getAnnotFileInfo() and open() read these fields back in exactly this order, so none
            // can be moved or dropped without changing both readers.
            bw.Write(SIGNATURE);
            bw.Write(CURRENT_ANNOT_VERSION);
            bw.Write(zenrinixDoc.DocumentName);
            bw.Write(zenrinixDoc.ID);
            bw.Write(startPage);
            bw.Write(nPages);

            if (bIsSaveBookmarks)
            {
                bw.Write(zenrinixDoc.IndexOfContentsPage);
                bw.Write(zenrinixDoc.LastViewedPageNoB1);

                bw.Write(zenrinixDoc.Bookmarks.Count);
                foreach (BookmarkItem bmk in zenrinixDoc.Bookmarks)
                {
                    bw.Write(bmk.pgIndexB1);
                    bw.Write(bmk.name);
                }
            }
            else
            {
                // When bookmarks are not saved, the same three slots are still written so the
                // reader can skip them: -1 for the contents page, -1 for the last viewed page, and
                // a bookmark count of 0.
                bw.Write(-1);
                bw.Write(-1);

                bw.Write(0);
            }
            // Each section starts with a flag telling whether its data follows; open() reads this
            // flag rather than its own arguments, so a file saved without highlights still parses.
            bw.Write(bIsSaveHighlights);
            if (bIsSaveHighlights)
            {
                for (int i = startPage; i < startPage + nPages; i++)
                {
                    // The per-page count comes before that page's highlights so the reader knows
                    // how many records to read, including 0 for an empty page.
                    bw.Write(highlightsB1[i].Count);
                    foreach (Highlight hl in highlightsB1[i])
                    {
                        hl.save(bw);
                    }
                }
            }
            bw.Write(bIsSaveNotes);
            if (bIsSaveNotes)
            {
                for (int i = startPage; i < startPage + nPages; i++)
                {
                    bw.Write(notesB1[i].Count);
                    foreach (Note nt in notesB1[i])
                    {
                        nt.save(bw);
                    }
                }
            }
            bw.Write(bIsSavePenNotes);
            if (bIsSavePenNotes)
            {
                // Pen data has no per-page count or flag; exactly one PenAnnotation record is
                // written for each page in the range, and open() reads one per page in the same
                // way.
                for (int i = startPage; i < startPage + nPages; i++)
                {
                    penAnnotsB1[i].save(bw);
                }
            }
            bw.Close();
            file.Close();
        }
        public void open()
        {
            this.open(this.annotsFileName, 1, zenrinixDoc.NPages, true, true, true, true);            
        }
        public void close()
        {
            // Cleanup starts at page 1 because entry 0 never holds file data; afterwards the lists
            // are emptied and the document reference dropped, so the manager cannot be used again.
            for (int z = zenrinixDoc.NPages, i = 1; i <= z; i++)
            {
                foreach (Highlight hl in highlightsB1[i])
                {
                    hl.cleanUp();
                }
                foreach (Note nt in notesB1[i])
                {
                    nt.cleanUp();
                }
                penAnnotsB1[i].cleanUp();
                
            }
            highlightsB1.Clear();
            notesB1.Clear();
            penAnnotsB1.Clear();
            zenrinixDoc = null;
        }

        public void getAnnotFileInfo(String fileName, ref int startPage, ref int nPages)
        {            
            ResourceDictionary dict = ZensaVel.App.mainTextResourceDictionary;            
            FileStream file;
            try
            {
                 file = new FileStream(fileName, FileMode.Open);
            }
            catch(Exception e)
            {
                // A file that cannot be opened leaves startPage and nPages untouched, so callers
                // see the values they passed in.
                return; //If the path does not exist we just take it that there are no hl recorded
            }
            using BinaryReader br = new BinaryReader(file);

            if (!br.ReadString().Equals(SIGNATURE))
            {
                throw new Exception(dict["InvSign"] as String);
            }
            short version = br.ReadInt16();
            // Older versions are accepted; only a version newer than this program understands is
            // refused.
            if (version > CURRENT_ANNOT_VERSION)
            {
                throw new Exception(dict["InvFile"] as String);
            }
            if (!br.ReadString().Equals(zenrinixDoc.DocumentName))
            {
                throw new Exception(dict["BookNoMatch"] as String);
            }
            if (br.ReadInt32() != zenrinixDoc.ID)
            {
                throw new Exception(dict["InvBookID"] as String);
            }
            startPage = br.ReadInt32();
            nPages = br.ReadInt32();
            // Only the page count is checked against the book; startPage is returned as stored.
            if (nPages > zenrinixDoc.NPages)
            {
                throw new Exception(dict["TooPages"] as String);
            }
            br.Close();
            file.Close();
        }
        
        //Highlights version 2 is not backward compatible last tested, however, version 2 is forward compatible
        //If more parameters are added, version 3 should read version 2 without problems
        //If a parameter is removed or another is changed fundamentally then version 3 cannot read version 2 and we need a new constant
        //that is 80 not equal to 64
        public void open(String fileName, int startPage, int nPages, bool bReadHighlights, bool bReadNotes, bool bReadPenAnnots, bool bReadOthers)
        {
            FileStream file;
            ResourceDictionary dict = ZensaVel.App.mainTextResourceDictionary;
            try
            {
                file = new FileStream(fileName, FileMode.Open);
            }
            catch (Exception e)
            {
                // Any failure to open the file, not only a missing file, is treated as there being
                // no annotations yet, and the document keeps its current state.
                return; //If the path does not exist we just take it that there are no hl recorded
            }
            short annotFileVersion;
            using BinaryReader br = new BinaryReader(file);

            if (!br.ReadString().Equals(SIGNATURE))
            {
                throw new Exception(dict["InvSign"] as String);
            }
            annotFileVersion = br.ReadInt16();
            if (annotFileVersion > CURRENT_ANNOT_VERSION)//in case there's a new format that the current format can't read
            {
                throw new Exception(dict["InvFile"] as String);
            }
            if (!br.ReadString().Equals(zenrinixDoc.DocumentName))
            {
                throw new Exception(dict["BookNoMatch"] as String);
            }
            if (br.ReadInt32() != zenrinixDoc.ID)//Actually testing with the version number only should be enough here
            {
                throw new Exception(dict["InvBookID"] as String);
            }
            int startPageInFile = br.ReadInt32();
            int nPagesInFile = br.ReadInt32();

            int nHighlights;
            int nNotes;
            int i, j;
            // bReadOthers decides only whether the values are applied; the block is always
            // consumed because the highlight flag that follows is found by position.
            if (bReadOthers)
            {
                zenrinixDoc.IndexOfContentsPage = br.ReadInt32();
                zenrinixDoc.LastViewedPageNoB1 = br.ReadInt32();
                int nbookmarks = br.ReadInt32();
                for (i = 0; i < nbookmarks; i++)
                {
                    // Bookmarks are appended to the document's existing list, so calling open()
                    // twice without clearing it would add them again.
                    zenrinixDoc.Bookmarks.Add(new BookmarkItem(br.ReadInt32(), br.ReadString()));
                }
            }
            else
            {
                br.ReadInt32();
                br.ReadInt32();
                int nbookmarks = br.ReadInt32();
                for (i = 0; i < nbookmarks; i++)
                {
                    br.ReadInt32();
                    br.ReadString();
                }

            }
            if (br.ReadBoolean())
            {
                // Pages are walked using the range stored in the file, not the requested range,
                // because every record must be read to stay aligned with the stream; the requested
                // range only filters what is kept.
                for (i = startPageInFile; i < startPageInFile + nPagesInFile; i++)
                {
                    nHighlights = br.ReadInt32();
                    for (j = 0; j < nHighlights; j++)
                    {
                        // The page number given here is replaced by the one stored in the record
                        // when read() runs.
                        Highlight hl = new Highlight(zenrinixDoc, i);
                        hl.read(br, annotFileVersion);
                        if (bReadHighlights)
                        {
                            // Records outside startPage..startPage+nPages-1 are read and
                            // discarded.
                            if (i >= startPage && i < startPage + nPages)
                            {
                                // The stored page index is used directly, so a file whose range
                                // extends past the book's page count would index beyond the lists.
                                highlightsB1[i].Add(hl);
                            }                            
                        }
                    }
                }
            }
            if (br.ReadBoolean())
            {
                for (i = startPageInFile; i < startPageInFile + nPagesInFile; i++)
                {
                    nNotes = br.ReadInt32();
                    for (j = 0; j < nNotes; j++)
                    {
                        Note nt = new Note(zenrinixDoc, i);
                        nt.read(br, annotFileVersion);
                        if (bReadNotes)
                        {
                            if (i >= startPage && i < startPage + nPages)
                            {
                                notesB1[i].Add(nt);
                            }
                        }
                    }
                }
            }
            if (br.ReadBoolean())
            {
                for (i = startPageInFile; i < startPageInFile + nPagesInFile; i++)
                {
                    // A PenAnnotation is read for every page in the stored range even when pen
                    // data is not wanted, since its length is not known without parsing it.
                    PenAnnotation penAnnot = new PenAnnotation(zenrinixDoc, i);
                    penAnnot.read(br, annotFileVersion);
                    if (bReadPenAnnots)
                    {
                        if (i >= startPage && i < startPage + nPages)
                        {
                            // Strokes from the file are added to those already on the page rather
                            // than replacing them.
                            this.penAnnotsB1[i].TheStrokes.Add(penAnnot.TheStrokes);
                        }
                    }
                }
            }
            
            br.Close();
            file.Close();            
        }
    }    
}
