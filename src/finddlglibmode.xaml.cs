/*
 * Searches the current library for text and shows the hits as a tree of groups, books and pages,
 * then opens a chosen page with its matching words highlighted. The options dictionary comes from
 * the caller and is written on each search, so the last settings stay in it. A search runs through
 * the FindInLibrary command bound here; the go-to button and a page double-click open or reuse the
 * document and register a listener that removes itself and highlights once the document opens or
 * the page renders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZensaVel {
    /// <summary>
    /// Interaction logic for FindDlgLibMode.xaml
    /// </summary>
    public partial class FindDlgLibMode : Window
    {
        /// <summary>
        /// Scope codes passed to the library's find call, chosen from the three radio buttons.
        /// </summary>
        const int searchByBook = 1;
        const int searchByGroup = 2;
        const int searchByLibrary = 3;

        Dictionary<string, string> findOptions;
        MainWindow mainWindow;
        MainWindow.OpenDocCompletedListenerDelegate openDocCompletedListener;
        PageViewer.RenderPageCompletedListenerDelegate renderPageCompletedListener;
        /// <summary>
        /// Page number and matched words of the last chosen hit, kept for the completion listeners
        /// that highlight it.
        /// </summary>
        int pgNo;
        List<DBWordSearchResult> wordsList;
        public FindDlgLibMode(MainWindow mw, Dictionary<string, string> fo)
        {
            InitializeComponent();
            mainWindow = mw;
            findOptions = fo;
            // The search runs through the command, so the main window's CanExecuteFindInLib
            // decides when it can run.
            CommandBindings.Add(new CommandBinding(MainWindow.FindInLibraryCommand, OnFindInLib, mainWindow.CanExecuteFindInLib));
            if (mw.IsLibraryShowing()) {
                this.AllBooksRB.IsChecked = true;
            }
            if (findOptions.ContainsKey("findString")) {
                this.FindTextBox.Text = findOptions["findString"];
            }
            if (findOptions.ContainsKey("wholeWord")) {
                // Options are stored as bool.ToString text, so only "True" checks the box.
                this.WholeWordCB.IsChecked = findOptions["wholeWord"].Equals(true.ToString());
            }
            if (findOptions.ContainsKey("ConsecutiveWords"))
            {
                this.ConsecutiveWordsCB.IsChecked = findOptions["ConsecutiveWords"].Equals(true.ToString());
            }
            this.FindTextBox.Focus();
            // Each listener is created once so the same instance can be added to and later removed
            // from the main window's and viewer's events.
            openDocCompletedListener = new MainWindow.OpenDocCompletedListenerDelegate(this.OpenDocCompleted);
            renderPageCompletedListener = new PageViewer.RenderPageCompletedListenerDelegate(this.pageRenderCompleted);
        }

        public void OnFindInLib(object sender, ExecutedRoutedEventArgs e)
        {
            FindDlgLibMode window = (FindDlgLibMode)sender;
            int searchType;
            if (window.SelectedBookRB.IsChecked == true)
            {
                searchType = searchByBook;
            }
            else if (window.GroupBooksRB.IsChecked == true)
            {
                searchType = searchByGroup;
            }
            else
            {
                searchType = searchByLibrary;
            }

            LibraryInfo currentLib = mainWindow.LibMan.CurrentLib;
            // IsChecked is a nullable bool; its ToString gives "True" or "False", matching the
            // comparisons in the constructor.
            findOptions["wholeWord"] = WholeWordCB.IsChecked.ToString();
            findOptions["ConsecutiveWords"] = ConsecutiveWordsCB.IsChecked.ToString();
            findOptions["ignoreDiac"] = true.ToString();
            findOptions["ignoreHamza"] = true.ToString();
            findOptions["findString"] = FindTextBox.Text.Trim();

            // The result maps each book name to a table from page-number text to that page's
            // PageSearchResult, which GotoBtn_Click reads back from the node's Tag.
            Hashtable findResults = currentLib.find(window.FindTextBox.Text.Trim(), findOptions, searchType);

            ResultsTree.Items.Clear();

            Hashtable groupTreeMapping = new Hashtable();
            // A library-wide search gets one node per group; narrower searches get only the
            // current group's node.
            if (searchType == searchByLibrary)
            {
                foreach (BooksGroupInfo bg in currentLib.Groups)
                {
                    TreeViewItem groupTreeViewItem = new TreeViewItem();
                    groupTreeViewItem.Header = bg.GroupName;
                    groupTreeMapping.Add(bg.ID, groupTreeViewItem);
                    ResultsTree.Items.Add(groupTreeViewItem);
                }
            }
            else
            {
                TreeViewItem groupTreeViewItem = new TreeViewItem();
                BooksGroupInfo bg = currentLib.CurrentGroup;
                groupTreeViewItem.Header = bg.GroupName;
                groupTreeMapping.Add(bg.ID, groupTreeViewItem);
                ResultsTree.Items.Add(groupTreeViewItem);
            }

            foreach (string bookName in findResults.Keys)
            {
                TreeViewItem firstLevelTreeViewItem = new TreeViewItem();
                firstLevelTreeViewItem.Header = bookName;
                BookInfo bookInfo = currentLib.getBookInfoFromName(bookName);
                // Books the library can't resolve by name are left out of the tree.
                if (bookInfo != null)
                {
                    ((TreeViewItem)groupTreeMapping[bookInfo.ParentGroup.ID]).Items.Add(firstLevelTreeViewItem);
                    Hashtable pageResults = (Hashtable)findResults[bookName];

                    foreach (string pageNumber in pageResults.Keys)
                    {
                        TreeViewItem pageTreeViewItem = new TreeViewItem();
                        pageTreeViewItem.MouseDoubleClick += new MouseButtonEventHandler(this.PageTreeViewItem_MouseDoubleClick);
                        pageTreeViewItem.Header = "Page " + pageNumber;
                        pageTreeViewItem.Tag = pageResults[pageNumber];
                        int pNo = int.Parse(pageNumber);
                        int i;
                        // Insertion by page number: scanning from the end, the new node goes after
                        // the first node with a smaller number. Example: with pages 3 and 10, page
                        // 7 is not above 10 but is above 3, so it goes at index 1, giving 3, 7,
                        // 10.
                        for (i = firstLevelTreeViewItem.Items.Count - 1; i >= 0; i--)
                        {
                            TreeViewItem ch = (TreeViewItem)firstLevelTreeViewItem.Items[i];
                            // Substring(5) strips the "Page " prefix to recover the number.
                            if (pNo > int.Parse(ch.Header.ToString().Substring(5)))
                            {
                                firstLevelTreeViewItem.Items.Insert(i + 1, pageTreeViewItem);
                                break;
                            }
                        }

                        // No smaller page was found, so the node goes first.
                        if (i == -1)
                            firstLevelTreeViewItem.Items.Insert(0, pageTreeViewItem);
                    }
                }
            }

            // Walking backwards lets empty group nodes be removed without shifting the ones still
            // to visit; groups with hits are expanded.
            for (int i = ResultsTree.Items.Count - 1; i >= 0; i--)
            {
                if (((TreeViewItem)ResultsTree.Items[i]).HasItems == false)
                {
                    ResultsTree.Items.Remove(ResultsTree.Items[i]);
                }
                else
                {
                    ((TreeViewItem)ResultsTree.Items[i]).IsExpanded = true;
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Brings the owner window back to the front when this dialog closes.
            this.Owner.Activate();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GotoBtn_Click(object sender, RoutedEventArgs e) {
            string bookName;

            TreeViewItem pageTreeViewItem = (TreeViewItem)ResultsTree.SelectedItem;

            if (pageTreeViewItem == null)
                return;

            // Only a page node can be opened: nodes with children are groups or books, and a
            // top-level node has the tree itself as parent.
            if (pageTreeViewItem.HasItems == true)
                return;

            if (pageTreeViewItem.Parent.GetType().Equals(typeof(TreeView)))
                return;
            TreeViewItem bookTreeViewItem = (TreeViewItem)pageTreeViewItem.Parent;
            bookName = bookTreeViewItem.Header.ToString();

            BookInfo bi = mainWindow.LibMan.CurrentLib.getBookInfoFromName(bookName);
            string FilePathAndName = bi.FilePathAndName;

            try {
                // Old highlights are cleared before moving to the new hit.
                if (mainWindow.ActivePageViewer != null) {
                    mainWindow.ActivePageViewer.clearHighlightedRects();
                }
                pgNo = int.Parse(((PageSearchResult)pageTreeViewItem.Tag).pageNo);
                // A missing or different document is opened at the page and highlighted once
                // opening completes; the same document just moves to the page and highlights after
                // it renders.
                if (mainWindow.ActivePageViewer == null || mainWindow.ActivePageViewer.zenrinixDoc == null || !mainWindow.ActivePageViewer.zenrinixDoc.FilePathAndName.Equals(FilePathAndName)) {
                    mainWindow.OpenDoc(FilePathAndName, true, pgNo);
                    mainWindow.openDocCompletedEventListeners += openDocCompletedListener;
                } else {
                    mainWindow.ActivePageViewer.gotoPageNumber(pgNo, true);
                    mainWindow.ActivePageViewer.renderPageCompletedEventListeners += renderPageCompletedListener;
                }
                mainWindow.LibMan.CurrentLib.SelectedBook = bi;
                // The words are stored for the completion listener, which reads them together with
                // pgNo.
                wordsList = ((PageSearchResult)pageTreeViewItem.Tag).wordsList;
            } catch (Exception exc) {
                MessageBox.Show(exc.Message);
            }
        }

        void PageTreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs the go-to logic on the current selection; that handler does not use its
            // arguments.
            GotoBtn_Click(null,null);
        }

        private void ResultsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only a leaf node, which is a page hit, enables the go-to button.
            TreeViewItem pageTreeViewItem = (TreeViewItem)ResultsTree.SelectedItem;
            if ((pageTreeViewItem != null) && (!pageTreeViewItem.HasItems))
                GotoBtn.IsEnabled= true;
            else
                GotoBtn.IsEnabled = false;
        }

        private void FindTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text;
            text = ((TextBox)sender).Text; 
            text = text.Trim();
            // Keeps the stored search text in step with the box, trimmed, as the user types.
            findOptions["findString"] = text;
        }
        public void OpenDocCompleted() {
            // The listener removes itself first, so it fires only once for each go-to.
            mainWindow.openDocCompletedEventListeners -= openDocCompletedListener;
            FindResult findResult = mainWindow.ActivePageViewer.fillFindResults(pgNo, wordsList);
            mainWindow.ActivePageViewer.highlighFindResults(findResult);
        }

        public void pageRenderCompleted() {
            // As in OpenDocCompleted, removing itself first makes the listener run once per page
            // move.
            mainWindow.ActivePageViewer.renderPageCompletedEventListeners -= renderPageCompletedListener;
            FindResult findResult = mainWindow.ActivePageViewer.fillFindResults(pgNo, wordsList);
            mainWindow.ActivePageViewer.highlighFindResults(findResult);
        }
    }
}
