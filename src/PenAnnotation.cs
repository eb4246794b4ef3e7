/*
 * Holds a pen-drawn ink annotation as a stroke collection and saves or loads it with the base
 * annotation's binary data. save writes the base fields, then the stroke count, then (only when
 * strokes exist) the collection as XAML text; read consumes the same fields in the same order, so
 * the two must change together.
 */
using System;
using System.Xml;
using System.Windows.Ink;
using System.Windows.Markup;
using System.IO;

namespace ZensaVel
{
    public class PenAnnotation : Annotation
    {
        StrokeCollection _strokes;

        public PenAnnotation(ZenrinixDoc doc, int pageIndexB1)
            : base(doc, pageIndexB1)
        {
            _strokes = new StrokeCollection();
            _annotID = "pa_" + GetHashCode();
        }

        public override sealed void cleanUp()
        {
            _strokes.Clear();
            _strokes = null; 
            base.cleanUp();
        }

        public StrokeCollection TheStrokes
        {
            get { return _strokes; }
            set { _strokes = value; }
        }

        public override sealed void save(BinaryWriter bw)
        {
            base.save(bw);
            // The count is written even when zero, because read uses it to decide whether a XAML
            // string follows.
            bw.Write(TheStrokes.Count);
            if (TheStrokes.Count > 0)
            {
                StringWriter sw = new StringWriter();
                XmlWriter writer = XmlWriter.Create(sw);
                XamlWriter.Save(TheStrokes, writer);
                writer.Flush();
                bw.Write(sw.ToString());
            }
        }

        public override sealed void read(BinaryReader br, short annotVersion)
        {
            base.read(br, annotVersion);
            int count = br.ReadInt32();
            if (count > 0)
            {
                string str = br.ReadString();
                StringReader sr = new StringReader(str);
                object content = null;
                XmlReader reader = XmlReader.Create(sr);
                // XamlWriter writes the strokes as a StrokeCollection element holding their ink
                // (ISF) data in base64, and only that ink data is read back.
                reader.MoveToContent();
                // If the root element is not a StrokeCollection, content stays null and the
                // current strokes are left as they were.
                if (reader.LocalName == "StrokeCollection")
                    content = new StrokeCollection(new MemoryStream(Convert.FromBase64String(reader.ReadElementContentAsString())));

                if (content != null && content is StrokeCollection)
                {
                    // Strokes are copied into the existing collection rather than replacing it, so
                    // code already holding TheStrokes sees the loaded ink.
                    TheStrokes.Clear();
                    foreach (Stroke strk in (content as StrokeCollection))
                    {
                        TheStrokes.Add(strk);
                    }
                }
            }
        }
    }
}
