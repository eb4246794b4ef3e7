// Stand-in for the PDF SDK the program calls (namespace pdftron.PDF), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using System;
using System.Runtime.InteropServices;
using Docnet.Core.Models;
using pdftron.Common;

namespace pdftron.PDF
{
    /// <summary>
    /// Draws pages with pdfium (through Docnet) into a caller's pixel buffer.
    /// </summary>
    public class PDFRasterizer
    {
        public enum Type
        {
            e_BuiltIn
        }

        private bool antiAliasing = true;
        private bool imageSmoothing = true;

        public PDFRasterizer(Type type)
        {
        }

        /// <summary>
        /// Accepted and ignored: the document keeps pdfium's copy of the file open between
        /// draws at one scale either way.
        /// </summary>
        public void SetCaching(bool enabled)
        {
        }

        public void SetAntiAliasing(bool enabled)
        {
            antiAliasing = enabled;
        }

        public void SetImageSmoothing(bool enabled)
        {
            imageSmoothing = enabled;
        }

        internal RenderFlags Flags(bool forPrinting)
        {
            RenderFlags flags = RenderFlags.RenderAnnotations;
            if (!antiAliasing)
            {
                flags |= RenderFlags.DisableTextAntialiasing | RenderFlags.DisablePathAntialiasing;
            }
            if (!imageSmoothing)
            {
                flags |= RenderFlags.DisableImageAntialiasing;
            }
            if (forPrinting)
            {
                flags |= RenderFlags.RenderForPrinting;
            }
            return flags;
        }

        /// <summary>
        /// Draws the page at the matrix's scale (its a entry, pixels per PDF unit) into buffer:
        /// height rows of width pixels, numComps (4: B, G, R, A) bytes a pixel, |stride| bytes a
        /// row. A negative stride stores the top row of the page first; a positive one stores the
        /// bottom row first. The page is drawn on opaque white; buffer pixels that the page does
        /// not reach are white.
        /// </summary>
        public void Rasterize(Page page, IntPtr buffer, int width, int height, int stride, int numComps, Matrix2D mtx)
        {
            if (numComps != 4)
            {
                throw new ArgumentException("Only 4 components (BGRA) are drawn.");
            }
            int rowBytes = Math.Abs(stride);
            if (rowBytes < width * 4)
            {
                throw new ArgumentException("The stride is shorter than a row.");
            }

            int pageWidth, pageHeight;
            byte[] pixels = page.Doc.Render(page.GetIndex(), mtx.a, Flags(false), out pageWidth, out pageHeight);

            byte[] row = new byte[rowBytes];
            for (int y = 0; y < height; y++)
            {
                Array.Fill(row, (byte)255);
                if (y < pageHeight)
                {
                    Array.Copy(pixels, y * pageWidth * 4, row, 0, Math.Min(width, pageWidth) * 4);
                }
                int bufferRow = stride < 0 ? y : height - 1 - y;
                Marshal.Copy(row, 0, IntPtr.Add(buffer, bufferRow * rowBytes), rowBytes);
            }
        }
    }
}
