// Stand-in for the PDF SDK the program calls (namespace pdftron.PDF), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Actions;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Geometry;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Tokens;
using pdftron.SDF;
using PigPage = UglyToad.PdfPig.Content.Page;

namespace pdftron.PDF
{
    /// <summary>
    /// An open PDF file. PdfPig reads its structure and text; Docnet (pdfium) draws its pages.
    /// All PdfPig work on one document is done under one lock, so a document can be used from
    /// several threads.
    /// </summary>
    public class PDFDoc
    {
        private const int PagesKept = 3;
        private const int TextPagesKept = 8;

        private readonly string fileName;
        private readonly object sync = new object();
        private readonly object renderSync = new object();
        private PdfDocument pigDoc;
        private readonly int pageCount;
        private readonly Rect[] cropBoxes;

        // The last pages parsed and the last pages' text lines, most recent last.
        private readonly List<KeyValuePair<int, PigPage>> pages = new List<KeyValuePair<int, PigPage>>();
        private readonly List<KeyValuePair<int, List<List<TextWord>>>> textPages = new List<KeyValuePair<int, List<List<TextWord>>>>();

        private IDocReader renderReader;
        private double renderScale;

        public PDFDoc(string fileName)
        {
            this.fileName = fileName;
            pigDoc = PdfDocument.Open(fileName);
            pageCount = pigDoc.NumberOfPages;
            cropBoxes = new Rect[pageCount + 1];
        }

        public int GetPageCount()
        {
            return pageCount;
        }

        /// <summary>
        /// Page pageNoB1 (counted from 1), or null when there is no such page.
        /// </summary>
        public Page GetPage(int pageNoB1)
        {
            if (pageNoB1 < 1 || pageNoB1 > pageCount)
            {
                return null;
            }
            return new Page(this, pageNoB1);
        }

        public PDFDocInfo GetDocInfo()
        {
            lock (sync)
            {
                UglyToad.PdfPig.Content.DocumentInformation info = open().Information;
                return new PDFDocInfo(info == null ? null : info.Title, info == null ? null : info.Author);
            }
        }

        /// <summary>
        /// The first entry of the outline. It is not valid when the file has no outline. Entries
        /// with no destination, such as those that only group others, are kept.
        /// </summary>
        public Bookmark GetFirstBookmark()
        {
            IReadOnlyList<BookmarkNode> roots = null;
            lock (sync)
            {
                Bookmarks bookmarks;
                if (open().TryGetBookmarks(out bookmarks, true) && bookmarks != null)
                {
                    roots = bookmarks.Roots;
                }
            }
            return new Bookmark(this, roots, 0);
        }

        /// <summary>
        /// Closes the file. Closing twice does nothing more.
        /// </summary>
        public void Close()
        {
            lock (renderSync)
            {
                if (renderReader != null)
                {
                    renderReader.Dispose();
                    renderReader = null;
                }
            }
            lock (sync)
            {
                pages.Clear();
                textPages.Clear();
                if (pigDoc != null)
                {
                    pigDoc.Dispose();
                    pigDoc = null;
                }
            }
        }

        private PdfDocument open()
        {
            if (pigDoc == null)
            {
                throw new ObjectDisposedException("PDFDoc", "The document is closed.");
            }
            return pigDoc;
        }

        // Callers hold sync.
        private PigPage pigPage(int pageNoB1)
        {
            return cached(pages, pageNoB1, PagesKept, n => open().GetPage(n));
        }

        /// <summary>
        /// The value kept for the page, or a new one made and kept, dropping the oldest past kept.
        /// </summary>
        private static T cached<T>(List<KeyValuePair<int, T>> cache, int pageNoB1, int kept, Func<int, T> make)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                if (cache[i].Key == pageNoB1)
                {
                    return cache[i].Value;
                }
            }

