/*
 * Stores a highlight annotation with an optional link, a comment and, for text highlights, the
 * line rectangles and the highlighted text. Assigning Link also sorts it into a LinkTypes value by
 * its form or extension. save and read extend the base Annotation record with these fields in a
 * fixed order that both must follow. read also accepts the version-one layout, where the stored
 * link doubles as the comment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace ZensaVel
{
    public class Highlight : Annotation
    {
        protected LinkTypes _linkType;
        protected String _link;
        private String _comment;
        /// <summary>
        /// Null or empty means the highlight is not tied to text lines; IsTextHighlight tests this.
        /// </summary>
        private List<Rect> highlightedLines = null;
        private string theHighlightedText;

        public sealed override void cleanUp()
        {
            _link = null;
            _comment = null;
            // Clearing empties the list for any other holder too, since the HighlightedLines
            // setter keeps the caller's list rather than copying it.
            if (highlightedLines != null)
                highlightedLines.Clear();
            highlightedLines = null;
            theHighlightedText = null;
            base.cleanUp();
        }

        public string TheHighlightedText
        {
            get
            {
                return theHighlightedText;
            }

            set
            {
                theHighlightedText = value;
            }
        }

        public List<Rect> HighlightedLines
        {
            get
            {
                return highlightedLines;
            }

            set
            {
                highlightedLines = value;
            }
        }

        /// <summary>
        /// Starts with no link and an empty comment, so save writes a false link flag and an empty
        /// comment string.
        /// </summary>
        public Highlight(ZenrinixDoc doc, int pageIndexB1, String name, double x, double y, double w, double h, System.Windows.Media.Color clr)
            : base(doc, pageIndexB1, name, x, y, w, h)
        {
            _linkType = LinkTypes.NONE;
            BgColor = clr;
            this.Comment = "";
            theHighlightedText = null;
            highlightedLines = null;            
        }

        public Highlight(ZenrinixDoc doc, int pageIndexB1)
            : base(doc, pageIndexB1)
        {
            _linkType = LinkTypes.NONE;
        }

        public LinkTypes LinkType
        {
            get { return _linkType; }
            set { _linkType = value; }
        }

        public String Link
        {
            get { return _link; }
            set
            {
                _link = value;

                // Checks run in order and the first match wins: a whole-number string, then a web
                // prefix, then picture, movie, audio, Flash and document extensions, and otherwise
                // a plain file. Prefix and suffix tests ignore case, so a link ending in .JPG is a
                // picture, and one starting with http: is INTERNET even if it ends in .jpg.
                if (value == null || value.Length == 0)
                {
                    _linkType = LinkTypes.NONE;
                    return;
                }

                // -1 marks a failed parse, so any integer except -1, such as 12 or 0, becomes a
                // page link; the text -1 falls through to the later checks.
                int pageNB1 = -1;

                try
                {
                    pageNB1 = int.Parse(_link);
                }
                catch (Exception)
                {
                    pageNB1 = -1;
                }
                if (pageNB1 != -1)
                {
                    _linkType = LinkTypes.PAGENO;
                    return;
                }

                if (_link.StartsWith("http:", true, null) || _link.StartsWith("https:", true, null) || _link.StartsWith("www.", true, null))
                {
                    _linkType = LinkTypes.INTERNET;
                    return;
                }


                if (_link.EndsWith(".jpg", true, null) || _link.EndsWith(".png", true, null) || _link.EndsWith(".tiff", true, null) || _link.EndsWith(".tif", true, null) ||
                    _link.EndsWith(".bmp", true, null) || _link.EndsWith(".jpeg", true, null) || _link.EndsWith(".gif", true, null))
                {
                    _linkType = LinkTypes.PICTURE;
                    return;
                }


                if (_link.EndsWith(".mp4", true, null) || _link.EndsWith(".mpg", true, null) || _link.EndsWith(".mpeg", true, null) || _link.EndsWith(".wmv", true, null) ||
                   _link.EndsWith(".avi", true, null) || _link.EndsWith(".mov", true, null))
                {
                    _linkType = LinkTypes.MOVIE;
                    return;
                }


                if (_link.EndsWith(".mp3", true, null) || _link.EndsWith(".wav", true, null) || _link.EndsWith(".wma", true, null) || _link.EndsWith(".rm", true, null) ||
                    _link.EndsWith(".ram", true, null) || _link.EndsWith(".ra", true, null))
                {
                    _linkType = LinkTypes.AUDIO_FILE;
                    return;
                }

                if (_link.EndsWith(".swf", true, null))
                {
                    _linkType = LinkTypes.FLASH;
                    return;
                }

                if (_link.EndsWith(".doc", true, null) || _link.EndsWith(".pdf", true, null) || _link.EndsWith(".rtf", true, null) || _link.EndsWith(".txt", true, null))
                {
                    _linkType = LinkTypes.DOCUMENT;
                    return;
                }

                _linkType = LinkTypes.FILE;
            }
        }

        public String Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }

        public bool IsTextHighlight
        {
            get
            {
                if (highlightedLines != null && highlightedLines.Count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// After the base record it writes a bool link flag, then the link string and its type as
        /// Int16 when a link is present. Next comes the comment, with null stored as an empty
        /// string, then the line count as Int32 with four doubles per rectangle, and last the
        /// highlighted text.
        /// </summary>
        public sealed override void save(BinaryWriter bw)
        {
            base.save(bw);

            if (Link != null)
            {
                bw.Write(true);
                bw.Write(Link);
                bw.Write((Int16)_linkType);
            }
            else
            {
                bw.Write(false);
            }

            if (Comment != null)
            {
                bw.Write(Comment);
            }
            else
            {
                bw.Write("");
            }


            if (IsTextHighlight)
            {
                bw.Write(highlightedLines.Count);

                foreach (Rect rct in highlightedLines)
                {
                    bw.Write(rct.X);
                    bw.Write(rct.Y);
                    bw.Write(rct.Width);
                    bw.Write(rct.Height);
                }

                bw.Write(theHighlightedText);
            }
            else
            {
                // A non-text highlight still writes a zero count and an empty string, so read can
                // consume the same fields.
                bw.Write(0);
                bw.Write("");
            }
        }

        public sealed override void read(BinaryReader br, Int16 annotVersion)
        {
            base.read(br, annotVersion);

            // With no stored link, _link and _linkType keep whatever the constructor set.
            if (br.ReadBoolean())
            {
                _link = br.ReadString();
                _linkType = (LinkTypes)br.ReadInt16();
            }

            if (annotVersion == AnnotationsManager.ANNOT_VERSION1)
            {
                // Version-one records have no comment or line fields, so the stored link is reused
                // as the comment and nothing more is read.
                Comment = _link;
                theHighlightedText = null;
                highlightedLines = null;
            }
            else
            {
                Comment = br.ReadString();
                Int32 countLines = br.ReadInt32();
                if (countLines > 0)
                {
                    highlightedLines = new List<Rect>();
                    for (Int32 i = 0; i < countLines; i++)
                    {
                        Rect rct = new Rect();
                        rct.X = br.ReadDouble();
                        rct.Y = br.ReadDouble();
                        rct.Width = br.ReadDouble();
                        rct.Height = br.ReadDouble();
                        highlightedLines.Add(rct);
                    }
                    theHighlightedText = br.ReadString();
                }
                else
                {
                    // Reads and drops the empty text string that save writes after a zero count,
                    // which keeps the stream position aligned for the next record.
                    br.ReadString();
                    theHighlightedText = null;
                    highlightedLines = null;
                }
            }
        }
    }
}
