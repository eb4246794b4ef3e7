/*
 * Shows one page of a document in a scroll viewer and handles reading and markup on it: page turns
 * by key, link or find, drag panning, highlights, notes, ink, and radial pop-up menus on the main
 * window's overlay. A page change saves the old page's ink and records the new page, then two
 * background workers draw it: a half-size fast draft and a full render. The draft is shown only
 * while the full render is still running, and the annotation and ink canvases stay hidden until
 * one of them lands. Drawing from the document, replacing it and closing it all take one lock
 * object, and the workers are cancelled before the page or document moves. Press-and-hold menus
 * run on a threading timer whose callback is posted back to the UI context captured in the
 * constructor; moving the pointer more than a few units drops a menu that is still opening.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.ComponentModel;
using System.Windows.Ink;
using System.Diagnostics;

namespace ZensaVel
{
    /// <summary>
    /// Page viewer bound to one main window. It owns the polar menus it adds to that window's
    /// overlay, the command handlers it binds there, and the two render workers for its page.
    /// </summary>
    public class PageViewer : PageViewer_General
    {
        private MainWindow mainWindow;
        private ScrollViewer _scrollViewer;
        private PictureViewer pictureViewer = null;
        /// <summary>
        /// mouseDownPoint is in page-image coordinates and stays fixed for the whole drag.
        /// scrollMouseDownPoint is in scroll-viewer coordinates and moves to the pointer after each
        /// pan step, so each step scrolls only by the latest motion.
        /// </summary>
        private Point mouseDownPoint, scrollMouseDownPoint;
        /// <summary>
        /// Where the last find stopped; prepareForPageChange resets it to the new page with no
        /// rectangles and no search string.
        /// </summary>
        private FindResult lastFindResult;
        private BrowsingPolarContextMenu polarMenu;
        private InkCanvasPolarContextMenu inkCanvasPolarMenu;
        private HighlighterPolarContextMenu highlighterPolarMenu;
        private HighlightRectPolarContextMenu highlightRectPolarMenu;
        private NotePolarContextMenu notePolarMenu;
        private bool bLeftBtnMode;
        private Storyboard polarMenuAnimationSB;
        private Point inkCanvasMouseDownXY;
        /// <summary>
        /// One pending press-and-hold timer shared by the highlighter, note and ink paths; each new
        /// press disposes the previous one, so only the latest press can open a menu.
        /// </summary>
        private System.Threading.Timer canvasMouseDownTimer = null;
        /// <summary>
        /// UI-thread context captured at construction. Timer callbacks post through it because the
        /// menus they open are WPF elements that belong to that thread.
        /// </summary>
        private SynchronizationContext _context;
        private bool bAddToNavHistory;
        private System.Windows.Controls.Image britannicaIcon;
        private ZensaVel.Britannica.BrSearchResultsDlg brSearchDlg;

        /// <summary>
        /// _zenrinixDocLock guards drawing from, updating and disposing the document, so a worker
        /// thread never draws from a document that the UI thread is disposing.
        /// </summary>
        private object _pageImageLock, _zenrinixDocLock;
        private BitmapSource _antiAliasedBmpSource = null;
        private System.Threading.Timer drawAntiAliasedImageTimer = null;
                    
        /// <summary>
        /// Full-resolution render of the current page; its completion handler publishes the image
        /// and shows the annotation layers again.
        /// </summary>
        private System.ComponentModel.BackgroundWorker updateCurrentPageBW =
            new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Half-size fast draft drawn alongside the full render, so something reaches the screen
        /// sooner.
        /// </summary>
        private System.ComponentModel.BackgroundWorker fastPageDrawBW =
            new System.ComponentModel.BackgroundWorker();

        private TextHilightCommandsBar hcommandsBar = null;

        /// <summary>
        /// -1 means no rerun is pending. Any other value makes the full render's completion handler
        /// start a fresh render instead of publishing the result it just got.
        /// </summary>
        private int nextPageToRender = -1;
        private int lastRenderedPage = -1;
        /// <summary>
        /// Set when a draft is requested while one is still running; the draft's completion handler
        /// then starts one more draft.
        /// </summary>
        private bool fastPageTryAgain = false;
        /// <summary>
        /// True from a press on the annotation canvas until the matching release. The move and up
        /// handlers ignore input without it, so a drag that began elsewhere does nothing here.
        /// </summary>
        private bool bMouseDownHandled = false;

        /// <summary>
        /// Read by setZenrinixDoc to decide whether opening a document adds a navigation history
        /// record.
        /// </summary>
        public bool AddToNavHistory
        {
            get { return bAddToNavHistory; }
            set { bAddToNavHistory = value; }
        }

        public delegate void RenderPageCompletedListenerDelegate();
        /// <summary>
        /// Raised on the UI thread after a full render has been placed in PageImage, before the
        /// annotations are scaled to it.
        /// </summary>
        public event RenderPageCompletedListenerDelegate renderPageCompletedEventListeners;

        /// <summary>
        /// Must run on the UI thread: it captures SynchronizationContext.Current for the timer
        /// callbacks, and it adds menus and command bindings to the main window.
        /// </summary>
        public PageViewer(MainWindow mw, string nm)
            : base(nm)
        {
            this._bAnnotationsUpdatedOnPage = false;
            this.mainWindow = mw;
            
            // Preview events fire before the ink canvas handles the press itself, so the hold
            // timer and the right-button menu see every press even while inking.
            this.TheInkCanvas.PreviewMouseRightButtonUp += new MouseButtonEventHandler(theInkCanvas_RightMouseUp);
            this.TheInkCanvas.PreviewMouseRightButtonDown += new MouseButtonEventHandler(theInkCanvas_RightMouseDown);
            this.TheInkCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(theInkCanvas_MouseDown);
            this.TheInkCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(theInkCanvas_MouseUp);
            this.TheInkCanvas.PreviewMouseMove += new MouseEventHandler(theInkCanves_MouseMove); 
            _zenrinixDocLock = new object();
            
            ResourceDictionary res;
            try
            {
                // Any exception while enabling gestures is swallowed, so the viewer is still
                // built, just without scratch-out recognition.
                this.TheInkCanvas.Gesture += new InkCanvasGestureEventHandler(theInkCanvas_Gesture);
                this.TheInkCanvas.SetEnabledGestures(new ApplicationGesture[] { ApplicationGesture.ScratchOut });
            }
            catch (Exception ex)
            {

            }

            // The annotation canvas drives highlighting, note placing, panning and the browsing
            // menu; the factories below attach the same handlers to each highlight control and
            // note.
            this.AnnotationsCanvas.MouseMove += new MouseEventHandler(canvas_MouseMove);
            this.AnnotationsCanvas.MouseDown += new MouseButtonEventHandler(canvas_MouseDown);
            this.AnnotationsCanvas.MouseUp += new MouseButtonEventHandler(canvas_MouseUp);

            // Panning is vertical only, and keys go through _scrollViewer_KeyDown, which turns
            // pages at the scroll edges.
            this._scrollViewer = new ScrollViewer();
            _scrollViewer.Background = Brushes.White;
            _scrollViewer.HorizontalAlignment = HorizontalAlignment.Stretch;
            _scrollViewer.VerticalAlignment = System.Windows.VerticalAlignment.Stretch; ;
            _scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollViewer.PreviewKeyDown += new KeyEventHandler(_scrollViewer_KeyDown);
            _scrollViewer.PanningMode = PanningMode.VerticalOnly;
            _scrollViewer.Name = name;
            // TheScrollViewer returns _scrollViewer, so the page's main container becomes the
            // content of the viewer just built.
            this.TheScrollViewer.Content = this._mainContainer;
            this.pictureViewer = null;

            // Each menu is collapsed before it is added to the overlay, so it stays hidden until
            // showPolarMenu places and opens it.
            this.polarMenu = new BrowsingPolarContextMenu();
            this.polarMenu.Visibility = Visibility.Collapsed;
            this.mainWindow.OverlayLayer.Children.Add(this.polarMenu);

            this.highlighterPolarMenu = new HighlighterPolarContextMenu();
            this.highlighterPolarMenu.Visibility = Visibility.Collapsed;
            this.mainWindow.OverlayLayer.Children.Add(this.highlighterPolarMenu);

            this.highlightRectPolarMenu = new HighlightRectPolarContextMenu();

            // These command handlers act on currentRect, so they expect a highlight already
            // selected through highlight_MouseDown or highlight_LeftBtnUp.
            this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.DeleteAnnotCommand, OnDeleteAnnot));
            this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.CopyHighlightImageCommand, OnCopyHighlightImage));
            this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.CopyHighlightTextCommand, OnCopyHighlightText));
            this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.LinkHighlightCommand, OnLinkHighlight));
             this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.CommentOnHighlightCommand, OnCommentOnHighlight));
            
             this.highlightRectPolarMenu.Visibility = Visibility.Collapsed;
            this.mainWindow.OverlayLayer.Children.Add(this.highlightRectPolarMenu);

            this.notePolarMenu = new NotePolarContextMenu();

            this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.DeleteAnnotCommand, OnDeleteAnnot));
            this.mainWindow.CommandBindings.Add(
                new CommandBinding(MainWindow.ExpandNoteCommand, OnExpandNote));
            this.notePolarMenu.Visibility = Visibility.Collapsed;
            this.mainWindow.OverlayLayer.Children.Add(notePolarMenu);

            this.inkCanvasPolarMenu = new InkCanvasPolarContextMenu();
            this.inkCanvasPolarMenu.Visibility = Visibility.Collapsed;
            this.mainWindow.OverlayLayer.Children.Add(inkCanvasPolarMenu);
            // The menus sit on the overlay, outside the page, so a release on one of their items
            // reaches only the main window; any release there hides them, as the library does.
            this.mainWindow.MouseUp += new MouseButtonEventHandler(PolarMenus_MouseUp);

            // The storyboard that animates a menu open comes from a XAML resource; its Completed
            // event runs polarMenuAnimationSB_Completed, which finishes a press-and-hold.
            res = new ResourceDictionary();
            res.Source = new Uri("/sources/PolarMenus/D1PolarMenuTemplates.xaml", UriKind.Relative);
            this.polarMenuAnimationSB = res["ShowPolarMenu"] as Storyboard;
            this.polarMenuAnimationSB.Completed += new EventHandler(polarMenuAnimationSB_Completed);

            this._context = SynchronizationContext.Current;

            canvasMouseDownTimer = null;
            drawAntiAliasedImageTimer = null;
            hcommandsBar = null;

            // The full render runs bw_DoUpdateCurrentPageWork and the draft runs
            // bw_fastPageDraw_DoWork; both support cancellation, which CancelWorkers relies on.
            updateCurrentPageBW.DoWork += new DoWorkEventHandler(bw_DoUpdateCurrentPageWork);
            updateCurrentPageBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_UpdateCurrentPageCompleted);
            updateCurrentPageBW.WorkerSupportsCancellation = true;

            fastPageDrawBW.DoWork += new DoWorkEventHandler(bw_fastPageDraw_DoWork);
            fastPageDrawBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_fastPageDraw_RunWorkerCompleted);
            fastPageDrawBW.WorkerSupportsCancellation = true;

            nextPageToRender = -1;
            lastRenderedPage = -1;
            fastPageTryAgain = false;
            bMouseDownHandled = false;

           // The icon sits at the overlay's top-left, hidden until the current page has a
           // highlight or a new highlight covers text; a click opens the search dialog.
           britannicaIcon = new Image();
            britannicaIcon.Source = new BitmapImage(new Uri("/Resources/Britannica.png", UriKind.Relative));

            Canvas.SetTop(this.britannicaIcon, 1);
            Canvas.SetLeft(this.britannicaIcon, 1);
            britannicaIcon.Width = 100;
            britannicaIcon.Height = 100;
            britannicaIcon.Cursor = Cursors.Hand;
            britannicaIcon.MouseDown += new MouseButtonEventHandler(britannicaIcon_MouseDown);
            mainWindow.OverlayLayer.Children.Add(britannicaIcon);
            britannicaIcon.Visibility = Visibility.Hidden;
        }

        
        public override void closeDoc()
        {
            // Cancelling first also clears the pending rerun and draft retry, so no completion
            // handler starts a new render on the closing document.
            this.CancelWorkers();
           _antiAliasedBmpSource = null;
            // Under the lock the workers draw with, so none draws while the document is disposed.
            lock (_zenrinixDocLock)
            {
                base.closeDoc();
            }
        }

        /// <summary>
        /// Clears the two retry markers before asking the workers to stop, because the completion
        /// handlers read them and a marker left set would start a fresh render after the cancel.
        /// CancelAsync only requests a stop; a worker already inside the document call finishes
        /// that call, and closeDoc and setZenrinixDoc wait for it on the render lock.
        /// </summary>
        private void CancelWorkers()
        {
            this.nextPageToRender = -1;
            this.fastPageTryAgain = false;

            this.fastPageDrawBW.CancelAsync();
            this.updateCurrentPageBW.CancelAsync();
        }

        public BrowsingPolarContextMenu TheBrowsePolarMenu { get { return this.polarMenu; } }
        /// <summary>
        /// Runs when a menu has finished opening. For the ink menu the held press has been inking,
        /// so the mouse is released and, in an ink mode, the last stroke is removed. For the note
        /// menu the note's pending drag or resize is cancelled, so reaching for a menu item doesn't
        /// move the note.
        /// </summary>
        private void polarMenuAnimationSB_Completed(object sender, EventArgs e)
        {
            if (this.inkCanvasPolarMenu.Visibility == Visibility.Visible)
            {
                this.TheInkCanvas.ReleaseMouseCapture();

                if (this.TheInkCanvas.EditingMode == InkCanvasEditingMode.Ink ||
                    this.TheInkCanvas.EditingMode == InkCanvasEditingMode.InkAndGesture)
                {
                    if (this.TheInkCanvas.Strokes.Count > 0)
                    {
                        this.TheInkCanvas.Strokes.RemoveAt(this.TheInkCanvas.Strokes.Count - 1);
                    }
                }
            }
            if (this.notePolarMenu.Visibility == Visibility.Visible)
            {
                if (this.CurrentNote != null)
                {
                    this.CurrentNote.CurrentAction = NoteControl.MouseActionType.None;
                }
            }
        }

        /// <summary>
        /// Keys turn pages only at the scroll edges. PageDown moves on when already at the bottom,
        /// or when updateCurrentPage has hidden the vertical bar; otherwise the key stays unhandled
        /// and the scroll viewer pages itself. Home and End jump to the first or last page from the
        /// top or bottom edge, and otherwise scroll to that edge. While a note is current every key
        /// passes through to it.
        /// </summary>
        public void _scrollViewer_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.CurrentNote == null)
            {

                switch (e.Key)
                {
                    case Key.PageDown:
                        if ((this.TheScrollViewer.VerticalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden || this.TheScrollViewer.VerticalOffset == this.TheScrollViewer.ScrollableHeight) &&
                             this.CanNextPage)
                        {
                            this.gotoPageNumber(this.CurrentPageB1 + 1, true);
                            e.Handled = true;
                        }
                        break;
                    case Key.PageUp:
                        if ((this.TheScrollViewer.VerticalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden || this.TheScrollViewer.VerticalOffset == 0) &&
                            this.CanPrevPage)
                        {
                            this.gotoPageNumber(this.CurrentPageB1 - 1, true);
                            e.Handled = true;
                        }
                        break;

                    case Key.Home:
                        if (this.TheScrollViewer.VerticalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden || this.TheScrollViewer.VerticalOffset == 0)
                        {
                            this.gotoPageNumber(1, true);
                        }
                        else
                        {
                            this.TheScrollViewer.ScrollToTop();
                        }
                        e.Handled = true;
                        break;
                    case Key.End:
                        if (this.TheScrollViewer.VerticalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden || this.TheScrollViewer.VerticalOffset == this.TheScrollViewer.ScrollableHeight)
                        {
                            this.gotoPageNumber(this.zenrinixDoc.NPages, true);
                        }
                        else
                        {
                            this.TheScrollViewer.ScrollToBottom();
                        }
                        e.Handled = true;
                        break;

                    default:
                        e.Handled = false;
                        break;
                }
            }
            else
            {
                e.Handled = false;
            }

        }

        public override ZenrinixDoc zenrinixDoc
        {
            get
            {
                return base.zenrinixDoc;
            }
        }
        /// <summary>
        /// The old document's state is saved and the document is disposed under the render lock,
        /// after the workers are asked to stop. The new one opens at its last viewed page, or at
        /// page 1 when that is 0 or less; only page bookkeeping happens here, no render starts.
        /// value is dereferenced, so it must not be null.
        /// </summary>
        public override void setZenrinixDoc(ZenrinixDoc value)
        {
            this.CancelWorkers();
                if (_zenrinixDoc != null)
                {
                    lock (_zenrinixDocLock)
                    {
                    this.saveCurrentPageState();
                    this._zenrinixDoc.Dispose();
                    }
                }
            this._zenrinixDoc = value;
            if (this._zenrinixDoc.LastViewedPageNoB1 > 0)
                this.prepareForPageChange(_zenrinixDoc.LastViewedPageNoB1, bAddToNavHistory);
            else
                this.prepareForPageChange(1, bAddToNavHistory);
        }

        /// <summary>
        /// Fits a bitmap to the viewport height and keeps its aspect: with a viewport 800 high and
        /// a 600 by 800 bitmap, the image becomes 600 by 800. Layout is updated first so RenderSize
        /// reflects the centered grid.
        /// </summary>
        public void showBitmap(BitmapSource bmpsrc)
        {
            this.mainWindow.displayGrid.HorizontalAlignment = HorizontalAlignment.Center;
            this.mainWindow.UpdateLayout();
            this._heightInPix = (int)(this.TheScrollViewer.RenderSize.Height);
            this._widthInPix = (int)(_heightInPix * bmpsrc.Width / bmpsrc.Height);

            this.PageImage.Width = _widthInPix;
            this.PageImage.Height = _heightInPix;
            this.PageImage.Stretch = System.Windows.Media.Stretch.UniformToFill;
            this.PageImage.HorizontalAlignment = HorizontalAlignment.Center;

            this.TheScrollViewer.ScrollToTop();
            this.TheScrollViewer.UpdateLayout();

            this.PageImage.Source = bmpsrc;
        }

        /// <summary>
        /// Takes an object argument, matching the callback shape used with Post, and ignores it.
        /// </summary>
        private void OnUpdateCurrentPage(Object result)
        {
            this.updateCurrentPage();
        }


        /// <summary>
        /// Starts both renders of the current page. A page wider than the viewport gets a
        /// horizontal bar and no vertical one, which lets PageUp and PageDown turn pages at once. A
        /// worker that is already busy cannot be restarted, so it is cancelled and marked to rerun
        /// from its completion handler. The wait cursor set here is reset by whichever completion
        /// handler publishes an image.
        /// </summary>
        public override void updateCurrentPage()
        {
            if (this.TheScrollViewer.RenderSize.Width < WidthInPix)
            {
                this.TheScrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
                this.TheScrollViewer.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
            }
            else
            {
                this.TheScrollViewer.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                this.TheScrollViewer.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            }

            // Any anti-aliasing timer is disposed and cleared before new renders start.
            if (drawAntiAliasedImageTimer != null)
                drawAntiAliasedImageTimer.Dispose();
            drawAntiAliasedImageTimer = null;

            if (fastPageDrawBW.IsBusy)
            {
                this.fastPageTryAgain = true;
                fastPageDrawBW.CancelAsync();
            }
            else
            {
                this.fastPageDrawBW.RunWorkerAsync(this);
            }

            if (updateCurrentPageBW.IsBusy)
            {
                // The value only needs to differ from -1; the rerun reads CurrentPageB1 afresh
                // when it starts.
                nextPageToRender = this.CurrentPageB1;
                updateCurrentPageBW.CancelAsync();
            }
            else
            {
                updateCurrentPageBW.RunWorkerAsync(this);
            }

            this.mainWindow.Cursor = Cursors.Wait;           
        }

        /// <summary>
        /// True only while the full render runs; the draft worker is not counted.
        /// </summary>
        public bool IsRenderingThreadActive
        {
            get
            {
                return updateCurrentPageBW.IsBusy;
            }
        }

        /// <summary>
        /// Draws the page for a render worker. The document is replaced and disposed under this
        /// lock after the workers are cancelled, so a cancelled worker draws no more from it: it
        /// is answered false, with e.Cancel set.
        /// </summary>
        private bool drawPageForWorker(BackgroundWorker worker, DoWorkEventArgs e, int pageNo, int width, int height, bool bFastDraw, out BitmapSource bmpSrc)
        {
            lock (_zenrinixDocLock)
            {
                if (worker.CancellationPending || this.zenrinixDoc == null)
                {
                    e.Cancel = true;
                    bmpSrc = null;
                    return false;
                }
                bmpSrc = zenrinixDoc.getPageImage(pageNo, width, height, bFastDraw);
                return true;
            }
        }

        /// <summary>
        /// Draft render with a fixed 100 ms pause between drawing and the last cancellation check.
        /// </summary>
        void fastPageDrawBW_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (e.Cancel || this.zenrinixDoc == null) return;

            int pageNo = this.CurrentPageB1;
            BitmapSource bmpSrc;
            if (!drawPageForWorker(worker, e, pageNo, this.WidthInPix / 2, this.HeightInPix / 2, true, out bmpSrc))
                return;
            if (bmpSrc == null)
            {
                e.Cancel = true;
                return;
            }

            e.Result = bmpSrc;

            System.Threading.Thread.Sleep(100);

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Puts a finished draft into PageImage and drops cancelled or failed ones.
        /// </summary>
        void fastPageDrawBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                return;
            }

            BitmapSource bmpSrc = (BitmapSource)e.Result;
            this.PageImage.Source = bmpSrc;            
        }

        /// <summary>
        /// Runs on a worker thread and reads CurrentPageB1 when it starts, so a page change during
        /// the render is picked up only by the rerun that updateCurrentPage arranges. A null image,
        /// or a cancel requested after drawing, marks the result cancelled, and the completion
        /// handler then leaves the old image in place.
        /// </summary>
        void bw_DoUpdateCurrentPageWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            if (e.Cancel || this.zenrinixDoc == null) return;

            int pageNo = this.CurrentPageB1;
            BitmapSource bmpSrc;
            if (!drawPageForWorker(worker, e, pageNo, this.WidthInPix, this.HeightInPix, false, out bmpSrc))
                return;

            e.Result = bmpSrc;
            lastRenderedPage = pageNo;
            if ((worker.CancellationPending == true)||(bmpSrc == null))
            {
                e.Cancel = true;
            }
            return;
        }

        /// <summary>
        /// Runs on the UI thread. A pending rerun takes priority over the result, even a good one,
        /// since it was requested after this render began. Otherwise a successful image is shown,
        /// listeners are told, annotations are rescaled to the page, and the hidden canvases become
        /// visible again.
        /// </summary>
        void bw_UpdateCurrentPageCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
                BackgroundWorker worker = sender as BackgroundWorker;
                if (nextPageToRender != -1)
                {
                            nextPageToRender = -1;
                            this.updateCurrentPageBW.RunWorkerAsync(this);
                            return;
                        }
            if (e.Cancelled == true || e.Error != null || ((worker.CancellationPending == true)))
            {
                return;
            }

            // Commands re-query CanExecute here, so any that look at IsRenderingThreadActive see
            // the render as finished.
            CommandManager.InvalidateRequerySuggested(); 

            BitmapSource bmpSrc = (BitmapSource)e.Result;
            this.PageImage.Source = bmpSrc;

            if (this.renderPageCompletedEventListeners != null)
            {
                this.renderPageCompletedEventListeners();
            }

            // Annotations are scaled to this page before the canvases, hidden since
            // documentPageChanged, are shown again.
            this.scaleAnnotsForPage(currentPageAnnots, this.CurrentPageB1);

            this.AnnotationsCanvas.Visibility = Visibility.Visible;
            this.TheInkCanvas.Visibility = Visibility.Visible;
            this.checkAndShowHighlightsForBrSearch();
            
            this.MainContainer.UpdateLayout();
            
            this.mainWindow.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Draws at half width and height in fast mode, then pads its run to at least 200 ms: a
        /// draw taking 50 ms sleeps 150 ms. If the full render finishes during the pad, the
        /// completion handler drops the draft.
        /// </summary>
        void bw_fastPageDraw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            if (e.Cancel || this.zenrinixDoc == null) return;

            int t1 = System.Environment.TickCount;
            int pageNo = this.CurrentPageB1;
            BitmapSource bmpSrc;
            if (!drawPageForWorker(worker, e, pageNo, this.WidthInPix / 2, this.HeightInPix / 2, true, out bmpSrc))
                return;
            if (bmpSrc == null)
            {
                e.Cancel = true;
                return;
            }

            e.Result = bmpSrc;
            t1 = System.Environment.TickCount - t1;
            if (t1 < 200)
                System.Threading.Thread.Sleep(200 - t1);

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Shows the draft only while the full render is still busy, so a draft never overwrites a
        /// finished full image. When the draft is dropped and another was requested meanwhile, the
        /// retry starts here, because only now is the worker free.
        /// </summary>
        void bw_fastPageDraw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            if (e.Cancelled == true || e.Error != null || updateCurrentPageBW.IsBusy == false || ((worker.CancellationPending == true)))
            {
                if (this.fastPageTryAgain == true)
                {
                    this.fastPageTryAgain = false;
                    this.fastPageDrawBW.RunWorkerAsync(this);
                }
                return;
            }

                BitmapSource bmpSrc = (BitmapSource)e.Result;
                this.PageImage.Source = bmpSrc;

                this.scaleAnnotsForPage(currentPageAnnots, this.CurrentPageB1);

                this.AnnotationsCanvas.Visibility = Visibility.Visible;
                this.TheInkCanvas.Visibility = Visibility.Visible;
                this.mainWindow.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Shows the icon when the annotation manager lists any highlight for the current page;
        /// when it lists none, the icon is hidden or the open dialog is closed.
        /// </summary>
        private void checkAndShowHighlightsForBrSearch()
        {
            if (this.zenrinixDoc != null)
            {
                List<Highlight> brList = this.zenrinixDoc.AnnotMan.getHighlightsForPage(this.CurrentPageB1);
                if (brList.Count > 0)
                {
                    showBritannicaIcon(true);
                }
                else
                {
                    showBritannicaIcon(false);
                }
            }
        }

        /// <summary>
        /// Numbers outside 1..NPages are ignored, and the same page is reloaded only while the
        /// library is showing. State is saved before prepareForPageChange because that call moves
        /// _currentPageB1 and clears the changed-annotations flag that saveCurrentPageState reads.
        /// </summary>
        public override void gotoPageNumber(int value, bool addToNavHistory)
        {
            if (value <= zenrinixDoc.NPages && value > 0)
            {
                if (mainWindow.IsLibraryShowing() || this._currentPageB1 != value)
                {
                    this.saveCurrentPageState();
                    this.prepareForPageChange(value, addToNavHistory);
                    this.documentPageChanged(false);
                }
            }
        }

        /// <summary>
        /// Copies the ink canvas strokes into the page's pen annotation and saves, only when
        /// _bAnnotationsUpdatedOnPage marks a change. It must run while _currentPageB1 still names
        /// the page being left.
        /// </summary>
        private void saveCurrentPageState()
        {
            //Save current page if markup was changed on it
            if (this._bAnnotationsUpdatedOnPage)
            {
                this.zenrinixDoc.AnnotMan.getPenAnnotForPage(this._currentPageB1).TheStrokes = this.TheInkCanvas.Strokes;
                this.zenrinixDoc.AnnotMan.save();
            }
        }

        /// <summary>
        /// Page bookkeeping without drawing. It stops the workers, sets the page and the document's
        /// last viewed page, and syncs the toolbar list and thumbnails, which are 0-based, so page
        /// 5 selects index 4.
        /// </summary>
        private void prepareForPageChange(int value, bool addToNavHistory)
        {
            this.CancelWorkers();
            this._currentPageB1 = value;
            this.zenrinixDoc.LastViewedPageNoB1 = this._currentPageB1;
            this._bAnnotationsUpdatedOnPage = false;
            // The record is made after the page number is set, since it reads CurrentPageB1; its
            // scroll offset is taken as it stands, before documentPageChanged scrolls to the top.
            if (addToNavHistory) this.AddCurentPageToNavigationHistory();

            
            this.mainWindow.TheToolbar.PagesCB.SelectedIndex = this.CurrentPageB1 - 1;
            // The thumbnails list is moved only when it holds an item at that index.
            if (this.mainWindow.TheThumbnailsDlg.ThumbnailsList.Items.Count > this.CurrentPageB1 - 1)
            {
                this.mainWindow.TheThumbnailsDlg.ThumbnailsList.SelectedIndex = this.CurrentPageB1 - 1;
                this.mainWindow.TheThumbnailsDlg.ThumbnailsList.ScrollIntoView(this.mainWindow.TheThumbnailsDlg.ThumbnailsList.Items[this.CurrentPageB1 - 1]);
            }
            lastFindResult.pageNoB1 = this._currentPageB1;
            lastFindResult.rects = null;
            lastFindResult.lastFindString = null;

        }

        public void AddCurentPageToNavigationHistory()
        {
            NavigationHistoryRecord record = new NavigationHistoryRecord();
            record.filePathAndName = this.zenrinixDoc.FilePathAndName;
            record.pageNumber = this.CurrentPageB1;
            record.bIsWideView = this.IsWideView;
            record.scrollBarVPos = this.TheScrollViewer.VerticalOffset;
            this.mainWindow.navigationManager.addRecord(record); 
         }


        public NotePolarContextMenu TheNotePolarMenu { get { return this.notePolarMenu; } }
        /// <summary>
        /// The base class builds the note; here its move bar and icon get the press-and-hold timer
        /// and canvas_MouseUp, which ends a drag.
        /// </summary>
        public override NoteControl NoteFactory()
        {
            NoteControl note = base.NoteFactory();
            note.MoveBar.MouseDown += new MouseButtonEventHandler(note_MouseDown);
            note.MoveBar.MouseLeftButtonUp += new MouseButtonEventHandler(canvas_MouseUp);
            note.noteIcon.MouseDown += new MouseButtonEventHandler(note_MouseDown);
            note.noteIcon.MouseLeftButtonUp += new MouseButtonEventHandler(canvas_MouseUp);

            return note;
        }

        /// <summary>
        /// Each new highlight control gets the canvas move and up handlers plus its own press and
        /// left-release handlers for selection, menu and links.
        /// </summary>
        public override HighlightControl RectangleFactory(Brush brsh, bool bAddMarkedRect)
        {
            HighlightControl hl = base.RectangleFactory(brsh, bAddMarkedRect);
            hl.MouseMove += new MouseEventHandler(canvas_MouseMove);
            hl.MouseUp += new MouseButtonEventHandler(canvas_MouseUp);
            hl.MouseDown += new MouseButtonEventHandler(highlight_MouseDown);
            hl.MouseLeftButtonUp += new MouseButtonEventHandler(highlight_LeftBtnUp);
            return hl;
        }
        /// <summary>
        /// Saves the whole annotation manager every time, copying the ink into it first only when
        /// the page's ink changed.
        /// </summary>
        public void saveAnnotations()
        {
            if (_bAnnotationsUpdatedOnPage)
            {
                this.zenrinixDoc.AnnotMan.getPenAnnotForPage(this._currentPageB1).TheStrokes = this.TheInkCanvas.Strokes;
            }

            this.zenrinixDoc.AnnotMan.save();

        }

        /// <summary>
        /// Draws the page set by prepareForPageChange. The document updates this viewer under the
        /// render lock, the canvases are hidden until a render completes, the new page's
        /// annotations are loaded, and updateCurrentPage starts the workers. On first display the
        /// page is one unit less than the viewport height, with width from WidthToHeightRatio: a
        /// viewport 801 high and a ratio of 0.75 give 800 by 600. Any exception is shown in a
        /// message box rather than thrown.
        /// </summary>
        public void documentPageChanged(bool bFirstTime)
        {
            try
            {
                lock (_zenrinixDocLock)
                {
                    this.zenrinixDoc.updatePage(this);
                }

                if (bFirstTime)
                {
                    this.CurrentNote = null;
                    _heightInPix = (int)(this.TheScrollViewer.RenderSize.Height) - 1;
                    _widthInPix = (int)( _heightInPix * WidthToHeightRatio );
                    this.PageImage.Width = _widthInPix;
                    this.PageImage.Height = _heightInPix;
                    this.mainWindow.displayGrid.HorizontalAlignment = HorizontalAlignment.Center;
                    this.mainWindow.UpdateLayout();
                }
                this.TheScrollViewer.ScrollToTop();
                this.TheScrollViewer.UpdateLayout();

                this.TheInkCanvas.Visibility = Visibility.Hidden;
                this.AnnotationsCanvas.Visibility = Visibility.Hidden;

                this.updateAnnotationsUponPageChange();

                this.updateCurrentPage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// While the dialog is collapsed, the icon follows showIcon. While the dialog is open the
        /// icon is left alone; a request to hide closes the dialog instead and lays out the page
        /// view again.
        /// </summary>
        public void showBritannicaIcon(bool showIcon)
        {
            if (mainWindow.TheBritannicaDlg.Visibility == Visibility.Collapsed)
            {
                if (showIcon == true)
                    britannicaIcon.Visibility = Visibility.Visible;
                else
                    britannicaIcon.Visibility = Visibility.Hidden;

            }
            if (showIcon==false && mainWindow.TheBritannicaDlg.Visibility != Visibility.Collapsed)
            {
                                mainWindow.TheBritannicaDlg.Visibility=Visibility.Collapsed;
                                mainWindow.updatePageView();
            }
             
        }
        /// <summary>
        /// Replaces the icon with the open dialog and searches at once with the selected highlight
        /// or the page's first one.
        /// </summary>
        private void britannicaIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
  
            mainWindow.TheBritannicaDlg.Visibility = Visibility.Visible;
            britannicaIcon.Visibility = Visibility.Hidden;
            mainWindow.updatePageView();
            searchBritannica();

        }

        /// <summary>
        /// Uses the selected highlight, or else the first annotation whose type is exactly
        /// HighlightControl; the GetType comparison skips subclasses. Its top-left is mapped into
        /// page-image coordinates, then with its size into document units, and the text found there
        /// is searched. Nothing happens when the page has no highlight.
        /// </summary>
        public void searchBritannica()
        {
            HighlightControl hl = null;
            if (currentRect != null)
                hl = currentRect;
            else
                foreach (UserControl u in currentPageAnnots)
                    if (u.GetType().Equals(typeof(HighlightControl)))
                    {
                        hl = (HighlightControl)u;
                        break;
                    }
            if (hl != null)
            {
                Point pt = hl.TranslatePoint(new Point(0, 0), this.PageImage);
                string br = this.zenrinixDoc.getTextFromRect(this.CurrentPageB1, scrnPosXToDoc(pt.X), scrnPosYToDoc(pt.Y), scrnScaleToDoc(hl.Width), scrnScaleToDoc(hl.Height));
                mainWindow.TheBritannicaDlg.searchFor(br);
            }
        }


        public Cursor theCursor
        {
            get { return this.AnnotationsCanvas.Cursor; }
            set { this.AnnotationsCanvas.Cursor = value; }
        }
        public ScrollViewer TheScrollViewer { get { return this._scrollViewer; } }

        /// <summary>
        /// Wide view fits the page to the viewport width and normal view to its height; only that
        /// one dimension is set here. The workers are stopped and the canvases hidden, but no
        /// render starts in this method.
        /// </summary>
        public void ToggleZoom(bool bWideView)
        {
            this.CancelWorkers();
            this.TheInkCanvas.Visibility = Visibility.Hidden;
            this.AnnotationsCanvas.Visibility = Visibility.Hidden;

            this.TheScrollViewer.ScrollToTop();
            this.TheScrollViewer.UpdateLayout();
            if (bWideView)
            {
                this.mainWindow.displayGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.mainWindow.UpdateLayout();
                WidthInPix = (int)(this.TheScrollViewer.RenderSize.Width);
            }
            else
            {
                this.mainWindow.displayGrid.HorizontalAlignment = HorizontalAlignment.Center;
                this.mainWindow.UpdateLayout();
                HeightInPix = (int)(this.TheScrollViewer.RenderSize.Height);
            }
        }

        /// <summary>
        /// Derived from sizes rather than stored: any page height other than the viewport height
        /// counts as wide view.
        /// </summary>
        public bool IsWideView
        {
            get
            {
                if (HeightInPix != (int)this.TheScrollViewer.RenderSize.Height)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A left press on a note starts a 200 ms hold timer at the pointer's overlay position,
        /// unless the press is on the minimize button; MouseDownFromTimer then opens the note menu
        /// if the pointer hasn't moved. CurrentNote is dereferenced, so it must be set when this
        /// fires.
        /// </summary>
        public void note_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
                return;

            if (CurrentNote.MinimizeNote.IsMouseDirectlyOver == false)
            {
                if (canvasMouseDownTimer != null)
                    canvasMouseDownTimer.Dispose();
                canvasMouseDownTimer = null;
                canvasMouseDownTimer =
                    new System.Threading.Timer
                    (new System.Threading.TimerCallback(MouseDownTimer),
                                                         e.GetPosition(this.mainWindow.OverlayLayer), 200, System.Threading.Timeout.Infinite);
            }
        } 

        /// <summary>
        /// Marks a find hit, given in native page units, on the ink canvas. Both axes are scaled by
        /// NORMALIZED_INK_CANVAS_WIDTH over the page's native width, so the shape keeps its aspect:
        /// with a native width of 600 and a normalized width of 1200, a 50 by 10 rectangle at (30,
        /// 40) becomes 100 by 20 at (60, 80).
        /// </summary>
        private void HighlightRect(Rect rct)
        {
            double wPg = 0, hPg = 0;
            Rectangle normRect = new Rectangle();
            zenrinixDoc.getPageNativeDims(this.CurrentPageB1, ref wPg, ref hPg);
            normRect.Width = rct.Width * PageViewer_General.NORMALIZED_INK_CANVAS_WIDTH / wPg;
            normRect.Height = rct.Height * PageViewer_General.NORMALIZED_INK_CANVAS_WIDTH / wPg;
            normRect.Fill = Brushes.Red;
            normRect.Opacity = 0.5;
            normRect.StrokeThickness = 0;
            Transform t = new TranslateTransform(rct.X * PageViewer_General.NORMALIZED_INK_CANVAS_WIDTH / wPg, rct.Y * PageViewer_General.NORMALIZED_INK_CANVAS_WIDTH / wPg);
            // The transform never changes after this, so it is frozen when it can be.
            if (t.CanFreeze)
                t.Freeze();
            normRect.RenderTransform = t;
            this.TheInkCanvas.Children.Add(normRect);
        }

        /// <summary>
        /// Ignored while the highlighter command is active or the right button is down. Otherwise
        /// the pressed highlight becomes the selection and its menu opens at once; Copy Image is
        /// disabled for text highlights.
        /// </summary>
        public void highlight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.mainWindow.CurrentCommand == MainWindow.HighlighCommand ||
                e.RightButton == MouseButtonState.Pressed)
                return;

            if (currentRect != null)
                clearSelection(currentRect);
            currentRect = (HighlightControl)sender;
            setSelected(currentRect);

            if (currentRect.highlight.IsTextHighlight)
            {
                this.highlightRectPolarMenu.CopyImage.IsEnabled = false;
            }
            else
            {
                this.highlightRectPolarMenu.CopyImage.IsEnabled = true;
            }

            this.showPolarMenu(this.highlightRectPolarMenu, e.GetPosition(this.mainWindow.OverlayLayer), true);

        }

        /// <summary>
        /// A left release selects the highlight and, when it carries a link, closes the menu and
        /// follows the link. Page links parse the link text as a page number, pictures and media
        /// open in their own windows, and every other kind goes to the shell.
        /// </summary>
        public void highlight_LeftBtnUp(object sender, MouseButtonEventArgs e)
        {
            if (currentRect != null)
            {
                currentRect.ReleaseMouseCapture();
                this.clearSelection(currentRect);
            }

            currentRect = (HighlightControl)sender;
            this.setSelected(currentRect);

            Highlight hl = currentRect.highlight;
            if (hl == null || hl.LinkType == LinkTypes.NONE) return;

            this.hidePolarMenu(this.highlightRectPolarMenu);
            if (hl.LinkType == LinkTypes.PAGENO)
            {
                this.gotoPageNumber(int.Parse(hl.Link), true);
            }
            else if (hl.LinkType == LinkTypes.PICTURE)
            {
                this.displayPicture(currentRect, hl.Link);
            }
            else if (hl.LinkType == LinkTypes.MOVIE)
            {
                this.playMedia(currentRect, hl.Link, true);
            }
            else if (hl.LinkType == LinkTypes.AUDIO_FILE)
            {
                this.playMedia(currentRect, hl.Link, false);
            }
            else
            {
                this.displayAnyDocument(currentRect, hl.Link);
            }
            return;
        }

        /// <summary>
        /// If the shell cannot open the link, the highlight is marked BROKEN_LINK and its link
        /// image is refreshed; nothing is thrown.
        /// </summary>
        private void displayAnyDocument(HighlightControl rect, string fileName)
        {
                            try
                {
                    // The shell opens the link with its own program (a browser for an address).
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    rect.highlight.LinkType = LinkTypes.BROKEN_LINK;
                    rect.setLinkImage();
                }

                return;    
        }
        /// <summary>
        /// Nothing happens when the linked file is missing. A path that cannot form a bitmap is
        /// handed to displayAnyDocument so the shell can try it. pictureViewer keeps only the last
        /// viewer opened.
        /// </summary>
        private void displayPicture(HighlightControl rect, string pictureName)
        {
            if (!rect.doesLinkFileExist())
                return;
            
            BitmapImage bmp = null;
            try
            {
                bmp = new BitmapImage
                                           (new Uri(pictureName, UriKind.RelativeOrAbsolute));
            }
            catch (Exception ex)
            {
                displayAnyDocument(rect, pictureName);
                return;
            }
            this.pictureViewer = new PictureViewer(this.mainWindow, this.TheScrollViewer, bmp);
            this.pictureViewer.Title = System.IO.Path.GetFileNameWithoutExtension(pictureName);
            this.pictureViewer.Show();
            return;
        }

        /// <summary>
        /// Opens a player window owned by the main window at the highlight's screen position,
        /// clamped so it lies neither left of or above both the main window and 0: a highlight at
        /// left -20 with the window at 100 puts the player at 100. A movie player takes the
        /// highlight's size. A source the player rejects falls back to the shell.
        /// </summary>
        private void playMedia(HighlightControl rect, string fileName, bool isMovie)
        {
            if (!rect.doesLinkFileExist())
                return;
            
            D1MediaPlayer mediaPlayer = new D1MediaPlayer(this.mainWindow, this.TheScrollViewer, isMovie);

            try
            {
                mediaPlayer.setSource(fileName);
            }
            catch (Exception ex)
            {
                displayAnyDocument(rect, fileName);
                return;
            }

            mediaPlayer.Title = System.IO.Path.GetFileNameWithoutExtension(fileName);
            mediaPlayer.WindowStartupLocation = WindowStartupLocation.Manual;
            mediaPlayer.Left = rect.leftToScreen;
            if (mediaPlayer.Left < 0 || mediaPlayer.Left < this.mainWindow.Left)
                mediaPlayer.Left = Math.Max(0, this.mainWindow.Left);

            mediaPlayer.Top = rect.topToScreen;
            if (mediaPlayer.Top < 0 || mediaPlayer.Top < this.mainWindow.Top)
                mediaPlayer.Top = Math.Max(0, this.mainWindow.Top);

            if (isMovie)
            {
                mediaPlayer.Width = rect.Width;
                mediaPlayer.Height = rect.Height;
            }

            
            mediaPlayer.Owner = this.mainWindow;
            mediaPlayer.Show();
            return;
        }

        /// <summary>
        /// Clears both the control's look and currentRect.
        /// </summary>
        public void clearSelection(HighlightControl r)
        {
            r.clearSelection();
            currentRect = null;
        }

        /// <summary>
        /// Re-runs the search for each new selection while TheBritannicaDlg is visible.
        /// </summary>
        public void setSelected(HighlightControl r)
        {
            r.setSelected();

            if (this.mainWindow.TheBritannicaDlg.Visibility == Visibility.Visible)
                searchBritannica();
        }

        /// <summary>
        /// Press handler for the annotation canvas, dispatched on the current command. It always
        /// records the press in page-image and scroll-viewer coordinates and sets
        /// bMouseDownHandled, which canvas_MouseMove and canvas_MouseUp require. A selection that
        /// the pointer is not over is cleared first.
        /// </summary>
        public void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mainWindow.ActivePageViewer = this;
            this.mouseDownPoint = e.GetPosition(this.PageImage);
            this.scrollMouseDownPoint = e.GetPosition(this.TheScrollViewer);
            this.bMouseDownHandled = true;

            if (currentRect != null && currentRect.IsMouseOver == false)
                this.clearSelection(currentRect);

            if (this.mainWindow.CurrentCommand == MainWindow.HighlighCommand)
            {
                // With the highlighter, holding still for 200 ms opens the highlighter menu; a
                // drag instead grows the highlight created below.
                if (canvasMouseDownTimer != null)
                    canvasMouseDownTimer.Dispose();
                canvasMouseDownTimer = null;
                canvasMouseDownTimer =
                    new System.Threading.Timer
                    (new System.Threading.TimerCallback(MouseDownTimer),
                                    e.GetPosition(this.mainWindow.OverlayLayer), 200, System.Threading.Timeout.Infinite);

                if (mainWindow.CurrentHighlighterMode == HighlighterToolInfo.HilighterModes.TextHighlighter)
                {
                    // The bool is passed as bAddMarkedRect: false for text highlights, whose look
                    // comes from word rectangles drawn during the drag, and true for rectangle
                    // highlights.
                    currentRect = RectangleFactory(mainWindow.CurrentHighlighterBrush, false);
                }
                else
                {
                    currentRect = RectangleFactory(mainWindow.CurrentHighlighterBrush, true);
                }
                // Starts at zero size at the press point; canvas_MouseMove sizes it and
                // canvas_MouseUp writes the final size to the model.
                currentRect.Width = 0;
                currentRect.Height = 0;
                TranslateTransform t1 = currentRect.RenderTransform as TranslateTransform;
                t1.X = e.GetPosition(this.PageImage).X;
                t1.Y = e.GetPosition(this.PageImage).Y;


                this.AnnotationsCanvas.Children.Add(currentRect);

                Point p = currentRect.TranslatePoint(new Point(e.GetPosition(this.PageImage).X, e.GetPosition(this.PageImage).Y), this.PageImage);
                // Named from the control's hash code; OnDeleteAnnot later removes the stored
                // highlight by this name.
                currentRect.Name = "hl_" + this.currentRect.GetHashCode();
                // The model's X and Y are the press point in document units; canvas_MouseUp shifts
                // them when the drag went left or up.
                Highlight hl = new Highlight(this.zenrinixDoc, this.CurrentPageB1, currentRect.Name, scrnPosXToDoc(p.X), scrnPosYToDoc(p.Y), scrnScaleToDoc(currentRect.Width), scrnScaleToDoc(currentRect.Height), mainWindow.CurrentHighlighterColor);
                currentRect.highlight=hl;
            }
            else if (this.mainWindow.CurrentCommand == MainWindow.NoteCommand)
            {
                // The note is placed at the press, stored in the annotation manager, and focused
                // with its text box capturing the mouse. The command is then cleared, so the next
                // press doesn't add another note.
                NoteControl theNote = this.NoteFactory();
                this.CurrentNote = theNote;
                theNote.TheNote = zenrinixDoc.AnnotMan.addNote(this.CurrentPageB1, theNote.Name, scrnPosXToDoc(e.GetPosition(this.PageImage).X), scrnPosYToDoc(e.GetPosition(this.PageImage).Y), scrnScaleToDoc(theNote.InitialNoteWidth), scrnScaleToDoc(theNote.InitialNoteHeight));
                theNote.moveNote(e.GetPosition(this.PageImage).X, e.GetPosition(this.PageImage).Y);
                this.AnnotationsCanvas.Children.Add(theNote);
                currentPageAnnots.Add(theNote);
                theNote.theTextBox.Focus();
                theNote.theTextBox.CaptureMouse();
                theNote.theTextBox.Focus();
                this.mainWindow.CurrentCommand = null;
            }
            else if (e.ChangedButton == MouseButton.Right && this.currentRect == null && this.CurrentNote == null)
            {
                // A right-click on a number offers a jump to that page. The word is trimmed of
                // punctuation and Latin letters at both ends, so "p.12," becomes "12". A word that
                // still isn't a whole number throws in int.Parse and is ignored, and numbers
                // outside 1..NPages get no menu.
                Point p = e.GetPosition(this.PageImage);
                String sWord = this.zenrinixDoc.getWordUnderPoint(this.CurrentPageB1, scrnPosXToDoc(p.X), scrnPosYToDoc(p.Y));
                if (sWord != null)
                {
                    string delims = "~!@#$%^&*()_+|\\'\"`=-[]{}/?.>,<qwertyuioplkjhgfdsazxcvbnmQWERTYUIOPLKJHGFDSAZXCVBNM";
                    sWord = sWord.Trim(delims.ToCharArray());
                    try
                    {
                        int pageNo = int.Parse(sWord);
                        if (pageNo >= 1 && pageNo <= this.zenrinixDoc.NPages)
                        {
                            ContextMenu cm = new ContextMenu();
                            MenuItem mi = new MenuItem();
                            mi.Header = "Goto page " + sWord;
                            mi.Tag = pageNo;
                            mi.Click += new RoutedEventHandler(mi_Click);
                            cm.Items.Add(mi);
                            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                            cm.IsOpen = true;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                } 
            }
            else if (e.ChangedButton == MouseButton.Left && this.currentRect == null && this.CurrentNote == null)
            {
                // A left press on the bare page opens the browsing menu at once, with no hold
                // timer; moving more than 4 units while it is still opening hides it and pans
                // instead.
                this.showPolarMenu(this.polarMenu, e.GetPosition(this.mainWindow.OverlayLayer), true);
            }

        }

        /// <summary>
        /// The commands bar from the last text highlight; null until one is made.
        /// </summary>
        public TextHilightCommandsBar textHighlightCommandsBar {
            get { return hcommandsBar; }
        }

        private void waitThenShowPolarMenu(UserControl anyPolarMenu, Point centerPt, bool leftBtnMode)
        {
        }

        /// <summary>
        /// Centers the menu on the point in overlay coordinates: a menu 200 wide at x 500 is placed
        /// at left 400. The storyboard is begun as controllable on that menu, which lets
        /// hidePolarMenuUponMove query and stop it per menu.
        /// </summary>
        private void showPolarMenu(UserControl anyPolarMenu, Point centerPt, bool leftBtnMode)
        {
            this.bLeftBtnMode = leftBtnMode;
            double nx = centerPt.X - anyPolarMenu.Width / 2;
            double ny = centerPt.Y - anyPolarMenu.Height / 2;
            Canvas.SetLeft(anyPolarMenu, nx);
            Canvas.SetTop(anyPolarMenu, ny);
            if (anyPolarMenu.IsVisible == false)
                anyPolarMenu.Visibility = Visibility.Visible;
            this.polarMenuAnimationSB.Begin(anyPolarMenu, true);
        }

        /// <summary>
        /// The item's Tag holds the page number stored when the menu was built.
        /// </summary>
        void mi_Click(object sender, RoutedEventArgs e)
        {
            this.gotoPageNumber((int)((MenuItem)sender).Tag, true);
        }

        /// <summary>
        /// Drag handler, active only between a canvas press and its release and never while a draft
        /// render runs. It grows a new highlight, moves or resizes the current note, or pans the
        /// page, each time first letting hidePolarMenuUponMove decide whether a menu that is still
        /// opening should be dropped.
        /// </summary>
        public void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.bMouseDownHandled == false || this.fastPageDrawBW.IsBusy) return;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (mainWindow.CurrentCommand == MainWindow.HighlighCommand && currentRect != null)
                {
                    double w, h;
                    Point pt;
                    TranslateTransform t;

                    // The rectangle is normalized around the press point: a press at (100, 100)
                    // and a pointer at (60, 130) give dx -40 and dy 30, so w 40, h 30 and origin
                    // (60, 100). A positive delta is zeroed so the origin stays at the press.
                    double dx = e.GetPosition(this.PageImage).X - mouseDownPoint.X;
                    double dy = e.GetPosition(this.PageImage).Y - mouseDownPoint.Y;
                    if (dx >= 0)
                    {
                        w = dx;
                        dx = 0;
                    }
                    else
                    {
                        w = -dx;
                    }
                    if (dy >= 0)
                    {
                        h = dy;
                        dy = 0;
                    }
                    else
                    {
                        h = -dy;
                    }

                    pt = e.GetPosition(this.PageImage);
                    hidePolarMenuUponMove(highlighterPolarMenu, pt, mouseDownPoint, true);
                    if (highlighterPolarMenu.Visibility != Visibility.Visible)
                    {
                        currentRect.Width = w;
                        currentRect.Height = h;

                        t = currentRect.RenderTransform as TranslateTransform;
                        t.X = mouseDownPoint.X + dx;
                        t.Y = mouseDownPoint.Y + dy;
                        // The rectangle captures the mouse, so the drag keeps resizing it after
                        // the pointer leaves its area.
                        currentRect.CaptureMouse();

                        if (mainWindow.CurrentHighlighterMode == HighlighterToolInfo.HilighterModes.TextHighlighter)
                        {
                            string words = "";

                            // Word rectangles are looked up in document units, with the height
                            // padded by 2 screen units, and on every move they replace the
                            // highlight's lines and text.
                            List<Rect> lines = zenrinixDoc.getWordsRectsFromRect(this.CurrentPageB1,
                                scrnPosXToDoc(mouseDownPoint.X + dx), scrnPosYToDoc(mouseDownPoint.Y + dy),
                                scrnScaleToDoc(w), scrnScaleToDoc(h + 2), ref words);

                            currentRect.highlight.HighlightedLines = lines;

                            List<Rect> scaledRects = scaleHighlightedLines(lines);
                            currentRect.updateHighlightedWords(scaledRects, mainWindow.CurrentHighlighterBrush);
                            currentRect.highlight.TheHighlightedText = words;
                        }

                    }
                    else if (currentRect != null)
                        currentRect.ReleaseMouseCapture();
                }
                else if (this.CurrentNote != null &&
                        (this.CurrentNote.CurrentAction != NoteControl.MouseActionType.None))
                {
                    Point pt = e.GetPosition(this.TheScrollViewer);
                    hidePolarMenuUponMove(this.notePolarMenu, pt, mouseDownPoint, true);
                    if (notePolarMenu.Visibility != Visibility.Visible)
                    {
                        if (this.CurrentNote.CurrentAction == NoteControl.MouseActionType.Dragging)
                        {
                            this.CurrentNote.MoveNote_MouseMove(sender, e);
                        }
                        else
                        {
                            this.CurrentNote.ResizeNote_MouseMove(sender, e);
                        }
                    }
                }
                else if (this.CurrentNote == null) 
                {
                    Point scrollMoveP = e.GetPosition(this.TheScrollViewer);
                    // Panning may cancel an opening menu only when the page is taller than the
                    // viewport.
                    bool bCanScroll = (this.HeightInPix > (int)this.TheScrollViewer.RenderSize.Height);
                    bool bScroll = this.hidePolarMenuUponMove(this.polarMenu,
                                                        scrollMoveP, this.scrollMouseDownPoint,
                                                        bCanScroll);
                    // Boolean &= evaluates both calls, so each menu gets its chance to be dropped;
                    // the page scrolls only if neither menu is held open.
                    bScroll &= this.hidePolarMenuUponMove(this.highlightRectPolarMenu,
                                                     scrollMoveP, this.scrollMouseDownPoint, bCanScroll);

                    if (bScroll == true)
                    {
                        double lastVOffset = this.TheScrollViewer.VerticalOffset;
                        // The page follows the pointer: with the anchor at y 300, the pointer at
                        // 280 and offset 500, the new offset is 520 and the anchor moves to 280.
                        double newVOffset = lastVOffset - (e.GetPosition(this.TheScrollViewer).Y - this.scrollMouseDownPoint.Y);
                        this.TheScrollViewer.ScrollToVerticalOffset(newVOffset);
                        this.scrollMouseDownPoint = e.GetPosition(this.TheScrollViewer);
                    }
                }
            }
        }

        /// <summary>
        /// Release handler; it ends the press that canvas_MouseDown recorded and always closes the
        /// browsing, highlight and note menus. A new highlight is kept only when it is more than 1
        /// wide, its menu isn't showing, and it is either a rectangle more than 1 high or a text
        /// highlight that caught words; otherwise it is removed from the canvas.
        /// </summary>
        public void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.bMouseDownHandled == false || this.fastPageDrawBW.IsBusy) return;

            bMouseDownHandled = false;
            if (mainWindow.CurrentCommand == MainWindow.HighlighCommand && currentRect != null)
            {
                if (currentRect.Width > 1 && this.highlighterPolarMenu.Visibility != Visibility.Visible &&
                   ((mainWindow.CurrentHighlighterMode == HighlighterToolInfo.HilighterModes.RectHighlighter &&
                        currentRect.Height > 1) || 
                       (mainWindow.CurrentHighlighterMode == HighlighterToolInfo.HilighterModes.TextHighlighter &&
                        currentRect.highlight.IsTextHighlight == true)))
                {
                    mainWindow.CurrentCommand = null;

                    // The size is clamped to 2 below the page image's: on a page 600 wide, a width
                    // of 599 becomes 598.
                    if (currentRect.Width >= (this.PageImage.Width) - 1)
                    {
                        currentRect.Width = (this.PageImage.Width) - 2;
                    }
                    if (currentRect.Height >= this.PageImage.Height - 1)
                    {
                        currentRect.Height = this.PageImage.Height - 2;
                    }
                    
                        currentRect.highlight.W = scrnScaleToDoc(currentRect.Width);
                        currentRect.highlight.H = scrnScaleToDoc(currentRect.Height);
                    // The model's origin was the press point, so a drag left or up moves it by the
                    // negative delta in document units; a press at x 100 dragged 40 units left
                    // ends with its left edge at 60.
                    double dx = e.GetPosition(this.PageImage).X - mouseDownPoint.X;
                    double dy = e.GetPosition(this.PageImage).Y - mouseDownPoint.Y;
                    if (dx < 0)
                    {
                        currentRect.highlight.X += scrnPosXToDoc(dx);
                    }
                    if (dy < 0)
                    {
                        currentRect.highlight.Y += scrnPosYToDoc(dy);
                    }

                    // A text highlight is not stored here. It goes, with this viewer, to a
                    // commands bar shown at the pointer without taking focus. A rectangle
                    // highlight is added to the document at once.
                    if (currentRect.highlight.IsTextHighlight)
                    {
                        hcommandsBar = new TextHilightCommandsBar(this, currentRect);
                        hcommandsBar.Owner = this.mainWindow;
                        hcommandsBar.ShowInTaskbar = false;
                        hcommandsBar.Left = e.GetPosition(this.mainWindow.OverlayLayer).X;
                        hcommandsBar.Top = e.GetPosition(this.mainWindow.OverlayLayer).Y;
                        hcommandsBar.ShowActivated = false;
                        hcommandsBar.Show();
                    }
                    else
                    {
                            this.doAddHighlight(currentRect);
                    }
                                       
                    //**** Britannica:check if search is necessary
                    Point pt = currentRect.TranslatePoint(new Point(0, 0), this.PageImage);
                    // The icon appears when the new highlight covers more than one character of
                    // text.
                    String brString = this.zenrinixDoc.getTextFromRect(this.CurrentPageB1, scrnPosXToDoc(pt.X), scrnPosYToDoc(pt.Y), scrnScaleToDoc(currentRect.Width), scrnScaleToDoc(currentRect.Height));
                    if (brString.Length > 1)
                    this.showBritannicaIcon(true);
                }
                else
                {
                    this.AnnotationsCanvas.Children.Remove(currentRect);
                    this.hidePolarMenuAndKillTimer(this.highlighterPolarMenu, ref this.canvasMouseDownTimer);
                }
            }

            this.hidePolarMenu(this.polarMenu);
            this.hidePolarMenu(this.highlightRectPolarMenu);
            this.hidePolarMenuAndKillTimer(this.notePolarMenu, ref this.canvasMouseDownTimer);

        }

        /// <summary>
        /// Stores the model in the annotation manager and tracks the control among the page's
        /// annotations, where searchBritannica and OnDeleteAnnot look for it.
        /// </summary>
        public void doAddHighlight(HighlightControl hc)
        {
            zenrinixDoc.AnnotMan.addHighlight(hc.highlight);
            this.currentPageAnnots.Add(hc);
        }

        /// <summary>
        /// Removes the control from the canvas only; the model is left as it is.
        /// </summary>
        public void clearHighlightedRect(HighlightControl hc)
        {
               this.AnnotationsCanvas.Children.Remove(hc);
        }
        /// <summary>
        /// Drops the ink menu while it is still opening, once a pressed pointer has moved more than
        /// 4 units from the press.
        /// </summary>
        public void theInkCanves_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mvpt = e.GetPosition(this.mainWindow.OverlayLayer);
                this.hidePolarMenuUponMove(this.inkCanvasPolarMenu, mvpt, this.inkCanvasMouseDownXY, true);
            }
        }
        /// <summary>
        /// Closes the ink menu and disposes any pending hold timer, so a quick press and release
        /// does not open it.
        /// </summary>
        public void theInkCanvas_MouseUp(object sender, MouseEventArgs e)
        {
            this.hidePolarMenuAndKillTimer(this.inkCanvasPolarMenu, ref this.canvasMouseDownTimer);           
        }
        public void theInkCanvas_MouseDown(object sender, MouseEventArgs e)
        {
            // The hold delay is 100 ms, or 600 ms under the pen command.
            int delay = 100;
            if (this.mainWindow.CurrentCommand == MainWindow.PenCommand)
                    {delay = 600;}//give enough time for text selection

            if (this.canvasMouseDownTimer != null)
                this.canvasMouseDownTimer.Dispose();
            this.canvasMouseDownTimer = null;
            this.inkCanvasMouseDownXY = e.GetPosition(this.mainWindow.OverlayLayer);
            this.canvasMouseDownTimer = 
                new System.Threading.Timer
                (new System.Threading.TimerCallback(MouseDownTimer),
                                    this.inkCanvasMouseDownXY, delay, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Touch version of theInkCanvas_MouseDown, with the same delays and the touch point's
        /// overlay position.
        /// </summary>
        public void theInkCanvas_TouchDown(object sender, TouchEventArgs e)
        {
            int delay = 100;
            if (this.mainWindow.CurrentCommand == MainWindow.PenCommand)
            { delay = 600; }//give enough time for text selection

            if (this.canvasMouseDownTimer != null)
                this.canvasMouseDownTimer.Dispose();
            this.canvasMouseDownTimer = null;
            this.inkCanvasMouseDownXY = e.GetTouchPoint(this.mainWindow.OverlayLayer).Position;
            this.canvasMouseDownTimer =
                new System.Threading.Timer
                (new System.Threading.TimerCallback(MouseDownTimer),
                                    this.inkCanvasMouseDownXY, delay, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Opens the browsing menu at the touch point when the touch lifts.
        /// </summary>
        public void my_TouchUp(object sender, TouchEventArgs e)
        {
            showPolarMenu(polarMenu, e.GetTouchPoint(this.mainWindow.OverlayLayer).Position, true);
        }


        /// <summary>
        /// Timer callback on a pool thread; it only posts to the captured UI context, because any
        /// menu it opens belongs to the UI thread.
        /// </summary>
        public void MouseDownTimer(object obj)
        {
            this._context.Post(MouseDownFromTimer, obj);
        }
        /// <summary>
        /// Opens a menu only when the pointer stayed within 3 units of the press, horizontal plus
        /// vertical: moving from (10, 10) to (12, 11) is 3 and opens, while (12, 12) is 4 and
        /// doesn't. The highlighter or pen command picks its menu; with no command, the note menu
        /// opens only over the current note.
        /// </summary>
        public void MouseDownFromTimer(Object obj)
        {
            Point refPT = (Point)obj;
            Point crtPT = Mouse.GetPosition(this.mainWindow.OverlayLayer);

            if (Math.Abs(refPT.X - crtPT.X) + Math.Abs(refPT.Y - crtPT.Y) <= 3.0)
            {
                if (this.mainWindow.CurrentCommand == MainWindow.HighlighCommand)
                    showPolarMenu(this.highlighterPolarMenu, refPT, true);
                else if (this.mainWindow.CurrentCommand == MainWindow.PenCommand)
                    showPolarMenu(this.inkCanvasPolarMenu, refPT, true);
                else if (this.mainWindow.CurrentCommand == null && (this.CurrentNote != null) &&
                          this.CurrentNote.IsMouseOver)
                    showPolarMenu(this.notePolarMenu, refPT, true);
            }

            // The field is cleared without Dispose, since the one-shot timer has already fired.
            this.canvasMouseDownTimer = null;
        }


        /// <summary>
        /// A right press opens the ink menu at once, and the right release closes it.
        /// </summary>
        public void  theInkCanvas_RightMouseDown(object sender, MouseEventArgs e)
        {
            this.showPolarMenu(this.inkCanvasPolarMenu, e.GetPosition(this.mainWindow.OverlayLayer), true);
        }
        public void theInkCanvas_RightMouseUp(object sender, MouseEventArgs e)
        {
            this.hidePolarMenu(this.inkCanvasPolarMenu);
        }
        /// <summary>
        /// A strongly recognized scratch-out runs the pen command with false, sourced from the
        /// toolbar's pen button. Only the top result is checked.
        /// </summary>
        private void theInkCanvas_Gesture(object sender, InkCanvasGestureEventArgs e)
        {                                    
            ReadOnlyCollection<GestureRecognitionResult> gestureResults = e.GetGestureRecognitionResults();
            if (gestureResults[0].RecognitionConfidence == RecognitionConfidence.Strong)
            {
                // Specifies the identified gesture. 
                if (gestureResults[0].ApplicationGesture == ApplicationGesture.ScratchOut)
                {
                    MainWindow.PenCommand.Execute(false, this.mainWindow.TheToolbar.PenBtn);

                }
            }

        }

        /// <summary>
        /// Runs a find from the last result, forward or back by bNext, calls clearHighlightedRects,
        /// and reports NOT_FOUND when there are no rectangles. For a hit on another page it moves
        /// there first; gotoPageNumber resets lastFindResult through prepareForPageChange, so a
        /// clone is kept and restored before the hits are marked and scrolled to.
        /// </summary>
        public void generalFind(bool bNext)
        {
            this.mainWindow.TheFindDlg.CurrentStatus = FindDlg.Status.SEARCHING;
            this.lastFindResult = this.zenrinixDoc.find(this.mainWindow.FindOptions, ref this.lastFindResult, bNext);
            this.clearHighlightedRects();
            if (lastFindResult.rects == null || this.lastFindResult.rects.Count == 0)
            {
                this.mainWindow.TheFindDlg.CurrentStatus = FindDlg.Status.NOT_FOUND;
            }
            else
            {
                if (this.lastFindResult.pageNoB1 != CurrentPageB1)
                {
                    FindResult persistedFoundResult = this.lastFindResult.clone();
                    this.gotoPageNumber(this.lastFindResult.pageNoB1, true);
                    this.lastFindResult = persistedFoundResult;
                }

                this.highlighFindResults(this.lastFindResult);
                this.scrollToFindResult(this.lastFindResult);

                this.mainWindow.TheFindDlg.CurrentStatus = FindDlg.Status.IDLE;
             }
        }

        /// <summary>
        /// Draws each hit rectangle on the ink canvas; a result with no rectangles draws nothing.
        /// </summary>
        public void highlighFindResults(FindResult fr)
        {
            if (fr.rects == null) return;
            foreach (Rect rct in fr.rects)
            {
                this.HighlightRect(rct);
            }
        }

        /// <summary>
        /// Takes the span from the highest top to the lowest bottom of the hits in native units and
        /// scales it by page-image width over native width: hits spanning 100 to 150 on a page 600
        /// units wide shown 1200 wide become 200 to 300.
        /// </summary>
        public void scrollToFindResult(FindResult fr)
        {
            if (fr.rects == null) return;
            int minY = (int.MaxValue);
            int maxY = (int.MinValue);
            foreach (Rect rct in fr.rects)
            {
                if (rct.Top < minY)
                    minY = (int)rct.Top;
                if (rct.Bottom > maxY)
                    maxY = (int)rct.Bottom;
            }
            
            double mult = (this.PageImage.Width / this.WidthInNativeUnits);
            this.makeVisible((int)(minY * mult), (int)(maxY * mult));
        }

        /// <summary>
        /// Scrolls only when the span isn't wholly in view, and then puts the span's top at the top
        /// of the viewport.
        /// </summary>
        public void makeVisible(int minY, int maxY)
        {
            if (minY < this.TheScrollViewer.VerticalOffset ||
                maxY > this.TheScrollViewer.VerticalOffset + this.TheScrollViewer.RenderSize.Height)
                this.TheScrollViewer.ScrollToVerticalOffset(minY);
        }

        /// <summary>
        /// Opens a modal comment dialog at the pointer, pulled back inside the main window's size
        /// and not above or left of 0. Whatever the text box holds when the dialog closes becomes
        /// the highlight's comment. currentRect must be set.
        /// </summary>
        private void OnCommentOnHighlight(object sender, ExecutedRoutedEventArgs e)
        {

            this.hidePolarMenu(this.highlightRectPolarMenu);

            CommentOnHighlight cmntdlg = new CommentOnHighlight();
            cmntdlg.Owner = this.mainWindow;
            cmntdlg.theComment.Text = this.currentRect.highlight.Comment;
            cmntdlg.Top = Mouse.GetPosition(this.TheScrollViewer).Y;
            cmntdlg.Left = Mouse.GetPosition(this.TheScrollViewer).X;

            if (cmntdlg.Top + cmntdlg.RenderSize.Height > mainWindow.RenderSize.Height)
                cmntdlg.Top = mainWindow.RenderSize.Height - cmntdlg.Height;
            if (cmntdlg.Left + cmntdlg.Width > mainWindow.RenderSize.Width)
                cmntdlg.Left = mainWindow.RenderSize.Width - cmntdlg.Width;
            if (cmntdlg.Left < 0)
                cmntdlg.Left = 0;
            if (cmntdlg.Top < 0)
                cmntdlg.Top = 0;
            
            cmntdlg.ShowDialog();
            this.currentRect.highlight.Comment = cmntdlg.theComment.Text;
        }

        private void OnLinkHighlight(object sender, ExecutedRoutedEventArgs e)
        {

            // Modal link editor for the selected highlight; the highlight menu is hidden before
            // the dialog opens.
            LinkDlg ldlg = new LinkDlg(this.zenrinixDoc, this.currentRect, this.currentRect.highlight);
            this.hidePolarMenu(this.highlightRectPolarMenu);
            ldlg.ShowDialog();
        }

        /// <summary>
        /// "expand" maximizes the current note, "minimize" restores it, and any other parameter
        /// toggles it; the note then stops being current either way.
        /// </summary>
        private void OnExpandNote(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.CurrentNote == null) return;

            if (e.Parameter.ToString().Equals("expand"))
            {
                this.CurrentNote.bMaximized = true;
            }
            else if (e.Parameter.ToString().Equals("minimize"))
            {
                this.CurrentNote.bMaximized = false;
            }
            else
            {
                this.CurrentNote.bMaximized = !this.CurrentNote.bMaximized;
            }

            this.CurrentNote = null;
        }

        /// <summary>
        /// The parameter names what to delete. "highlight" removes the selected highlight from the
        /// manager by name, from the page's list and from the canvas, then rechecks the icon;
        /// "note" does the same for the current note and leaves no note current.
        /// </summary>
        private void OnDeleteAnnot(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter.Equals("highlight"))
            {
                if (currentRect == null) return;
                this.zenrinixDoc.AnnotMan.deleteHighlight(this.CurrentPageB1, currentRect.Name);
                this.currentPageAnnots.Remove(currentRect);
                this.AnnotationsCanvas.Children.Remove(currentRect);
                currentRect = null;

                checkAndShowHighlightsForBrSearch();
            }
            else if (e.Parameter.Equals("note"))
            {
                if (this.CurrentNote != null)
                {
                    this.zenrinixDoc.AnnotMan.deleteNote(this.CurrentPageB1, CurrentNote.Name);
                    this.currentPageAnnots.Remove(this.CurrentNote);
                    this.CurrentNote.bMaximized = true;
                    this.AnnotationsCanvas.Children.Remove(this.CurrentNote);
                }
                this.CurrentNote = null;
            }
        }

        /// <summary>
        /// Copies a text highlight's stored words, or for a rectangle the text the document finds
        /// under it; failures are written to the console.
        /// </summary>
        private void OnCopyHighlightText(object sender, ExecutedRoutedEventArgs e)
        {

            try
            {
                if (currentRect.highlight.IsTextHighlight)
                {
                    Clipboard.SetText(currentRect.highlight.TheHighlightedText);
                }
                else
                {
                    Point pt = currentRect.TranslatePoint(new Point(0, 0), this.PageImage);
                    String str = this.zenrinixDoc.getTextFromRect(this.CurrentPageB1, scrnPosXToDoc(pt.X), scrnPosYToDoc(pt.Y), scrnScaleToDoc(currentRect.Width), scrnScaleToDoc(currentRect.Height));
                    Clipboard.SetText(str);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Crops the selection from the page bitmap and copies it as an image; an exception, or a
        /// crop that returns null, leaves the clipboard as it was.
        /// </summary>
        private void OnCopyHighlightImage(object sender, ExecutedRoutedEventArgs e)
        {
            Point pt = currentRect.TranslatePoint(new Point(0 , 0), this.PageImage);

            try
            {
                // The crop is in the bitmap's pixels, which follow its own DPI: an SDF page has two
                // pixels to each device-independent unit.
                BitmapSource pageBmp = (BitmapSource)this.PageImage.Source;
                double pxPerUnit = pageBmp.DpiX / 96.0;
                WriteableBitmap bmp = copyIntoBitmap(pageBmp, 
                    pt.X * pxPerUnit, pt.Y * pxPerUnit, currentRect.Width * pxPerUnit, currentRect.Height * pxPerUnit);
                if (bmp != null)
                    Clipboard.SetData(DataFormats.Bitmap, bmp);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }


        /// <summary>
        /// Crops the rectangle, truncated to whole pixels, copies its pixels, flattens them onto
        /// white by their alpha, and writes them into a new Bgra32 bitmap at the source's DPI. Any
        /// exception returns null.
        /// </summary>
        public static WriteableBitmap copyIntoBitmap(BitmapSource srcBitmap, 
            double xx, double yy, double ww, double hh)
        {
            try
            {
                CroppedBitmap crpB = new CroppedBitmap();
                crpB.BeginInit();
                crpB.Source = srcBitmap;
                crpB.SourceRect = new Int32Rect((int)xx, (int)yy, (int)ww, (int)hh);
                crpB.EndInit();

                Int32Rect rect = new Int32Rect(0, 0, (int)ww, (int)hh);
                // Bits per pixel are rounded up to whole bytes; the loop below and the Bgra32
                // output take 4 bytes per pixel.
                int bytesPerPixel = (crpB.Format.BitsPerPixel + 7) / 8;
                int stride = crpB.PixelWidth * bytesPerPixel;
                int size = stride * crpB.PixelHeight;
                byte[] pixels = new byte[size];

                crpB.CopyPixels(pixels, stride, 0);

                // Each colour channel becomes a·c/255 + (1 − a/255)·255, so a half-transparent
                // black channel (a 128, c 0) becomes about 127. Alpha itself becomes a²/255 + 255
                // − a, which is 191 for a 128.
                for (int i = 0; i < pixels.Length; i += 4)
                {                 
                    pixels[i] = (byte)((pixels[i + 3] / 255.0) * pixels[i] + (1.0 - (pixels[i + 3] / 255.0)) * 255);
                    pixels[i + 1] = (byte)((pixels[i + 3] / 255.0) * pixels[i + 1] + (1.0 - (pixels[i + 3] / 255.0)) * 255);
                    pixels[i + 2] = (byte)((pixels[i + 3] / 255.0) * pixels[i + 2] + (1.0 - (pixels[i + 3] / 255.0)) * 255);
                    pixels[i + 3] = (byte)((pixels[i + 3] / 255.0) * pixels[i + 3] + (1.0 - (pixels[i + 3] / 255.0)) * 255);
                }

                WriteableBitmap wrBitmap = new WriteableBitmap(
                    (int)ww, (int)hh,
                    crpB.DpiX, 
                    crpB.DpiY, 
                    PixelFormats.Bgra32, 
                    BitmapPalettes.WebPalette); 

                // Write the pixel data to the WriteableBitmap.
                wrBitmap.WritePixels(
                    rect,
                    pixels, 
                    stride, 
                    0);
                return wrBitmap;
            }
            catch(Exception ex) 
            {
                return null;
            }
        }
        
        /// <summary>
        /// Decides, for a moving pointer, whether the caller may go ahead, returning true for yes.
        /// A menu that has finished opening, or a move of at most 4 units (horizontal plus
        /// vertical) from the press, returns false. A menu still animating is stopped and hidden
        /// when extraCondition holds, returning true, and otherwise returns false. With no menu
        /// visible it returns true.
        /// </summary>
        private bool hidePolarMenuUponMove(UserControl currentPolarMenu, Point currentPt, Point mouseDnPt, 
                                           bool extraCondition)
        {
            
            if ((currentPolarMenu.Visibility == Visibility.Visible &&
                 this.polarMenuAnimationSB.GetCurrentState(currentPolarMenu) != ClockState.Active) ||
                (Math.Abs(mouseDnPt.X - currentPt.X) + Math.Abs(mouseDnPt.Y - currentPt.Y) <= 4.0))
            {
                return false; //keep existing polar menus visible at all times
            }

            if (extraCondition && currentPolarMenu.Visibility == Visibility.Visible &&
                this.polarMenuAnimationSB.GetCurrentState(currentPolarMenu) == ClockState.Active)
            {
                this.polarMenuAnimationSB.Stop(currentPolarMenu);
                hidePolarMenu(currentPolarMenu);
                return true;
            }

            if (currentPolarMenu.Visibility == Visibility.Visible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hides the menu and disposes the timer passed by reference, so the field it names is
        /// nulled and a timer that hasn't fired yet is cancelled.
        /// </summary>
        private void hidePolarMenuAndKillTimer(UserControl currentPolarMenu, ref System.Threading.Timer timer)
         {
             this.hidePolarMenu(currentPolarMenu);

             if (timer != null)
             {
                 timer.Dispose(); timer = null;
             }
             timer = null;
         }

        private void hidePolarMenu(UserControl currentPolarMenu)
        {
            currentPolarMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes all five menus on any mouse release in the main window.
        /// </summary>
        private void PolarMenus_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.hidePolarMenu(this.polarMenu);
            this.hidePolarMenu(this.highlighterPolarMenu);
            this.hidePolarMenu(this.highlightRectPolarMenu);
            this.hidePolarMenu(this.notePolarMenu);
            this.hidePolarMenu(this.inkCanvasPolarMenu);
        }

        public BitmapSource AntiAliasedBmpSource { get { return _antiAliasedBmpSource; } set { _antiAliasedBmpSource = value; } }
        public SynchronizationContext Context { get { return this._context; } }

        /// <summary>
        /// Builds find results for a page from word hits under the render lock. Any exception
        /// yields a result with null rects, which highlighFindResults and scrollToFindResult skip.
        /// </summary>
        public FindResult fillFindResults(int pgNo, List<DBWordSearchResult> wordsList)
        {
            try
            {
                lock (_zenrinixDocLock)
                {
                    return this.zenrinixDoc.fillFindResults(pgNo, wordsList);
                }
            }
            catch (Exception ex)
            {
                return new FindResult() { rects = null };
            }
        }
        
        }
            }