            T value = make(pageNoB1);
            cache.Add(new KeyValuePair<int, T>(pageNoB1, value));
            if (cache.Count > kept)
            {
                cache.RemoveAt(0);
            }
            return value;
        }

        internal Rect GetCropBox(int pageNoB1)
        {
            lock (sync)
            {
                if (cropBoxes[pageNoB1] == null)
                {
                    PigPage page = pigPage(pageNoB1);
                    cropBoxes[pageNoB1] = Rect.FromPig(page.CropBox.GetVisibleBounds(page.Rotation));
                }
                return cropBoxes[pageNoB1].Copy();
            }
        }

        internal List<Annotation> GetAnnotations(int pageNoB1)
        {
            lock (sync)
            {
                return pigPage(pageNoB1).GetAnnotations().ToList();
            }
        }

        internal Obj GetPageObj(int pageNoB1)
        {
            lock (sync)
            {
                return new Obj(this, pigPage(pageNoB1).Dictionary);
            }
        }

        /// <summary>
        /// The page's words grouped into lines in reading order. The same page always gives the
        /// same lines, so line and word numbers can be stored and looked up again later.
        /// </summary>
        internal List<List<TextWord>> GetTextLines(int pageNoB1)
        {
            lock (sync)
            {
                return cached(textPages, pageNoB1, TextPagesKept, n => PageText.GetLines(pigPage(n)));
            }
        }

        /// <summary>
        /// Follows indirect references to the object they name.
        /// </summary>
        internal IToken Resolve(IToken token)
        {
            lock (sync)
            {
                int depth = 0;
                while (token is IndirectReferenceToken && depth < 32)
                {
                    ObjectToken obj = open().Structure.GetObject(((IndirectReferenceToken)token).Data);
                    token = obj == null ? NullToken.Instance : obj.Data;
                    depth++;
                }
                return token;
            }
        }

        internal byte[] DecodeStream(StreamToken stream)
        {
            lock (sync)
            {
                Structure structure = open().Structure;
                return stream.Decode(structure.FilterProvider, structure.TokenScanner).ToArray();
            }
        }

        /// <summary>
        /// Draws a page with pdfium at the given scale (pixels per PDF unit). Returns top-down BGRA
        /// rows, width * 4 bytes each, laid over opaque white.
        /// </summary>
        internal byte[] Render(int pageNoB1, double scale, RenderFlags flags, out int width, out int height)
        {
            lock (renderSync)
            {
                open();
                // pdfium takes the scale when the file is opened, so the file is opened again
                // when the scale changes.
                if (renderReader == null || renderScale != scale)
                {
                    if (renderReader != null)
                    {
                        renderReader.Dispose();
                    }
                    renderReader = DocLib.Instance.GetDocReader(fileName, new PageDimensions(scale));
                    renderScale = scale;
                }

                using (IPageReader pageReader = renderReader.GetPageReader(pageNoB1 - 1))
                {
                    width = pageReader.GetPageWidth();
                    height = pageReader.GetPageHeight();
                    byte[] pixels = pageReader.GetImage(flags);
                    OnWhite(pixels);
                    return pixels;
                }
            }
        }

        /// <summary>
        /// Lays BGRA pixels over opaque white.
        /// </summary>
        private static void OnWhite(byte[] pixels)
        {
            for (int i = 0; i + 3 < pixels.Length; i += 4)
            {
                int alpha = pixels[i + 3];
                if (alpha != 255)
                {
                    pixels[i] = (byte)((pixels[i] * alpha + 255 * (255 - alpha)) / 255);
                    pixels[i + 1] = (byte)((pixels[i + 1] * alpha + 255 * (255 - alpha)) / 255);
                    pixels[i + 2] = (byte)((pixels[i + 2] * alpha + 255 * (255 - alpha)) / 255);
                    pixels[i + 3] = 255;
                }
            }
        }
    }

    public class PDFDocInfo
    {
        private readonly string title;
        private readonly string author;

        internal PDFDocInfo(string title, string author)
        {
            this.title = title ?? "";
            this.author = author ?? "";
        }

        /// <summary>
        /// The title in the file's information, or "" when it has none.
        /// </summary>
        public string GetTitle()
        {
            return title;
        }

        /// <summary>
        /// The author in the file's information, or "" when it has none.
        /// </summary>
        public string GetAuthor()
        {
            return author;
        }
    }

    public class Page
    {
        private readonly PDFDoc doc;
        private readonly int index;
        private List<Annotation> annots;

        internal Page(PDFDoc doc, int index)
        {
            this.doc = doc;
            this.index = index;
        }

        internal PDFDoc Doc
        {
            get { return doc; }
        }

        /// <summary>
        /// The crop box as the page is displayed (72 units an inch): its bottom left corner is
        /// (0, 0), where word and link boxes are measured from and where pdfium's bitmap starts,
        /// and with /Rotate 90 or 270 its width and height are swapped.
        /// </summary>
        public Rect GetCropBox()
        {
            return doc.GetCropBox(index);
        }

        /// <summary>
        /// The page number, counted from 1.
        /// </summary>
        public int GetIndex()
        {
            return index;
        }

        public int GetNumAnnots()
        {
            return annotations().Count;
        }

        public Annot GetAnnot(int index0)
        {
            return new Annot(doc, annotations()[index0]);
        }

        public double GetPageWidth()
        {
            return GetCropBox().Width();
        }

        public Obj GetSDFObj()
        {
            return doc.GetPageObj(index);
        }

        private List<Annotation> annotations()
        {
            if (annots == null)
            {
                annots = doc.GetAnnotations(index);
            }
            return annots;
        }
    }

    /// <summary>
    /// A rectangle in PDF user space. The fields are set as given; Width and Height are the
    /// distances between them whichever way round they are.
    /// </summary>
    public class Rect
    {
        public double x1;
        public double y1;
        public double x2;
        public double y2;

        public Rect()
        {
        }

        internal Rect(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        public double Width()
        {
            return Math.Abs(x2 - x1);
        }

        public double Height()
        {
            return Math.Abs(y2 - y1);
        }

        internal Rect Copy()
        {
            return new Rect(x1, y1, x2, y2);
        }

        /// <summary>
        /// The box around a PdfPig rectangle, with x1 &lt;= x2 and y1 &lt;= y2.
        /// </summary>
        internal static Rect FromPig(PdfRectangle r)
        {
            PdfRectangle box = r.Normalise();
            return new Rect(box.Left, box.Bottom, box.Right, box.Top);
        }
    }

    public class Annot
    {
        public enum Type
        {
            e_Link,
            // Every kind of annotation other than a link.
            e_Other
        }

        private readonly PDFDoc doc;
        private readonly Annotation annotation;

        internal Annot(PDFDoc doc, Annotation annotation)
        {
            this.doc = doc;
            this.annotation = annotation;
        }

        internal PDFDoc Doc
        {
            get { return doc; }
        }

        internal Annotation Annotation
        {
            get { return annotation; }
        }

        public new Type GetType()
        {
            return annotation.Type == AnnotationType.Link ? Type.e_Link : Type.e_Other;
        }

        public Rect GetRect()
        {
            return Rect.FromPig(annotation.Rectangle);
        }
    }

    public class Action
    {
        public enum Type
        {
            e_GoTo,
            e_URI,
            // Every other kind of action, and no action.
            e_Other
        }

        private readonly PDFDoc doc;
        private readonly Type type;
        private readonly int destPageNoB1;
        private readonly IToken dictionary;

        internal Action(PDFDoc doc, Type type, int destPageNoB1, IToken dictionary)
        {
            this.doc = doc;
            this.type = type;
            this.destPageNoB1 = destPageNoB1;
            this.dictionary = dictionary;
        }

        /// <summary>
        /// The action of a link or outline entry as PdfPig read it. A link with a plain
        /// destination and no action dictionary is a GoTo action.
        /// </summary>
        internal static Action FromPig(PDFDoc doc, PdfAction action, IToken dictionary)
        {
            if (action != null && action.Type == ActionType.GoTo && action is AbstractGoToAction)
            {
                AbstractGoToAction goTo = (AbstractGoToAction)action;
                int pageNo = goTo.Destination == null ? 0 : goTo.Destination.PageNumber;
                return new Action(doc, Type.e_GoTo, pageNo, dictionary);
            }
            if (action != null && action.Type == ActionType.URI)
            {
                return new Action(doc, Type.e_URI, 0, dictionary);
            }
            return new Action(doc, Type.e_Other, 0, dictionary);
        }

        public new Type GetType()
        {
            return type;
        }

        public Destination GetDest()
        {
            return new Destination(doc, destPageNoB1);
        }

        /// <summary>
        /// The action dictionary (for a URI action, with its /URI string), or null when there is
        /// none.
        /// </summary>
        public Obj GetSDFObj()
        {
            return dictionary == null ? null : new Obj(doc, dictionary);
        }
    }

    public class Destination
    {
        private readonly PDFDoc doc;
        private readonly int pageNoB1;

        internal Destination(PDFDoc doc, int pageNoB1)
        {
            this.doc = doc;
            this.pageNoB1 = pageNoB1;
        }

        /// <summary>
        /// The page the destination names, or null when it names no page of the document.
        /// </summary>
        public Page GetPage()
        {
            return doc.GetPage(pageNoB1);
        }
    }

    /// <summary>
    /// One entry of the outline. Past the last entry of a level the bookmark is not valid.
    /// </summary>
    public class Bookmark
    {
        private readonly PDFDoc doc;
        private readonly IReadOnlyList<BookmarkNode> siblings;
        private readonly int index;

        internal Bookmark(PDFDoc doc, IReadOnlyList<BookmarkNode> siblings, int index)
        {
            this.doc = doc;
            this.siblings = siblings;
            this.index = index;
        }

        private BookmarkNode node
        {
            get { return siblings[index]; }
        }

        public bool IsValid()
        {
            return siblings != null && index >= 0 && index < siblings.Count;
        }

        public string GetTitle()
        {
            return node.Title ?? "";
        }

        public bool HasChildren()
        {
            return node.Children != null && node.Children.Count > 0;
        }

        public Bookmark GetFirstChild()
        {
            return new Bookmark(doc, node.Children, 0);
        }

        public Bookmark GetNext()
        {
            return new Bookmark(doc, siblings, index + 1);
        }

        public Action GetAction()
        {
            BookmarkNode n = node;
            // Entries that go to another file or to an embedded file are not GoTo actions.
            if (n.GetType() == typeof(DocumentBookmarkNode))
            {
                return new Action(doc, Action.Type.e_GoTo, ((DocumentBookmarkNode)n).PageNumber, null);
            }
            if (n is UriBookmarkNode)
            {
                Dictionary<NameToken, IToken> entries = new Dictionary<NameToken, IToken>();
                entries.Add(NameToken.S, NameToken.Create("URI"));
                entries.Add(NameToken.Uri, new StringToken(((UriBookmarkNode)n).Uri));
                return new Action(doc, Action.Type.e_URI, 0, new DictionaryToken(entries));
            }
            return new Action(doc, Action.Type.e_Other, 0, null);
        }
    }
}
