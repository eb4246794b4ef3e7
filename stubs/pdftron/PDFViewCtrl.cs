// Stand-in for the PDF SDK the program calls (namespace pdftron.PDF), built on PdfPig and Docnet.Core.
// It holds only what the program's own code calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace pdftron.PDF
{
    /// <summary>
    /// Holds a document to print. Print asks for a printer through WPF's PrintDialog and prints
    /// the pages chosen, each drawn by pdfium and fitted to the printable area.
    /// </summary>
    public class PDFViewCtrl
    {
        private PDFDoc doc;

        public PDFViewCtrl()
        {
        }

        public void SetDoc(PDFDoc doc)
        {
            this.doc = doc;
        }

        public void Print()
        {
            if (doc == null || doc.GetPageCount() == 0)
            {
                return;
            }

            PrintDialog dialog = new PrintDialog();
            dialog.UserPageRangeEnabled = true;
            dialog.MinPage = 1;
            dialog.MaxPage = (uint)doc.GetPageCount();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            int first = 1;
            int last = doc.GetPageCount();
            if (dialog.PageRangeSelection == PageRangeSelection.UserPages)
            {
                first = Math.Max(first, dialog.PageRange.PageFrom);
                last = Math.Min(last, dialog.PageRange.PageTo);
            }
            if (first > last)
            {
                return;
            }

            Size area = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            dialog.PrintDocument(new PagePrinter(doc, first, last, area), "PDF document");
        }

        /// <summary>
        /// Gives the printer one page at a time, so only the page being printed is held as a
        /// bitmap.
        /// </summary>
        private class PagePrinter : DocumentPaginator
        {
            // Pixels per inch of the bitmap sent to the printer.
            private const double PrintDpi = 200;

            private readonly PDFDoc doc;
            private readonly int first;
            private readonly int last;
            private Size pageSize;
            private readonly PDFRasterizer rasterizer = new PDFRasterizer(PDFRasterizer.Type.e_BuiltIn);

            public PagePrinter(PDFDoc doc, int first, int last, Size pageSize)
            {
                this.doc = doc;
                this.first = first;
                this.last = last;
                this.pageSize = pageSize;
            }

            public override bool IsPageCountValid
            {
                get { return true; }
            }

            public override int PageCount
            {
                get { return last - first + 1; }
            }

            public override Size PageSize
            {
                get { return pageSize; }
                set { pageSize = value; }
            }

            public override IDocumentPaginatorSource Source
            {
                get { return null; }
            }

            public override DocumentPage GetPage(int pageNumber)
            {
                Page page = doc.GetPage(first + pageNumber);
                Rect crop = page.GetCropBox();

                // WPF measures in 1/96 inch, PDF in 1/72 inch.
                double pageW = crop.Width() * 96.0 / 72.0;
                double pageH = crop.Height() * 96.0 / 72.0;
                double fit = Math.Min(pageSize.Width / pageW, pageSize.Height / pageH);
                double drawW = pageW * fit;
                double drawH = pageH * fit;

                int pixelW, pixelH;
                byte[] pixels = doc.Render(page.GetIndex(), fit * PrintDpi / 72.0, rasterizer.Flags(true), out pixelW, out pixelH);
                BitmapSource bitmap = BitmapSource.Create(pixelW, pixelH, PrintDpi, PrintDpi, PixelFormats.Bgra32, null, pixels, pixelW * 4);

                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    dc.DrawImage(bitmap, new System.Windows.Rect((pageSize.Width - drawW) / 2, (pageSize.Height - drawH) / 2, drawW, drawH));
                }
                System.Windows.Rect whole = new System.Windows.Rect(pageSize);
                return new DocumentPage(visual, pageSize, whole, whole);
            }
        }
    }
}
