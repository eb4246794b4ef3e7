// Stand-in for the PDF SDK the program calls (namespace pdftron.PDF.Annots), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using UglyToad.PdfPig.Tokens;

namespace pdftron.PDF.Annots
{
    public class Link
    {
        private readonly Annot annot;

        public Link(Annot annot)
        {
            this.annot = annot;
        }

        /// <summary>
        /// The link's action. Its dictionary is the link's /A entry; an action of type e_Other is
        /// returned when the link has none that is GoTo or URI.
        /// </summary>
        public pdftron.PDF.Action GetAction()
        {
            IToken dict;
            if (!annot.Annotation.AnnotationDictionary.Data.TryGetValue("A", out dict))
            {
                dict = null;
            }
            return pdftron.PDF.Action.FromPig(annot.Doc, annot.Annotation.Action, dict);
        }
    }
}
