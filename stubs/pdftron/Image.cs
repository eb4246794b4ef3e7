// Stand-in for the PDF SDK the program calls (namespace pdftron.PDF), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using System;
using UglyToad.PdfPig.Tokens;
using pdftron.SDF;

namespace pdftron.PDF
{
    /// <summary>
    /// An image stream of the file, such as a page's /Thumb.
    /// </summary>
    public class Image
    {
        private readonly PDFDoc doc;
        private readonly StreamToken stream;

        public Image(Obj imageObj)
        {
            stream = imageObj.Token as StreamToken;
            if (stream == null)
            {
                throw new ArgumentException("The object is not an image stream.");
            }
            doc = imageObj.Doc;
        }

        internal PDFDoc Doc
        {
            get { return doc; }
        }

        internal StreamToken Stream
        {
            get { return stream; }
        }

        public int GetImageWidth()
        {
            return number("Width", 0);
        }

        public int GetImageHeight()
        {
            return number("Height", 0);
        }

        public int GetBitsPerComponent()
        {
            return number("BitsPerComponent", 8);
        }

        internal IToken Entry(string key)
        {
            IToken value;
            if (!stream.StreamDictionary.Data.TryGetValue(key, out value))
            {
                return null;
            }
            return doc.Resolve(value);
        }

        private int number(string key, int fallback)
        {
            NumericToken value = Entry(key) as NumericToken;
            return value == null ? fallback : value.Int;
        }
    }

    /// <summary>
    /// The image's pixels as RGB, 8 bits a component, rows top down with no padding between
    /// them. Gray, RGB and Indexed (on gray or RGB) images of 1, 2, 4 or 8 bits a component are
    /// read; any other image throws when it is read.
    /// </summary>
    public class Image2RGB : pdftron.Filters.Filter
    {
        private Image image;
        private byte[] rgb;
        private int position;

        public Image2RGB(Image image)
        {
            this.image = image;
        }

        public void Dispose()
        {
            image = null;
            rgb = null;
        }

        internal override int ReadBytes(byte[] buffer, int offset, int count)
        {
            if (rgb == null)
            {
                if (image == null)
                {
                    throw new ObjectDisposedException("Image2RGB");
                }
                rgb = convert(image);
            }

            int n = Math.Max(0, Math.Min(count, rgb.Length - position));
            Array.Copy(rgb, position, buffer, offset, n);
            position += n;
            return n;
        }

        private static byte[] convert(Image image)
        {
            int width = image.GetImageWidth();
            int height = image.GetImageHeight();
            int bpc = image.GetBitsPerComponent();
            if (width <= 0 || height <= 0 || (bpc != 1 && bpc != 2 && bpc != 4 && bpc != 8))
            {
                throw new NotSupportedException("Unsupported image size or bits per component.");
            }

            // The colour space: components per sample and, for Indexed, the palette as RGB.
            int comps;
            byte[] palette = null;
            IToken cs = image.Entry("ColorSpace");
            if (cs is ArrayToken && ((ArrayToken)cs).Length == 4 && isName(image.Doc.Resolve(((ArrayToken)cs)[0]), "Indexed", "I"))
            {
                ArrayToken arr = (ArrayToken)cs;
                int baseComps = components(image.Doc, image.Doc.Resolve(arr[1]));
                int hival = ((NumericToken)image.Doc.Resolve(arr[2])).Int;
                byte[] lookup = bytesOf(image.Doc, image.Doc.Resolve(arr[3]));
                palette = new byte[(hival + 1) * 3];
                for (int i = 0; i <= hival; i++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        int src = i * baseComps + (baseComps == 3 ? c : 0);
                        palette[i * 3 + c] = src < lookup.Length ? lookup[src] : (byte)0;
                    }
                }
                comps = 1;
            }
            else
            {
                comps = components(image.Doc, cs);
            }

            byte[] data = image.Doc.DecodeStream(image.Stream);
            int rowBytes = (width * comps * bpc + 7) / 8;
            int max = (1 << bpc) - 1;
            byte[] rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int o = (y * width + x) * 3;
                    if (palette != null)
                    {
                        int i = Math.Min(sample(data, y * rowBytes, x, bpc), palette.Length / 3 - 1);
                        rgb[o] = palette[i * 3];
                        rgb[o + 1] = palette[i * 3 + 1];
                        rgb[o + 2] = palette[i * 3 + 2];
                    }
                    else if (comps == 1)
                    {
                        byte g = (byte)(sample(data, y * rowBytes, x, bpc) * 255 / max);
                        rgb[o] = g;
                        rgb[o + 1] = g;
                        rgb[o + 2] = g;
                    }
                    else
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            rgb[o + c] = (byte)(sample(data, y * rowBytes, x * 3 + c, bpc) * 255 / max);
                        }
                    }
                }
            }
            return rgb;
        }

        /// <summary>
        /// Sample n of the row starting at rowStart, 0 past the end of the data.
        /// </summary>
        private static int sample(byte[] data, int rowStart, int n, int bpc)
        {
            int bit = n * bpc;
            int at = rowStart + bit / 8;
            if (at >= data.Length)
            {
                return 0;
            }
            if (bpc == 8)
            {
                return data[at];
            }
            int shift = 8 - bpc - (bit % 8);
            return (data[at] >> shift) & ((1 << bpc) - 1);
        }

        private static int components(PDFDoc doc, IToken cs)
        {
            if (isName(cs, "DeviceRGB", "RGB", "CalRGB"))
            {
                return 3;
            }
            if (isName(cs, "DeviceGray", "G", "CalGray"))
            {
                return 1;
            }
            if (cs is ArrayToken && ((ArrayToken)cs).Length >= 1)
            {
                ArrayToken arr = (ArrayToken)cs;
                IToken family = doc.Resolve(arr[0]);
                if (isName(family, "CalRGB"))
                {
                    return 3;
                }
                if (isName(family, "CalGray"))
                {
                    return 1;
                }
                if (isName(family, "ICCBased") && arr.Length >= 2 && doc.Resolve(arr[1]) is StreamToken)
                {
                    IToken n;
                    StreamToken profile = (StreamToken)doc.Resolve(arr[1]);
                    if (profile.StreamDictionary.Data.TryGetValue("N", out n) && doc.Resolve(n) is NumericToken)
                    {
                        int count = ((NumericToken)doc.Resolve(n)).Int;
                        if (count == 1 || count == 3)
                        {
                            return count;
                        }
                    }
                }
            }
            // The SDK's Image2RGB also converts CMYK and other colour spaces to RGB; this stub
            // throws here for them instead.
            throw new NotSupportedException("Unsupported image colour space.");
        }

        private static bool isName(IToken token, params string[] names)
        {
            NameToken name = token as NameToken;
            return name != null && Array.IndexOf(names, name.Data) >= 0;
        }

        private static byte[] bytesOf(PDFDoc doc, IToken token)
        {
            if (token is StringToken)
            {
                return ((StringToken)token).GetBytes();
            }
            if (token is HexToken)
            {
                return ((HexToken)token).Bytes.ToArray();
            }
            if (token is StreamToken)
            {
                return doc.DecodeStream((StreamToken)token);
            }
            throw new NotSupportedException("Unsupported palette.");
        }
    }
}
