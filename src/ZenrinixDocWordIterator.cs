/*
 * Abstract base for iterators that step word by word through a ZenrinixDoc in either direction. It
 * holds the reading order and a string-keyed map of extraction options, while subclasses supply
 * reset, next and previous word retrieval, and the page, line and word position being read.
 * Disposing runs reset once.
 */
using System;
using System.Collections.Generic;
using pdftron.PDF;

namespace ZensaVel
{
    public abstract class ZenrinixDocWordIterator : IDisposable
    {
        protected bool m_disposed;
        protected Dictionary<string, string> extractionOptions;
        protected ZenrinixDoc.ReadingOrder direction;


        public ZenrinixDoc.ReadingOrder Direction
        {
            get
            {
                return direction;
            }
            set
            {
                this.direction = value;
            }
        }

        public abstract int CurrentPageIndexB1 { get; }
        public abstract int CurrentLineIndex { get; }
        public abstract int CurrentWordIndex { get; }
        public abstract bool IsCurWordLastWord { get; }

        public ZenrinixDocWordIterator() { }
        /// <summary>
        /// Stores only the options map and reading order; the other arguments are not kept here.
        /// </summary>
        public ZenrinixDocWordIterator(ZenrinixDoc.ReadingOrder ro, bool startFromBegnining, Dictionary<string, string> ep, pdftron.PDF.Rect rct)
        {
            this.extractionOptions = ep;
            this.direction = ro;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool calledByUser)
        {
            // The flag makes disposal idempotent, so repeated Dispose calls run reset only once.
            if (!m_disposed)
            {
                this.reset();
                m_disposed = true;
            }
        }

        /// <summary>
        /// Also called from Dispose, so implementations double as cleanup.
        /// </summary>
        public abstract void reset();
        public abstract string getNextWord();
        public abstract string getPreviousWord();
    }
}
