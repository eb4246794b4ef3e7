/*
 * Runs the application's main window: the constructor builds the navigation manager, highlighter
 * settings, find options and the library panel, then binds the routed commands and toolbar clicks.
 * On Loaded the LibraryManager is created and its current library opened, or the window closes if
 * there is none. OpenDoc loads a book through ZenrinixDoc, creates one PageViewer on first use and
 * reuses it after, resets the toolbar, thumbnails and contents, and switches to the reader. The
 * library panel and the reader panel are swapped by visibility, and IsDocOpen guards most
 * handlers. On closing, annotations are saved and the book closed before the library is disposed,
 * the PDF SDK terminated and temporary fonts deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ZensaVel.sdfEngine;

namespace ZensaVel
{
    /// <summary>
    /// The main window: the library view and the reader, the toolbar, the side panels and the
    /// overlay layer that the polar menus use. It creates the library at start and saves it on
    /// closing.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Routed commands owned by MainWindow; the constructor binds Highlight, Note, Pen,
        /// Contents and the three group commands to handlers.
        /// </summary>
        public static readonly RoutedCommand HighlighCommand = new RoutedCommand("Highlight", typeof(MainWindow));
        public static readonly RoutedCommand NoteCommand = new RoutedCommand("Note", typeof(MainWindow));
        public static readonly RoutedCommand PenCommand = new RoutedCommand("Pen", typeof(MainWindow));
        public static readonly RoutedCommand DeleteAnnotCommand = new RoutedCommand("DeleteAnnot", typeof(MainWindow));
        public static readonly RoutedCommand CopyHighlightImageCommand = new RoutedCommand("CopyHighlightImage", typeof(MainWindow));
        public static readonly RoutedCommand CopyHighlightTextCommand = new RoutedCommand("CopyHighlightText", typeof(MainWindow));
        public static readonly RoutedCommand LinkHighlightCommand = new RoutedCommand("LinkHighlight", typeof(MainWindow));
        public static readonly RoutedCommand CommentOnHighlightCommand = new RoutedCommand("CommentOnHighlight", typeof(MainWindow));
        public static readonly RoutedCommand ExpandNoteCommand = new RoutedCommand("ExpandNote", typeof(MainWindow));
        public static readonly RoutedCommand FindNextCommand = new RoutedCommand("FindNext", typeof(MainWindow));
        public static readonly RoutedCommand FindPrevCommand = new RoutedCommand("FindPrev", typeof(MainWindow));
        public static readonly RoutedCommand FindInLibraryCommand = new RoutedCommand("FindInLibrary", typeof(MainWindow));
        public static readonly RoutedCommand ContentsCommand = new RoutedCommand("Contents", typeof(MainWindow));
        public static readonly RoutedCommand AddGroupCommand = new RoutedCommand("AddGroup", typeof(MainWindow));
        public static readonly RoutedCommand DeleteGroupCommand = new RoutedCommand("DeleteGroup", typeof(MainWindow));
        public static readonly RoutedCommand RenameGroupCommand = new RoutedCommand("RenameGroup", typeof(MainWindow));

        public delegate void OpenDocCompletedListenerDelegate();
        /// <summary>
        /// Raised once the page that OpenDoc shows has rendered, so a listener added after OpenDoc
        /// returns still hears it.
        /// </summary>
        public event OpenDocCompletedListenerDelegate openDocCompletedEventListeners;

        public NavigationManager navigationManager;
        /// <summary>
        /// Created in Window_Loaded rather than in the constructor, so LibMan is null until the
        /// window has loaded; CanExecuteFindInLib checks for that.
        /// </summary>
        private LibraryManager _libMan;
        private LibraryManagerUI libraryUI;
        /// <summary>
        /// Its mode, brush and colour are public through the CurrentHighlighter properties;
        /// OnHighlight is the only handler here that changes the mode.
        /// </summary>
        private HighlighterToolInfo highlighterToolInfo;
        /// <summary>
        /// HideChildToolbars hides every window in this list, and showLibrary calls it before the
        /// library covers the reader.
        /// </summary>
        private List<Window> _childToolbars = new List<Window>();
        /// <summary>
        /// One find box is reused while it is loaded; once closed, IsLoaded is false and
        /// showFindDlg makes a new one.
        /// </summary>
        private FindDlg _findDlg;
        /// <summary>
        /// Shared by reference with FindDlg and FindDlgLibMode. Values are strings, so flags hold
        /// "True" or "False" from bool.ToString.
        /// </summary>
        private Dictionary<string, string> _findOptions = new Dictionary<string, string>();

        public MainWindow()
        {
            InitializeComponent();

            navigationManager = new NavigationManager(this);
            highlighterToolInfo = new HighlighterToolInfo();
            highlighterToolInfo.HLColor = Colors.Yellow;
            highlighterToolInfo.hlMode = HighlighterToolInfo.HilighterModes.RectHighlighter;
            // findString must exist from the start, since the find CanExecute handlers read its
            // Length without checking the key; an empty value keeps find next, previous and find
            // in library disabled.
            _findOptions["findString"] = "";
            _findOptions["matchCase"] = false.ToString();
            _findOptions["wholeWord"] = false.ToString();
            _findOptions["ignoreDiac"] = true.ToString();
            _findOptions["ignoreHamza"] = true.ToString();

            TheToolbar.TheMainWindow = this;
            TheThumbnailsDlg.setContainer(this);
            TheTOCDlg.setContainer(this);
            // The panel is added now but gets its library only in Window_Loaded, through initLib.
            libraryUI = new LibraryManagerUI();
            ContentGrid.Children.Add(libraryUI);

            CommandBindings.Add(new CommandBinding(HighlighCommand, OnHighlight));
            CommandBindings.Add(new CommandBinding(NoteCommand, OnNote));
            CommandBindings.Add(new CommandBinding(PenCommand, OnPen));
            CommandBindings.Add(new CommandBinding(ContentsCommand, OnContents));
            CommandBindings.Add(new CommandBinding(AddGroupCommand, libraryUI.OnAddGroup));
            CommandBindings.Add(new CommandBinding(DeleteGroupCommand, libraryUI.OnDeleteGroup));
            CommandBindings.Add(new CommandBinding(RenameGroupCommand, libraryUI.OnRenameGroup));
            // The group polar menu sits on the overlay layer, outside LibraryManagerUI, which binds
            // its move commands itself: they are passed on to it, and not back again.
            CommandBindings.Add(new CommandBinding(LibraryManagerUI.MoveGroupUpCommand, OnMoveGroup, CanExecuteMoveGroup));
            CommandBindings.Add(new CommandBinding(LibraryManagerUI.MoveGroupDownCommand, OnMoveGroup, CanExecuteMoveGroup));

            // Plain Click handlers rather than commands; each one that works on the book checks
            // IsDocOpen itself.
            TheToolbar.LibraryBtn.Click += LibraryBtn_Click;
            TheToolbar.BookmarksBtn.Click += BookmarksBtn_Click;
            TheToolbar.FindBtn.Click += FindBtn_Click;
            TheToolbar.ZoomBtn.Click += ZoomBtn_Click;
            TheToolbar.NavBackBtn.Click += NavBackBtn_Click;
            TheToolbar.PrevPageBtn.Click += PrevPageBtn_Click;
            TheToolbar.NextPageBtn.Click += NextPageBtn_Click;
        }

        #region state read by the other parts
        public LibraryManager LibMan { get { return _libMan; } }
        /// <summary>
        /// Null until the first OpenDoc; after that the same viewer is kept and only its document
        /// changes.
        /// </summary>
        public PageViewer ActivePageViewer { get; set; }
        /// <summary>
        /// The active tool (HighlighCommand, NoteCommand or PenCommand), or null; endPen clears it
        /// only when it is the pen.
        /// </summary>
        public RoutedCommand CurrentCommand { get; set; }
        public List<Window> ChildToolbars { get { return _childToolbars; } }
        public FindDlg TheFindDlg { get { return _findDlg; } }
        public Dictionary<string, string> FindOptions { get { return _findOptions; } }
        public HighlighterToolInfo.HilighterModes CurrentHighlighterMode { get { return highlighterToolInfo.hlMode; } }
        public Brush CurrentHighlighterBrush { get { return highlighterToolInfo.hlBrush; } }
        public Color CurrentHighlighterColor { get { return highlighterToolInfo.HLColor; } }

        public bool IsLibraryShowing()
        {
            // Only Visible counts; showReader sets the panel to Collapsed.
            return libraryUI.Visibility == Visibility.Visible;
        }
        #endregion

        #region start and close
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _libMan = new LibraryManager();
            // LibraryManager has shown why the library could not be opened.
            if (LibMan.CurrentLib == null)
            {
                Close();
                return;
            }
            // The library is opened before initLib hands it to the panel.
            LibMan.CurrentLib.Open();
            libraryUI.initLib(LibMan.CurrentLib);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (IsDocOpen)
            {
                // Annotations are saved while the document is still open, before closeDoc.
                ActivePageViewer.saveAnnotations();
                // Nothing may still draw with the PDF SDK when it ends below.
                ActivePageViewer.closeDoc();
            }
            TheThumbnailsDlg.clearContents();
            if (LibMan.CurrentLib != null)
            {
                // The library's status is written while it is still live, then it is disposed.
                LibMan.CurrentLib.updateCurrentStatus();
                LibMan.CurrentLib.Dispose();
            }
            // Comes after closeDoc and clearing the thumbnails, so the PDF SDK ends last among the
            // book's users.
            ZenrinixPDFDoc.Terminate();
            // The font installer is static and may be unset, for example when no book set one up;
            // only then is the delete skipped.
            if (SDFDocument.fontInstaller != null)
                SDFDocument.fontInstaller.deleteTempFonts();
        }

        /// <summary>
        /// A window at least as wide as tall has the toolbar upright on the right, else flat at the
        /// bottom; the options windows of the toolbar buttons open accordingly.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (RenderSize.Width >= RenderSize.Height)
            {
                // For example, 1280 by 800 docks the toolbar upright on the right; a square window
                // counts the same. The library panel always takes the other orientation to the
                // toolbar.
                DockPanel.SetDock(TheToolbar, Dock.Right);
                TheToolbar.setVertical();
                libraryUI.setHorizontal();
            }
            else
            {
                DockPanel.SetDock(TheToolbar, Dock.Bottom);
                TheToolbar.setHorizontal();
                libraryUI.setVertical();
            }
        }
        #endregion

        #region library and reader
        /// <summary>
        /// Opens a book in the reader at page pageNoB1, or at the page it was last viewed at for a
        /// value below 1.
        /// </summary>
        public void OpenDoc(string filePathAndName, bool addToNavHistory, int pageNoB1)
        {
            // A null result returns at once, leaving the open book, viewer and toolbar as they
            // were.
            ZenrinixDoc doc = ZenrinixDoc.getTheRightZenrinixDoc(filePathAndName);
            if (doc == null)
                return;
            // The open book is saved first, so that reopening it reads its latest annotations.
            if (IsDocOpen)
                ActivePageViewer.saveAnnotations();
            doc.openForPageDisplay(filePathAndName);
            // A value of 0 or below, such as OpenDialogResult.OPEN_AND_RETURN, keeps the page the
            // document already holds as LastViewedPageNoB1.
            if (pageNoB1 > 0)
                doc.LastViewedPageNoB1 = pageNoB1;

            // The viewer and its scroll viewer are made and added to displayGrid only once; a
            // second OpenDoc reuses both.
            if (ActivePageViewer == null)
            {
                ActivePageViewer = new PageViewer(this, "ThePageViewer");
                displayGrid.Children.Add(ActivePageViewer.TheScrollViewer);
            }
            TheToolbar.resetButtons();
            TheThumbnailsDlg.clearContents();
            TheTOCDlg.clearContents();
            TheToolbar.PagesCB.Items.Clear();
            // Item i-1 holds page i, which PagesCB_SelectionChanged relies on when it adds 1 to
            // the index. A 12-page book gives items 1 to 12 and the text "/ 12".
            for (int i = 1; i <= doc.NPages; i++)
                TheToolbar.PagesCB.Items.Add(i);
            TheToolbar.NPagesField.Text = "/ " + doc.NPages;

            // Shown without redrawing the old page; documentPageChanged below renders the new
            // book, and the layout showReader forces gives the reader panel its size first.
            showReader(false);
            // Subscribed before rendering starts so the first render is heard;
            // OnOpenedPageRendered removes itself, so later page renders do not raise
            // openDocCompletedEventListeners.
            ActivePageViewer.renderPageCompletedEventListeners += OnOpenedPageRendered;
            // Set before the page is shown; NavBackBtn_Click passes false when it reopens a book
            // from the history.
            ActivePageViewer.AddToNavHistory = addToNavHistory;
            ActivePageViewer.setZenrinixDoc(doc);
            ActivePageViewer.documentPageChanged(true);

            // Thumbnails are built for every book, but contents only for PDF books, from their
            // bookmarks; other books keep the contents panel cleared above.
            TheThumbnailsDlg.initContents(doc);
            if (doc is ZenrinixPDFDoc)
                TheTOCDlg.initContents(((ZenrinixPDFDoc)doc).getFirstBookmark());
        }

        private void OnOpenedPageRendered()
        {
            // Unsubscribed first, so the event fires once for each OpenDoc.
            ActivePageViewer.renderPageCompletedEventListeners -= OnOpenedPageRendered;
            // Null when nothing listens.
            if (openDocCompletedEventListeners != null)
                openDocCompletedEventListeners();
        }

        /// <summary>
        /// Shows the reader in place of the library. Coming back from the library, the page is shown
        /// again (gotoPageNumber does that while the library is up).
        /// </summary>
        private void showReader(bool bShowPageAgain)
        {
            if (bShowPageAgain)
                ActivePageViewer.gotoPageNumber(ActivePageViewer.CurrentPageB1, false);
            libraryUI.Visibility = Visibility.Collapsed;
            ReaderPanel.Visibility = Visibility.Visible;
            // Forces layout now, so the reader panel has its size before OpenDoc goes on to render
            // the page.
            UpdateLayout();
        }

        private void showLibrary()
        {
            HideChildToolbars();
            // The Britannica icon is hidden while the library covers the page.
            if (IsDocOpen)
                ActivePageViewer.showBritannicaIcon(false);
            ReaderPanel.Visibility = Visibility.Collapsed;
            libraryUI.Visibility = Visibility.Visible;
        }

        public bool IsDocOpen
        {
            // Both are needed: the viewer exists from the first OpenDoc on, but its document can
            // still be null.
            get { return ActivePageViewer != null && ActivePageViewer.zenrinixDoc != null; }
        }

        /// <summary>
        /// Side panels closed with Visibility.Hidden give their room back, and the page is fitted
        /// again to the reading area.
        /// </summary>
        public void updatePageView()
        {
            foreach (UIElement panel in new UIElement[] { TheTOCDlg, TheThumbnailsDlg, TheBritannicaDlg })
            {
                // Only Hidden panels change; Visible and Collapsed ones are left as they are.
                if (panel.Visibility == Visibility.Hidden)
                    panel.Visibility = Visibility.Collapsed;
            }
            UpdateLayout();
            // The page is refitted only when the reader is showing, with the zoom button's current
            // state; a null IsChecked counts as off.
            if (IsDocOpen && !IsLibraryShowing())
                ActivePageViewer.ToggleZoom(TheToolbar.ZoomBtn.IsChecked == true);
        }

        private bool IsFromLibraryUI(object source)
        {
            // A source that is not a Visual counts as outside the library panel.
            Visual visual = source as Visual;
            return visual != null && libraryUI.IsAncestorOf(visual);
        }

        private void OnMoveGroup(object sender, ExecutedRoutedEventArgs e)
        {
            // Executing on libraryUI routes the command up from it. If nothing inside handles it,
            // it bubbles back here with a source inside the panel, and this check ends the loop
            // instead of re-executing it.
            if (!IsFromLibraryUI(e.OriginalSource))
                ((RoutedCommand)e.Command).Execute(e.Parameter, libraryUI);
        }

        private void CanExecuteMoveGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            // For commands from inside the panel CanExecute is left unset, so it stays false.
            if (!IsFromLibraryUI(e.OriginalSource))
                e.CanExecute = ((RoutedCommand)e.Command).CanExecute(e.Parameter, libraryUI);
        }

        public void HideChildToolbars()
        {
            foreach (Window toolbar in ChildToolbars)
                toolbar.Hide();
        }
        #endregion

        #region toolbar
        private void LibraryBtn_Click(object sender, RoutedEventArgs e)
        {
            // With the library up and no book open, the click does nothing; with a book open, the
            // page is redrawn as the reader returns.
            if (!IsLibraryShowing())
                showLibrary();
            else if (IsDocOpen)
                showReader(true);
        }

        public void PagesCB_SelectionChanged(ComboBox pagesCB)
        {
            // Index 0 is page 1. The index is -1 after OpenDoc clears the items, and that change
            // is ignored.
            if (pagesCB.SelectedIndex >= 0 && IsDocOpen)
                ActivePageViewer.gotoPageNumber(pagesCB.SelectedIndex + 1, true);
        }

        private void PrevPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsDocOpen)
                ActivePageViewer.gotoPageNumber(ActivePageViewer.CurrentPageB1 - 1, true);
        }

        private void NextPageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsDocOpen)
                ActivePageViewer.gotoPageNumber(ActivePageViewer.CurrentPageB1 + 1, true);
        }

        private void NavBackBtn_Click(object sender, RoutedEventArgs e)
        {
            // Null when there is no record to go back to; the click then does nothing.
            NavigationHistoryRecord record = navigationManager.getBackRecord();
            if (record == null)
                return;
            // string.Equals is ordinal, so the same path written with other letter case counts as
            // another book and is reopened.
            if (!IsDocOpen || !ActivePageViewer.zenrinixDoc.FilePathAndName.Equals(record.filePathAndName))
            {
                // false keeps the return trip out of the navigation history, and the record's page
                // is opened.
                OpenDoc(record.filePathAndName, false, record.pageNumber);
                return;
            }
            ActivePageViewer.gotoPageNumber(record.pageNumber, false);
            // Covers the case where the library was showing when the button was pressed.
            showReader(false);
        }

        private void ZoomBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsDocOpen)
                ActivePageViewer.ToggleZoom(TheToolbar.ZoomBtn.IsChecked == true);
        }

        private void FindBtn_Click(object sender, RoutedEventArgs e)
        {
            // null keeps the last find string in FindOptions.
            showFindDlg(null);
        }

        /// <summary>
        /// Adds a bookmark for the current page, or removes the one it has; bookmarks are saved
        /// with the annotations.
        /// </summary>
        private void BookmarksBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDocOpen)
                return;
            List<BookmarkItem> bookmarks = ActivePageViewer.zenrinixDoc.Bookmarks;
            int pageNoB1 = ActivePageViewer.CurrentPageB1;
            // Only the first bookmark on the page is removed; for page 7 a new one is titled "Page
            // 7".
            BookmarkItem bookmark = bookmarks.Find(b => b.pgIndexB1 == pageNoB1);
            if (bookmark != null)
                bookmarks.Remove(bookmark);
            else
                bookmarks.Add(new BookmarkItem(pageNoB1, "Page " + pageNoB1));
        }
        #endregion

        #region find
        /// <summary>
        /// Opens the find box on the open book, with text (when given) as the string to find.
        /// </summary>
        public void showFindDlg(string text)
        {
            if (text != null)
                FindOptions["findString"] = text.Trim();
            if (_findDlg == null || !_findDlg.IsLoaded)
            {
                _findDlg = new FindDlg(this, FindOptions);
                _findDlg.Owner = this;
                _findDlg.ShowInTaskbar = false;
                // Only a new box starts IDLE; an open box keeps its status and only its text box
                // takes the new text.
                _findDlg.CurrentStatus = FindDlg.Status.IDLE;
            }
            else if (text != null)
            {
                _findDlg.FindTextBox.Text = text;
            }
            _findDlg.Show();
            // Show alone leaves a box that is already open where it is; Activate brings it to the
            // front.
            _findDlg.Activate();
        }

        public void showFindDlgLibMode()
        {
            // A new box is made on each call, sharing the same FindOptions dictionary.
            FindDlgLibMode dlg = new FindDlgLibMode(this, FindOptions);
            dlg.Owner = this;
            dlg.Show();
        }

        public void OnFindNext(object sender, ExecutedRoutedEventArgs e)
        {
            // No IsDocOpen check here; the command is enabled only when CanExecuteFindNext allows
            // it. true searches forward.
            ActivePageViewer.generalFind(true);
        }

        public void OnFindPrev(object sender, ExecutedRoutedEventArgs e)
        {
            ActivePageViewer.generalFind(false);
        }

        public void CanExecuteFindNext(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs both an open book and a non-empty find string; with "" the command is
            // disabled.
            e.CanExecute = IsDocOpen && FindOptions["findString"].Length > 0;
        }

        public void CanExecuteFindPrev(object sender, CanExecuteRoutedEventArgs e)
        {
            // Find previous is enabled on the same terms as find next.
            CanExecuteFindNext(sender, e);
        }

        public void CanExecuteFindInLib(object sender, CanExecuteRoutedEventArgs e)
        {
            // Searching the library needs a loaded library, not an open book.
            e.CanExecute = LibMan != null && LibMan.CurrentLib != null && FindOptions["findString"].Length > 0;
        }
        #endregion

        #region tools
        /// <summary>
        /// Makes the highlighter the current tool, in the mode the parameter names
        /// ("TextHighlighter" or "RectHighlighter"; none keeps the mode). When the text selection
        /// bar is open, its selection becomes the highlight instead.
        /// </summary>
        public void OnHighlight(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsDocOpen)
                return;
            TextHilightCommandsBar textBar = ActivePageViewer.textHighlightCommandsBar;
            // When the text bar is open, its selection is added as the highlight and the tool and
            // mode stay as they were.
            if (textBar != null && textBar.IsVisible)
            {
                textBar.CloseAndAddHighlight();
                return;
            }
            HighlighterToolInfo.HilighterModes mode;
            // Enum.TryParse is case-sensitive here, so "texthighlighter" or an unknown value keeps
            // the current mode.
            if (e.Parameter != null && Enum.TryParse(e.Parameter.ToString(), out mode))
                highlighterToolInfo.hlMode = mode;
            // The pen is turned off so the ink canvas no longer sits above the page taking input.
            endPen();
            CurrentCommand = HighlighCommand;
        }

        private void OnNote(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsDocOpen)
                return;
            endPen();
            CurrentCommand = NoteCommand;
        }

        /// <summary>
        /// A false parameter ends pen mode; any other starts it. The ink canvas takes input while
        /// the pen is on.
        /// </summary>
        private void OnPen(object sender, ExecutedRoutedEventArgs e)
        {
            // Convert.ToString gives "" for null and "False" for a bool false. So a null parameter
            // turns the pen on, false or "False" turns it off, and "false" in lower case turns it
            // on, since Equals is ordinal.
            bool bPenOn = !false.ToString().Equals(Convert.ToString(e.Parameter));
            // With no book open, the pen is ended as well.
            if (!bPenOn || !IsDocOpen)
            {
                endPen();
                return;
            }
            CurrentCommand = PenCommand;
            ActivePageViewer.TheInkCanvas.EditingMode = InkCanvasEditingMode.InkAndGesture;
            ActivePageViewer.BringInkCanvasToTop();
            // Keeps the toolbar button in step when the command came from somewhere other than the
            // button.
            TheToolbar.PenBtn.IsChecked = true;
        }

        private void endPen()
        {
            // Only the pen is cleared; a highlight or note tool stays current.
            if (CurrentCommand == PenCommand)
                CurrentCommand = null;
            // Null before the first book is opened.
            if (ActivePageViewer != null)
            {
                ActivePageViewer.TheInkCanvas.EditingMode = InkCanvasEditingMode.None;
                ActivePageViewer.SendInkCanvasToBack();
            }
            TheToolbar.PenBtn.IsChecked = false;
        }

        /// <summary>
        /// Shows the contents ("contents") or the page thumbnails ("thumbnails") beside the page.
        /// </summary>
        public void OnContents(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsDocOpen)
                return;
            // string.Equals is false for a parameter that is not a string, so null or any other
            // value shows the contents. Neither branch hides the other panel, so both may end up
            // visible.
            if ("thumbnails".Equals(e.Parameter))
                TheThumbnailsDlg.Visibility = Visibility.Visible;
            else
                TheTOCDlg.Visibility = Visibility.Visible;
            // Refits the page to the reading area the panel has narrowed.
            updatePageView();
        }
        #endregion
    }
}
