// Stand-in for the PDF SDK the program calls (namespace pdftron.Common), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.

namespace pdftron.Common
{
    /// <summary>
    /// A 2D transform [a b c d h v]. The rasterizer uses only a, the scale from PDF units to pixels,
    /// so only a is kept.
    /// </summary>
    public class Matrix2D
    {
        internal double a;

        public Matrix2D(double a, double b, double c, double d, double h, double v)
        {
            this.a = a;
        }
    }
}
