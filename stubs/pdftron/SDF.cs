// Stand-in for the PDF SDK the program calls (namespace pdftron.SDF), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using System.Collections.Generic;
using UglyToad.PdfPig.Tokens;
using pdftron.PDF;

namespace pdftron.SDF
{
    /// <summary>
    /// One object of the PDF file (a dictionary, a name, a string, a stream...). Indirect references
    /// are followed when the object is made, so an Obj is always the object itself.
    /// </summary>
    public class Obj
    {
        private readonly PDFDoc doc;
        private readonly IToken token;

        internal Obj(PDFDoc doc, IToken token)
        {
            this.doc = doc;
            this.token = doc.Resolve(token);
        }

        internal IToken Token
        {
            get { return token; }
        }

        internal PDFDoc Doc
        {
            get { return doc; }
        }

        private DictionaryToken dictionary()
        {
            if (token is DictionaryToken)
            {
                return (DictionaryToken)token;
            }
            if (token is StreamToken)
            {
                return ((StreamToken)token).StreamDictionary;
            }
            return null;
        }

        /// <summary>
        /// The value under the key in this dictionary (or stream dictionary), or null when the key
        /// is absent or this is not a dictionary.
        /// </summary>
        public Obj FindObj(string key)
        {
            DictionaryToken dict = dictionary();
            IToken value;
            if (dict == null || !dict.Data.TryGetValue(key, out value))
            {
                return null;
            }

            Obj retVal = new Obj(doc, value);
            if (retVal.token == null || retVal.token is NullToken)
            {
                return null;
            }
            return retVal;
        }

        public bool IsDict()
        {
            return token is DictionaryToken;
        }

        public DictIterator GetDictIterator()
        {
            return new DictIterator(doc, dictionary());
        }

        public bool IsName()
        {
            return token is NameToken;
        }

        public string GetName()
        {
            NameToken name = token as NameToken;
            return name == null ? null : name.Data;
        }

        public bool IsString()
        {
            return token is StringToken || token is HexToken;
        }

        public string GetAsPDFText()
        {
            if (token is StringToken)
            {
                return ((StringToken)token).Data;
            }
            if (token is HexToken)
            {
                return ((HexToken)token).Data;
            }
            return null;
        }
    }

    /// <summary>
    /// Walks the entries of a dictionary in the order the file gives them.
    /// </summary>
    public class DictIterator
    {
        private readonly PDFDoc doc;
        private readonly DictionaryToken dict;
        private readonly List<string> keys;
        private int position;

        internal DictIterator(PDFDoc doc, DictionaryToken dict)
        {
            this.doc = doc;
            this.dict = dict;
            keys = dict == null ? new List<string>() : new List<string>(dict.Data.Keys);
            position = 0;
        }

        public bool HasNext()
        {
            return position < keys.Count;
        }

        public Obj Key()
        {
            return new Obj(doc, NameToken.Create(keys[position]));
        }

        public Obj Value()
        {
            return new Obj(doc, dict.Data[keys[position]]);
        }

        public void Next()
        {
            position++;
        }
    }
}
