/*
 * Shows a PDF bookmark outline as a tree and turns selection into navigation. initContents
 * rebuilds the tree from a first bookmark and stores a page index in each GoTo leaf's Tag. The
 * selection handler sends that index to the container's active page viewer, so setContainer must
 * be called before closing or selecting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using pdftron.Common;
using pdftron.SDF;
using pdftron.PDF;
using pdftron.PDF.Annots;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for TOCDlg.xaml
    /// </summary>
    public partial class TOCDlg : UserControl
    {
        private MainWindow container;
        public TOCDlg()
        {
            InitializeComponent();
        }

        public void setContainer(MainWindow cntr)
        {
            container = cntr;
        }


        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
             
            this.Visibility = Visibility.Hidden;
            container.updatePageView();
        }

        public void clearContents()
        {
            ContentsTree.Items.Clear();
        }

        public void initContents(Bookmark bookmark)
        {
            clearContents();
            addChild(ContentsTree.Items,bookmark);
       }

        /// <summary>
        /// Adds bkmrk and, by recursing on GetNext, all of its following siblings to the
        /// collection, so recursion depth grows with the number of siblings. An invalid bookmark
        /// yields an empty item that is not added.
        /// </summary>
        private TreeViewItem addChild(ItemCollection parentItemCollection,Bookmark bkmrk)
        {
            TreeViewItem child = new TreeViewItem();
            if (bkmrk.IsValid())
            {
                child.Header = bkmrk.GetTitle();
                if (bkmrk.HasChildren())
                {
                    addChild(child.Items, bkmrk.GetFirstChild());
                    // Bookmarks with children get no target, so selecting them navigates nowhere.
                    child.Tag = null;
                }
                else
                {
                    pdftron.PDF.Action action = bkmrk.GetAction();
                    // Only GoTo actions give a page; other leaves keep a null Tag.
                    if (action.GetType() == pdftron.PDF.Action.Type.e_GoTo)
                    {
                        Destination dest = action.GetDest();
                        pdftron.PDF.Page page = dest.GetPage();
                        int pageID = page.GetIndex();
                        child.Tag = pageID;
                    }
                }
                parentItemCollection.Add(child);
                bkmrk = bkmrk.GetNext();
                if (bkmrk.IsValid())
                {
                    addChild(parentItemCollection, bkmrk);
                }
            }
            return child;
        }
        
        private void ContentsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (((TreeView)sender).SelectedItem == null)
                return;
            // A null Tag marks a parent or non-GoTo bookmark, and the selection is ignored.
            if (((TreeViewItem)((TreeView)sender).SelectedItem).Tag == null)
                return;
            int pageNumber =
            (int)((TreeViewItem)((TreeView)sender).SelectedItem).Tag;
            container.ActivePageViewer.gotoPageNumber(pageNumber, true);
        }

    }
}
