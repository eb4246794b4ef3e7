namespace ZensaVel
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// A text note annotation on a page.  The note can be shown maximized or minimized
    /// and is written to and read from the document's annotation stream.
    /// </summary>
    public class Note : Annotation
    {
        #region Developer_Functions_And_Properties
        //Instance variables
        
        bool _bMaximized;
        private string _theText; 

        //Constructor... 
        public Note(ZenrinixDoc doc, int pageIndexB1, string name, double x, double y, double w, double h)
            : base(doc, pageIndexB1, name, x, y, w, h)
        {
            // Empty rather than null, so save can write it with BinaryWriter.Write(string), which
            // needs a non-null string.
            this.TheText = ""; 
            // New notes start open.
            _bMaximized = true;
        }

        //Constructor... 
        public Note(ZenrinixDoc doc, int pageIndexB1)
            : base(doc, pageIndexB1) 
        {
            this.TheText = ""; 
            _bMaximized = true;
        }

        /// <summary>
        /// Free up all internal data structures
        /// </summary>
        public sealed override void cleanUp()
        {
            _theText = null; 
            base.cleanUp();
        }

        public bool bMaximized
        { 
            set {_bMaximized = value;}
            get {return _bMaximized;}
        }

        public String TheText
        {
            set { this._theText = value; }
            get { return this._theText; }
        }
        #endregion 

        /// <summary>
        /// Save note structure to the current stream
        /// </summary>
        public sealed override void save(BinaryWriter bw)
        {
            base.save(bw);
            // Order here must match read: base fields, then the maximized flag, then the text.
            bw.Write(this.bMaximized);
            bw.Write(this.TheText);
        }

        /// <summary>
        /// Read note structure from the current stream
        /// </summary>
        public sealed override void read(BinaryReader br, short annotVersion)
        {
            base.read(br, annotVersion);
            this.bMaximized = br.ReadBoolean();
            // ReadString expects the length-prefixed form written by BinaryWriter.Write(string).
            this.TheText = br.ReadString();
        }
    }
}
