/*
 * Fills a list with one thumbnail per page of a document, built on a BackgroundWorker that hands
 * each item through ReportProgress so the list is changed only on the UI thread. initContents
 * starts the worker, or queues the document while a cancelled run ends, and the completed handler
 * then starts the queued one. clearContents cancels and empties the list under the lock the page
 * loop holds. Picking an item moves the active page viewer to that page.
 */
namespace ZensaVel
{
	using System;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.Windows.Media.Imaging;
	using System.IO;
	using System.Drawing;
	using System.ComponentModel;

	public partial class ThumbnailsDlg : UserControl
	{
		private MainWindow container;

		private BackgroundWorker prepareThumbnailsBW;

		/// <summary>
		/// Held by the worker for its whole page loop and by clearContents while clearing, so
		/// clearing waits until the loop has stopped.
		/// </summary>
		private object threadingControlObj;

		/// <summary>
		/// Document queued by initContents while the worker was busy; clearContents drops it.
		/// </summary>
		private ZenrinixDoc nextDocToPrepare = null;

		public ThumbnailsDlg()
		{
			this.InitializeComponent();
			this.prepareThumbnailsBW = new BackgroundWorker();
			this.prepareThumbnailsBW.DoWork += new DoWorkEventHandler(prepareThumbnails_DoWork);
			this.prepareThumbnailsBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(prepareThumbnails_RunWorkerCompleted);
			this.prepareThumbnailsBW.ProgressChanged += new ProgressChangedEventHandler(prepareThumbnails_ProgressChanged);
			this.prepareThumbnailsBW.WorkerReportsProgress = true;
			this.prepareThumbnailsBW.WorkerSupportsCancellation = true;
			this.threadingControlObj = new object();
		}

		public void setContainer(MainWindow cntr)
		{
			this.container = cntr;
		}

		private System.Windows.Media.Imaging.BitmapSource getPageThumbnail(ZenrinixDoc od, int pgNumB1)
		{
			System.Windows.Media.Imaging.BitmapSource thumb = null;
			// Exact type test: a subclass of ZenrinixPDFDoc does not take this path.
			if (od.GetType().Equals(typeof(ZenrinixPDFDoc)))
			{
				try
				{
					pdftron.PDF.Page pdfPg = ((ZenrinixPDFDoc)od).getPDFPage(pgNumB1);
					pdftron.SDF.Obj page = pdfPg.GetSDFObj();
					// Looks for a thumbnail image stored in the page's own dictionary.
					pdftron.SDF.Obj tObj = page.FindObj("Thumb");
					if (tObj != null)
					{
						pdftron.PDF.Image tmbImg = new pdftron.PDF.Image(tObj);
						int w = tmbImg.GetImageWidth();
						int h = tmbImg.GetImageHeight();
						//save in raster (RGB) format and display as bitmap
						pdftron.PDF.Image2RGB img_converter = new pdftron.PDF.Image2RGB(tmbImg);
						// The converter gives 3 channels of 8 bits whatever the image's own depth, so
						// a row takes 3 bytes a pixel: w=100 gives 300.
						int stride = w * 3;
						byte[] raster = new byte[stride * h];

						pdftron.Filters.FilterReader reader = new pdftron.Filters.FilterReader(img_converter);
						reader.Read(raster);
						thumb = System.Windows.Media.Imaging.BitmapSource.Create(
							w, h,
							96, 96,
							PixelFormats.Rgb24,
							null,
							raster, stride
						);
						img_converter.Dispose();
						img_converter.Dispose();
						// Freezing lets a bitmap built on the worker thread be used by the list on
						// the UI thread.
						if (thumb.CanFreeze)
						{
							thumb.Freeze();
						}
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}

			// Non-PDF documents, pages without a stored thumbnail and failed reads all fall back
			// to rendering the page.
			if (thumb == null)
			{
				thumb = od.getPageImage(pgNumB1, 80, -1, false);
			}

			return thumb;
		}

		private void prepareThumbnails_DoWork(object sender, DoWorkEventArgs e)
		{
			ZenrinixDoc od = e.Argument as ZenrinixDoc;

			System.Windows.Media.Imaging.BitmapSource thumb;
			ThumbnailsListItem item;
			int i;
			lock (this.threadingControlObj)
			{
				for (i = 1; (i <= od.NPages) && !this.prepareThumbnailsBW.CancellationPending; i++)
				{
					item = new ThumbnailsListItem();
					item.PgNumber = i;
					thumb = this.getPageThumbnail(od, i);
					item.ThumbImageSource = thumb;
					// Progress is a whole percent: page 3 of 8 gives 300/8 = 37.
					this.prepareThumbnailsBW.ReportProgress((i * 100) / od.NPages, item);
				}
			}
			e.Result = od;
		}

		private void prepareThumbnails_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			ZenrinixDoc od = e.Result as ZenrinixDoc;
			// A document given while the cancelled worker was ending is prepared now.
			if (this.nextDocToPrepare != null)
			{
				od = this.nextDocToPrepare;
				this.nextDocToPrepare = null;
				this.prepareThumbnailsBW.RunWorkerAsync(od);
				return;
			}
			this.ThumbnailsList.Focus();
		}

		private void prepareThumbnails_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Items reported after a cancel are dropped, so a cleared list does not refill with
			// the old document's pages.
			if (!this.prepareThumbnailsBW.CancellationPending)
			{
				ThumbnailsListItem itm = e.UserState as ThumbnailsListItem;
				this.ThumbnailsList.Items.Add(itm);
			}
		}

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Hidden;
			this.container.updatePageView();
		}

		public void clearContents()
		{
			// Cancelling first also makes any SelectionChanged raised by Items.Clear, with index
			// -1, be ignored rather than asking for page 0.
			this.prepareThumbnailsBW.CancelAsync();
			this.nextDocToPrepare = null;

			lock (this.threadingControlObj)
			{
				this.ThumbnailsList.Items.Clear();
			}
		}

		public void initContents(ZenrinixDoc srcDoc)
		{
			// The worker reads from a document object of its own, opened from the same file, not
			// from srcDoc.
			ZenrinixDoc od = ZenrinixDoc.getTheRightZenrinixDoc(srcDoc.FilePathAndName);
			od.openForNormalRenderingOnly(srcDoc.FilePathAndName);

			// A cancelled worker that has not yet reported its end starts this document when it does.
			if (this.prepareThumbnailsBW.IsBusy)
				this.nextDocToPrepare = od;
			else
				this.prepareThumbnailsBW.RunWorkerAsync(od);
		}

		private void ThumbnailsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!this.prepareThumbnailsBW.CancellationPending)
			{
				// Items are added in page order from page 1, so index 0 is page 1.
				this.container.ActivePageViewer.gotoPageNumber(this.ThumbnailsList.SelectedIndex + 1, true);
			}
		}
	}

	public class ThumbnailsListItem
	{
		private int pgNum;

		private System.Windows.Media.ImageSource imgSrc;

		public int PgNumber
		{
			get { return this.pgNum; }
			set { this.pgNum = value; }
		}

		public System.Windows.Media.ImageSource ThumbImageSource
		{
			get { return this.imgSrc; }
			set { this.imgSrc = value; }
		}
	}
}
