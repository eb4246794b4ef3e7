/*
 * Shows a library's book groups as vertical tabs, one per group with a PileControl of its books,
 * followed by a last "(+) Add" tab that is not a group. initLib builds the tabs from a
 * LibraryInfo. After that, the commands and handlers move tabs and the library's group list
 * together, so a tab's index is used directly as an index into Groups. Groups are reordered by
 * commands or by dragging a tab handle, which draws a GroupTabAdorner on the adorner layer found
 * when BooksPileGrid loads; books dragged from a pile and dropped on a tab change group. Holding
 * the mouse still on a group tab for 500 ms opens a polar context menu in the main window's
 * overlay layer, while pressing and releasing on the Add tab adds a group.
 */
using System;
using System.Collections.Generic;


#region using directives
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ZensaVel.Sources.Dialogs;
#endregion

namespace ZensaVel
{
    public partial class LibraryManagerUI : UserControl
    {
        /// <summary>
        /// Routed commands bound in the constructor to OnMoveGroupUp and OnMoveGroupDown; both use
        /// CanExecuteGroupCommand.
        /// </summary>
        public static readonly RoutedCommand MoveGroupUpCommand = new RoutedCommand("MoveGroupUp", typeof(LibraryManagerUI));
        public static readonly RoutedCommand MoveGroupDownCommand = new RoutedCommand("MoveGroupDown", typeof(LibraryManagerUI));
        /// <summary>
        /// Adorner layer above BooksPileGrid, set in BooksPileGrid_Loaded; it stays null until that
        /// grid has loaded, and book and group drag adorners are added to and removed from it.
        /// </summary>
        private AdornerLayer dragAdorenerLayer;
        
        
        /// <summary>
        /// Adorner of the group tab being dragged; it is created in TabHandleBorder_MouseMove and
        /// removed by TabHandleBorder_QueryContinueDrag or BooksPileGrid_Drop.
        /// </summary>
        private GroupTabAdorner groupAdorner;
        private LibraryInfo _currentLibrary;

        /// <summary>
        /// Payload put on the drag data under DataFormats.Serializable while a group tab is
        /// dragged; the drag-over and drop handlers tell it apart from a PileControl.DragInfoStruct
        /// by its exact type.
        /// </summary>
        private struct GroupDragInfo
        {
            public GroupTabAdorner groupAdorner;
            public BooksGroupInfo Group;
            /// <summary>
            /// Index of the dragged group in the library's Groups, which is also its tab index;
            /// TabHandle_Drop removes the tab at this index.
            /// </summary>
            public int draggedIndex;
            /// <summary>
            /// Offset from the mouse to the tab handle's top-left corner in main window
            /// coordinates; it is added to later mouse positions so the grab point stays under the
            /// cursor.
            /// </summary>
            public Point dragDxDy;
            public Point groupTabXY;
        }

        /// <summary>
        /// Needs Application.Current.MainWindow to exist and be a MainWindow, because its mouse-ups
        /// are hooked and the polar menu is placed in its OverlayLayer.
        /// </summary>
        public LibraryManagerUI()
        {
            InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(
                    MoveGroupUpCommand, OnMoveGroupUp, CanExecuteGroupCommand));

            this.CommandBindings.Add(new CommandBinding(
                    MoveGroupDownCommand, OnMoveGroupDown, CanExecuteGroupCommand));
            dragAdorenerLayer = null;
            mouseDownTimer = null;

            // The polar menu storyboard is looked up by key in a XAML resource dictionary loaded
            // from a relative URI; the Completed subscription on the next lines needs that lookup
            // to succeed.
            ResourceDictionary D1PolarTemplates = new ResourceDictionary();
            D1PolarTemplates.Source = new Uri("/sources/PolarMenus/D1PolarMenuTemplates.xaml", UriKind.Relative);

            polarMenuAnimationSB = D1PolarTemplates["ShowPolarMenu"] as Storyboard;
            polarMenuAnimationSB.Completed += new EventHandler(polarMenuAnimationSB_Completed);

            // Captured here, on the thread building the control, so MouseDownTimer can post back
            // to it from the timer's thread-pool thread.
            _context = SynchronizationContext.Current;

            groupsPolarMenu = new BooksGroupPolarContextMenu();
            // A mouse release anywhere in the main window hides the polar menu, so the menu closes
            // when the press that opened it ends.
            Application.Current.MainWindow.MouseUp += new MouseButtonEventHandler(PolarMenuCanvas_MouseUp);
            // The menu starts hidden; MouseDownFromTimer later positions it in window coordinates
            // with Canvas.SetLeft and Canvas.SetTop.
            groupsPolarMenu.Visibility = Visibility.Hidden;

            ((MainWindow)(Application.Current.MainWindow)).OverlayLayer.Children.Add(groupsPolarMenu); 
            bAddGroupEvent = false;
        }
        private Point clickXY;
        /// <summary>
        /// True from a press on the Add tab until its release; while set, it also stops
        /// TabHandleBorder_MouseMove from starting a group drag.
        /// </summary>
        private bool bAddGroupEvent;
        /// <summary>
        /// One-shot timer started on each press of a group tab; the earlier timer is disposed
        /// first, so only the latest press can open the menu.
        /// </summary>
        private Timer mouseDownTimer = null;
        private SynchronizationContext _context;
        private BooksGroupPolarContextMenu groupsPolarMenu;
        private Storyboard polarMenuAnimationSB;
        
        /// <summary>
        /// Builds one tab per group in Groups order and then appends the Add tab, so a group's tab
        /// index equals its index in Groups. Groups must hold at least one group, because Groups[0]
        /// is read without a check.
        /// </summary>
        public void initLib(LibraryInfo curLib)
        {
            _currentLibrary = curLib;

            // The first-time instructions are hidden only when the first group already has books.
            if (_currentLibrary.Groups[0].BooksInfo.Count > 0)
                FirtTimeInstructions.Visibility = Visibility.Hidden;

            foreach (BooksGroupInfo bookGroup in _currentLibrary.Groups)
            {
                // Appends with bBeforeLast false, because the Add tab has not been added yet.
                AddGroup(bookGroup, false);
            }
            TabItem addGroupTab = new TabItem();
            Label lbl = new Label();
            
            lbl.Content = "(+) Add";
            lbl.Background = Brushes.Transparent;
            // Create and apply RotateTransform
            RotateTransform transform90DegreesCW = new RotateTransform(90);
            // A frozen transform can no longer change, which lets WPF skip change tracking for it.
            if (transform90DegreesCW.CanFreeze)
            {
                transform90DegreesCW.Freeze();
            }

            lbl.LayoutTransform = transform90DegreesCW;
            addGroupTab.Header = lbl;

            TheTabControl.Items.Add(addGroupTab);
            // A LastGroupIndex of -1 means no group was remembered, so the first group is used;
            // any other value must be a valid index into Groups.
            if (_currentLibrary.LastGroupIndex != -1)
            {
                _currentLibrary.CurrentGroup = _currentLibrary.Groups[_currentLibrary.LastGroupIndex];
            }
            else
            {
                _currentLibrary.CurrentGroup = _currentLibrary.Groups[0];
            }
            if (_currentLibrary.CurrentGroup != null)
            {
                TheTabControl.SelectedIndex = _currentLibrary.Groups.IndexOf(_currentLibrary.CurrentGroup);
                if (_currentLibrary.CurrentGroup.LastReadBookIndex != -1)
                {
                    // The thumbnail is filled in after the tab is selected, because
                    // TheTabControl_SelectionChanged hides these fields when it handles a tab
                    // change. If LastReadBookIndex is past the end of BooksInfo, the lookup throws
                    // before any field is set, and the exception is swallowed, leaving the
                    // thumbnail and title as they were.
                    try
                    {
                        BookInfo lastReadBook = _currentLibrary.CurrentGroup.BooksInfo[_currentLibrary.CurrentGroup.LastReadBookIndex];
                        BookThumbnailBorder.Visibility = Visibility.Visible;
                        BookThumbnail.Source = lastReadBook.Thumbnail;
                        BookThumbnail.Tag = lastReadBook;
                        BookTitleField.Visibility = Visibility.Visible;
                        BookTitleField.Text = lastReadBook.InfoForThumbnail;
                    }
                    catch (Exception) { }
                }
            }


        }
        /// <summary>
        /// Enables both move commands whenever a tab is selected and the event source is a Control;
        /// the tighter index limits are checked inside OnMoveGroupUp and OnMoveGroupDown, which
        /// just return when the move is not possible.
        /// </summary>
        public void CanExecuteGroupCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            Control target = e.Source as Control;
            if ((TheTabControl.SelectedIndex >= 0 && target != null))
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }
        private void OnMoveGroupUp(object sender, ExecutedRoutedEventArgs e)
        {
            int selGrpIndex = TheTabControl.SelectedIndex;
            // Index 0 cannot move up, nor can the "(+) Add" tab, which is not a group; keyboard tab
            // switching can select it, as TheTabControl_SelectionChanged only ignores it.
            if (selGrpIndex < 1 || selGrpIndex == TheTabControl.Items.Count - 1) return;
            // The tab moves first and then the library's group list gets the same move, keeping
            // both orders equal; Refresh updates the tab control's view.
            TabItem itemToDrag = (TabItem)(TheTabControl.Items[selGrpIndex]);
            TheTabControl.Items.Remove(itemToDrag);
            TheTabControl.Items.Insert(selGrpIndex - 1, itemToDrag);
            TheTabControl.Items.Refresh();
            _currentLibrary.moveGroup((BooksGroupInfo)(itemToDrag.Tag), selGrpIndex - 1);

            // Reselects the moved tab, which is now one place to the left.
            TheTabControl.SelectedIndex = selGrpIndex - 1;
        }
        private void OnMoveGroupDown(object sender, ExecutedRoutedEventArgs e)
        {
            int selGrpIndex = TheTabControl.SelectedIndex;
            // Returns when nothing is selected and for the last two items: the last group, which
            // would pass the Add tab, and the Add tab itself. With 3 groups and the Add tab, Count
            // is 4, so only indexes 0 and 1 can move down.
            if (selGrpIndex == -1 ||selGrpIndex > (TheTabControl.Items.Count - 3)) return;
            TabItem itemToDrag = (TabItem)(TheTabControl.Items[selGrpIndex]);
            TheTabControl.Items.Remove(itemToDrag);
            TheTabControl.Items.Insert(selGrpIndex + 1, itemToDrag);
            TheTabControl.Items.Refresh();
            _currentLibrary.moveGroup((BooksGroupInfo)(itemToDrag.Tag), selGrpIndex + 1);

            TheTabControl.SelectedIndex = selGrpIndex + 1;
        }
        /// <summary>
        /// Deletes the selected group after several checks: the last remaining group, the Add tab
        /// and the group headed "Grade 10" are never deleted, and a group that holds books is
        /// deleted only after a Yes answer.
        /// </summary>
        public void OnDeleteGroup(object sender, ExecutedRoutedEventArgs e)
        {
            ResourceDictionary mainTextRD = App.mainTextResourceDictionary;
            // Two items means one group plus the Add tab.
            if (TheTabControl.Items.Count == 2)
            {
                System.Windows.MessageBox.Show("Cannot delete the last group.");
                return;
            }
            this.groupsPolarMenu.Visibility = Visibility.Hidden;
            int selectedGroupIndex = TheTabControl.SelectedIndex;
            if (selectedGroupIndex == -1 || selectedGroupIndex == TheTabControl.Items.Count - 1) return; // There is no group to delete
            TabItem groupTabToDelete = (TabItem)TheTabControl.Items[selectedGroupIndex];
            // Don't delete predefined group// 
            if (((TextBox)(groupTabToDelete.Header)).Text.Equals("Grade 10"))
                return;

            // Determine if group is empty //
            PileControl pileControl = ((PileControl)groupTabToDelete.Content);
            // An empty group is deleted without asking; for a non-empty group, a "no" result from
            // the dialog keeps it.
            if (pileControl.books.Count != 0)
            {
                String msg = mainTextRD["DeleteGroupNote"] as String;
                MessageDlgBox confirmMsgDlg = new MessageDlgBox(MessageDlgBox.DialogType.YesNoDlg, null, msg);

                confirmMsgDlg.ShowDialog();
                if (confirmMsgDlg.result == "no")
                    return;

            }
            try
            {
                // The library is updated first; if deleteGroup throws, the tab is kept and the
                // message is shown, so the tabs and Groups stay aligned.
                _currentLibrary.deleteGroup((BooksGroupInfo)groupTabToDelete.Tag);
                // It will eventually Unselect the unreachable selected Book
                TheTabControl.Items.Remove(groupTabToDelete);
                // With no selection left, TheTabControl_SelectionChanged skips the -1 case, so
                // neither the current group nor the thumbnail is changed here.
                TheTabControl.SelectedIndex = -1;
                TheTabControl.Items.Refresh();
            }
            catch (Exception except)
            {
                System.Windows.MessageBox.Show(except.Message);
            }

        }
        /// <summary>
        /// Only opens the header TextBox for editing; the new name is saved later by
        /// tabTitle_LostKeyboardFocus.
        /// </summary>
        public void OnRenameGroup(object sender, ExecutedRoutedEventArgs e)
        {
            this.groupsPolarMenu.Visibility = Visibility.Hidden;
            int selectedGroupIndex = TheTabControl.SelectedIndex;
            if (selectedGroupIndex == -1 || selectedGroupIndex == TheTabControl.Items.Count - 1) return; // There is no group to rename
            TabItem groupTabToRename = (TabItem)TheTabControl.Items[selectedGroupIndex];
            // Don't rename predefined group// 
            if (((TextBox)(groupTabToRename.Header)).Text.Equals("Grade 10"))
                return;
            TextBox txtHeader = ((TextBox)(groupTabToRename.Header));
            // Focus and SelectAll come after enabling the box, so typing replaces the whole old
            // name.
            PileControl.EnableEditBox(txtHeader, true);
            txtHeader.FocusVisualStyle = null;
            txtHeader.Focus();
            txtHeader.SelectAll();

        }       
        /// <summary>
        /// Ends editing and writes the header text to the group in its Tag and then to the
        /// database. Every header built by AddGroup has this handler, so it runs on any loss of
        /// focus, not only after a rename, and the text is saved without any check.
        /// </summary>
        private void tabTitle_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtHeader = ((TextBox)sender);
            PileControl.EnableEditBox(txtHeader, false);
            
            ((BooksGroupInfo)txtHeader.Tag).GroupName = txtHeader.Text;

            _currentLibrary.updateGroupNameToDataBase((BooksGroupInfo)txtHeader.Tag);
        }
        /// <summary>
        /// Stores a new group in the library, builds its tab, makes it current and selects it, and
        /// shows the tips because the group has no books.
        /// </summary>
        public void OnAddGroup(object sender, ExecutedRoutedEventArgs e)
        {
            this.groupsPolarMenu.Visibility = Visibility.Hidden;
            ResourceDictionary mainTextRD = App.mainTextResourceDictionary;
            BooksGroupInfo g = new BooksGroupInfo();
            // The default name is the NewGrp text plus the current item count, Add tab included:
            // with 2 groups and the Add tab, the name ends in 3.
            g.GroupName = (mainTextRD["NewGrp"] as string) + TheTabControl.Items.Count;
            // Only the parameter "BeforeLast", as sent by TabHandleBorder_MouseUp, inserts the tab
            // before the Add tab; with any other parameter the tab is appended after it.
            bool bBeforeLast = (e.Parameter != null) && (e.Parameter.Equals("BeforeLast")) == true;
            try
            {

                // If the library refuses the group, no tab is made.
                _currentLibrary.addGroup(g);
            }
            catch (Exception)
            {
                return;
            }
            TabItem newTabItem = AddGroup(g, bBeforeLast);
            _currentLibrary.CurrentGroup = g;
            TheTabControl.SelectedItem = newTabItem;
            SetTipsVisible(true);
            newTabItem.UpdateLayout(); // This is the only way to maintain the adornerlayer in place
        }
        /// <summary>
        /// Builds a tab for a group: a rotated TextBox header that starts out not editable, and a
        /// PileControl body. The tab and the header both carry the group in Tag so handlers can get
        /// back to it. It also makes the group current.
        /// </summary>
        private TabItem AddGroup(BooksGroupInfo group, bool bBeforeLast)
        {
            TabItem tbl = new TabItem();
            tbl.Tag = group;
            
            TextBox txt = new TextBox();

            txt.Text = group.GroupName;
            txt.Tag = group;
            txt.Background = Brushes.Transparent;
            // Pressing Return in the header moves focus to the tab, which raises LostKeyboardFocus
            // and so commits the name.
            txt.KeyDown += new KeyEventHandler(tabTitle_KeyDown);
            txt.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(tabTitle_LostKeyboardFocus);
            PileControl.EnableEditBox(txt, false);
      
            RotateTransform transform90DegreesCW = new RotateTransform(90);
            if (transform90DegreesCW.CanFreeze)
            {
                transform90DegreesCW.Freeze();
            }

            txt.LayoutTransform = transform90DegreesCW;
            tbl.Header = txt;

             
            if (bBeforeLast == false)
            {
                TheTabControl.Items.Add(tbl);
            }
            else
            {
                // Count - 1 is the Add tab's index, so the new tab lands just before it.
                TheTabControl.Items.Insert(TheTabControl.Items.Count - 1, tbl);
            }


            // Set before the PileControl is built, so the control receives the library with this
            // group as current.
            _currentLibrary.CurrentGroup = group;
            PileControl p = new PileControl(this, _currentLibrary, group);
            tbl.Content = p;
            p.books = group.BooksInfo;


            return tbl;
        }

        private void tabTitle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The header's Parent is taken to be the TabItem it was assigned to in AddGroup.
                TabItem p = (TabItem)(((TextBox)sender).Parent);
                p.Focus();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e) { }


        private void TheTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection change of a list inside a group's tab, such as the Move-to box, bubbles
            // up here and is no change of tab.
            if (e.Source != TheTabControl) return;
            // The Add tab is not a group, so selecting it leaves the current group unchanged; with
            // N groups it sits at index N.
            if (TheTabControl.SelectedIndex == TheTabControl.Items.Count - 1) return;

            if (TheTabControl.SelectedIndex != -1)
            {
                // The tab index is used directly as the index into Groups; this holds because the
                // move, drop and delete paths change the tabs and the group list together.
                _currentLibrary.CurrentGroup = _currentLibrary.Groups[TheTabControl.SelectedIndex];
                _currentLibrary.LastGroupIndex = TheTabControl.SelectedIndex;
                // Any book selected in the previous group is cleared, and so is the selection in
                // the new group's pile.
                _currentLibrary.SelectedBook = null;
                 
                ((PileControl)(((TabItem)(this.TheTabControl.SelectedItem)).Content)).BooksList.UnselectAll();
                ((PileControl)(((TabItem)(this.TheTabControl.SelectedItem)).Content)).BooksList.Items.Refresh();
                  
                if (_currentLibrary.CurrentGroup.BooksInfo.Count == 0)
                    SetTipsVisible(true);
                else
                    SetTipsVisible(false);
                // The last-read thumbnail shown by initLib is hidden on any handled tab change.
                BookThumbnailBorder.Visibility = Visibility.Hidden;
                BookTitleField.Visibility = Visibility.Hidden;
            }
        }
        public void SetTipsVisible(bool vis)
        {
            if (vis == true) 
                FirtTimeInstructions.Visibility = Visibility.Visible;
            else
                FirtTimeInstructions.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A drop on the first-time instructions is passed to the selected group's PileControl as
        /// if it had been dropped there.
        /// </summary>
        private void DropOnTips(object sender, DragEventArgs e)
        {
            ((PileControl)(TheTabControl.SelectedContent)).UserControl_Drop(sender, e);
        }
        /// <summary>
        /// Puts the preview to the right of the books, in column 1 across both rows, with the pile
        /// in column 0 across both rows.
        /// </summary>
        public void setHorizontal()
        {
            PreviewGrid.SetValue(Grid.ColumnProperty, 1);
            PreviewGrid.SetValue(Grid.RowProperty, 0);
            PreviewGrid.SetValue(Grid.ColumnSpanProperty,1);
            PreviewGrid.SetValue(Grid.RowSpanProperty,2);

            BooksPileGrid.SetValue(Grid.ColumnProperty, 0);
            BooksPileGrid.SetValue(Grid.RowProperty, 0);
            BooksPileGrid.SetValue(Grid.RowSpanProperty, 2);
            BooksPileGrid.SetValue(Grid.ColumnSpanProperty, 1);
            
        }
        /// <summary>
        /// Stacks the preview above the books: the preview goes in row 0 across both columns and
        /// the pile in row 1 across both columns.
        /// </summary>
        public void setVertical()
        {
            PreviewGrid.SetValue(Grid.ColumnProperty,0);
            PreviewGrid.SetValue(Grid.RowProperty,0);
            PreviewGrid.SetValue(Grid.RowSpanProperty,1);
            PreviewGrid.SetValue(Grid.ColumnSpanProperty,2);

            BooksPileGrid.SetValue(Grid.ColumnProperty, 0);
            BooksPileGrid.SetValue(Grid.RowProperty, 1);
            BooksPileGrid.SetValue(Grid.RowSpanProperty, 1);
            BooksPileGrid.SetValue(Grid.ColumnSpanProperty, 2);
            
            
        }


        /// <summary>
        /// Opens the last-read book shown as the thumbnail unless it is not fully loaded, marked
        /// TO_BE_DELETED or NOT_FOUND; after opening it, the book's index is recorded as the
        /// current group's last read book.
        /// </summary>
        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            BookInfo bInfo = (BookInfo)BookThumbnail.Tag;
            if (bInfo.BS_notFullyLoaded ||
                bInfo.BookStatus == LoadingStates.TO_BE_DELETED ||
                bInfo.BookStatus == LoadingStates.NOT_FOUND)
                return;
            try
            {
                _currentLibrary.SelectedBook = bInfo;
                ((MainWindow)Application.Current.MainWindow).OpenDoc(bInfo.FilePathAndName, true, -1);
                if (_currentLibrary.CurrentGroup != null)
                {
                    // IndexOf gives -1 if the book is not in the current group, and initLib treats
                    // -1 as no last book.
                    _currentLibrary.CurrentGroup.LastReadBookIndex = _currentLibrary.CurrentGroup.BooksInfo.IndexOf(bInfo);
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            
        }
        /// <summary>
        /// Sets the hand cursor on the whole control while the mouse is over the label;
        /// Label_MouseLeave resets it to the arrow.
        /// </summary>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void BooksPileGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // An adorner layer can only be found once BooksPileGrid is in the visual tree, which
            // is why this waits for Loaded.
            dragAdorenerLayer = AdornerLayer.GetAdornerLayer(BooksPileGrid);
            dragAdorenerLayer.AllowDrop = true;
        }
        /// <summary>
        /// Gives other code the layer for drag adorners; it is null before BooksPileGrid has
        /// loaded.
        /// </summary>
        public AdornerLayer DragAdorenerLayer
        {
            get { return dragAdorenerLayer; }
        }
        /// <summary>
        /// Moves the drag adorner with the mouse. Files from outside get the Copy effect and are
        /// left unhandled, a book's adorner follows the cursor freely, and a group's adorner cannot
        /// go left of the selected pile's right edge.
        /// </summary>
        private void BooksPileGrid_DragOver(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = false;
                return;
            }
            if (!e.Data.GetDataPresent(DataFormats.Serializable)) return;

            if (e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(PileControl.DragInfoStruct)) == true)
            {
                PileControl.DragInfoStruct dis = (PileControl.DragInfoStruct)e.Data.GetData(DataFormats.Serializable);
                Point pos = e.GetPosition(Application.Current.MainWindow);
                // The position is the mouse in main window coordinates plus the stored offset.
                TranslateTransform mousePointOnAdornerTT = new TranslateTransform(pos.X + dis.dragDxDy.X, e.GetPosition(Application.Current.MainWindow).Y + dis.dragDxDy.Y);
                
                dis.bookAdorner.RenderTransform = mousePointOnAdornerTT;
                return;
            }
            if (e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(LibraryManagerUI.GroupDragInfo)) == true)
            {
                GroupDragInfo dis = (GroupDragInfo)e.Data.GetData(DataFormats.Serializable);
                Point pos = e.GetPosition(Application.Current.MainWindow);
                double xx = pos.X + dis.dragDxDy.X;

                // find the lowest x position of the draged adorner
                PileControl pc = TheTabControl.SelectedContent as PileControl;
                // Right edge of the selected PileControl in window coordinates. If that edge is at
                // x = 600 and the mouse is at 550 with an offset of -20, xx is 530 and is raised
                // to 600.
                double minx = pc.TranslatePoint(new Point(pc.RenderSize.Width, 0), Application.Current.MainWindow).X;
                if (xx < minx)
                    xx = minx;
                TranslateTransform mousePointOnAdornerTT = new TranslateTransform(xx, e.GetPosition(Application.Current.MainWindow).Y + dis.dragDxDy.Y);

                dis.groupAdorner.RenderTransform = mousePointOnAdornerTT;


            }
        }
        #region LibraryManagerUI Drag Stuff
        /// <summary>
        /// A drop on the grid rather than on a tab ends the drag with nothing moved, so only the
        /// adorner is taken off the layer.
        /// </summary>
        private void BooksPileGrid_Drop(object sender, DragEventArgs e)
        {
            object o = e.Data.GetData(DataFormats.Serializable);
            if (o != null)
            {
                if (o.GetType().Equals(typeof(PileControl.DragInfoStruct)) == true)
                {
                    PileControl.DragInfoStruct rec = (PileControl.DragInfoStruct)o;
                    dragAdorenerLayer.Remove(rec.bookAdorner);
                    return;
                }
                if (o.GetType().Equals(typeof(LibraryManagerUI.GroupDragInfo)) == true)
                {
                    GroupDragInfo di = (GroupDragInfo)o;
                    dragAdorenerLayer.Remove(di.groupAdorner);
                    return;

                }
            }
        }

        
        /// <summary>
        /// Turns a tab header yellow while a book or group drag is over it; TabHandle_DragLeave
        /// makes it transparent again.
        /// </summary>
        private void TabHandle_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Serializable)) return;
            if (e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(PileControl.DragInfoStruct))== true 
                || e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(LibraryManagerUI.GroupDragInfo)) == true)
            {
                Border tabHandle = sender as Border;
                TextBox tabTextTitle = (TextBox)(((ContentPresenter)tabHandle.Child).Content);
                
                tabTextTitle.Background = Brushes.Yellow;
                
            }
        }
        private void TabHandle_DragLeave(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Serializable)) return;
            if (e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(PileControl.DragInfoStruct)) == true
                    || e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(LibraryManagerUI.GroupDragInfo)) == true)
            {
                Border tabHandle = sender as Border;
                TextBox tabTextTitle = (TextBox)(((ContentPresenter)tabHandle.Child).Content);
                tabTextTitle.Background = Brushes.Transparent;
                
                
                
            }
        }
        /// <summary>
        /// Handles a drop on a tab handle: a dropped book moves to that tab's group, and a dropped
        /// group tab takes the target tab's place. A drop on the Add tab, whose header is a Label,
        /// does nothing.
        /// </summary>
        private void TabHandle_Drop(object sender, DragEventArgs e)
        {
                if (!e.Data.GetDataPresent(DataFormats.Serializable)) return;
                Border tabHandle = sender as Border;
                object o = ((ContentPresenter)tabHandle.Child).Content;
                if (o.GetType().Equals(typeof(Label)) == true)
                    return;

                if (e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(PileControl.DragInfoStruct)) == true)
                {
                    // Clears the yellow highlight that TabHandle_DragEnter set.
                    TextBox temp = (TextBox)o;
                    temp.Background = Brushes.Transparent;
                    PileControl.DragInfoStruct dragInfo = (PileControl.DragInfoStruct)e.Data.GetData(DataFormats.Serializable);

                    // Forbid Dragging and dropping these books... (predefined books cannot be moved to other grps)
                    if (dragInfo.DragBook.FilePathAndName.EndsWith("G10PhyscisWBP1.pdf", true, null) ||
                        dragInfo.DragBook.FilePathAndName.EndsWith("G10PhysicsP1.pdf", true, null) ||
                        dragInfo.DragBook.FilePathAndName.EndsWith("G10PhyscisWBP2.pdf", true, null) ||
                        dragInfo.DragBook.FilePathAndName.EndsWith("G10PhysicsP2.pdf", true, null) ||
                        dragInfo.DragBook.FilePathAndName.EndsWith("G10GeographyP1.pdf", true, null) ||
                        dragInfo.DragBook.FilePathAndName.EndsWith("G10GeographyP2.pdf", true, null))
                        return;
                    

                    //Find the tab that is being dropped upon:
                    Border bord = sender as Border;
                    // The target group comes from the Tag of the tab's header TextBox, which
                    // AddGroup set.
                    BooksGroupInfo group = (BooksGroupInfo)(((TextBox)((ContentPresenter)bord.Child).Content).Tag);

                    //Move the dragged book to the new group
                    if (dragInfo.Group.ID != group.ID)
                    {
                        // Books that are loading, marked for deletion or not found are not moved;
                        // a book that is being indexed is moved but flagged with bGroupChanged.
                        if (dragInfo.DragBook.BookStatus == LoadingStates.LOADING ||
                            dragInfo.DragBook.BS_markedForDeletion == true ||
                            dragInfo.DragBook.BookStatus == LoadingStates.NOT_FOUND)
                            return;
                        if (dragInfo.DragBook.BookStatus == LoadingStates.INDEXING)
                            dragInfo.DragBook.bGroupChanged = true;

                        // After the move, the target group becomes current and its tab is
                        // selected, using its Groups index as the tab index.
                        _currentLibrary.moveBookToGroup(dragInfo.DragBook, dragInfo.Group, group);

                        _currentLibrary.CurrentGroup = group;
                        TheTabControl.SelectedIndex = _currentLibrary.Groups.IndexOf(group);
                        return;
                    }
                }
                else if (e.Data.GetData(DataFormats.Serializable).GetType().Equals(typeof(GroupDragInfo)) == true)
                {
                    GroupDragInfo gdf = (GroupDragInfo)e.Data.GetData(DataFormats.Serializable);
                    TextBox temp = (TextBox)o;
                    temp.Background = Brushes.Transparent;
                    //Find the tab that is being dropped upon:
                    Border bord = sender as Border;
                    BooksGroupInfo group = (BooksGroupInfo)(((TextBox)((ContentPresenter)bord.Child).Content).Tag);
                   
                    // Don't move a group onto itself
                    if (group.ID == gdf.Group.ID) return;

                    // The target's Groups index is where the dragged tab goes. With groups A, B,
                    // C, dragging A onto C removes A (leaving B, C, Add) and inserts it at 2
                    // (giving B, C, A, Add); dragging C onto A gives C, A, B.
                    int newInx = _currentLibrary.Groups.IndexOf(group);
                    TabItem itemToDrag = (TabItem)(TheTabControl.Items[gdf.draggedIndex]);
                    TheTabControl.Items.Remove(itemToDrag);
                    TheTabControl.Items.Insert(newInx, itemToDrag);
                    
                    // DATA::
                    _currentLibrary.moveGroup((BooksGroupInfo)(itemToDrag.Tag), newInx);
                    
                    TheTabControl.SelectedIndex = newInx;
                }
            }

        
        
        
        /// <summary>
        /// A press on the Add tab highlights it, captures the mouse until TabHandleBorder_MouseUp,
        /// and marks the press handled so it is not routed further. A press on any other tab,
        /// except one headed "Grade 10", starts a 500 ms timer with the press position, and that
        /// timer may open the polar menu.
        /// </summary>
        private void TabHandleBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
            Border tabHandle = sender as Border;
            object o = ((ContentPresenter)tabHandle.Child).Content;
            if (o.GetType().Equals(typeof(Label)) == true)
            {
                Label temp = (Label)(((ContentPresenter)tabHandle.Child).Content);
                temp.Background = Brushes.Yellow;
                tabHandle.CaptureMouse();
                e.Handled = true;
                bAddGroupEvent = true;
                return;
            }

            bAddGroupEvent = false;

            clickXY = new Point(e.GetPosition(Application.Current.MainWindow).X, e.GetPosition(Application.Current.MainWindow).Y);

            

            // Disposing the older timer means a pending menu from an earlier press cannot open.
            if (mouseDownTimer != null)
                mouseDownTimer.Dispose();

            mouseDownTimer = null;
            // The pressed tab, which is selected only after this handler.
            int selectedGroupIndex = TheTabControl.Items.IndexOf(tabHandle.TemplatedParent);
            if (selectedGroupIndex == -1) return; // There is no group selected
            TabItem groupTabToDrag = (TabItem)TheTabControl.Items[selectedGroupIndex];
            // Don't touch predefined group//
            if (((TextBox)(groupTabToDrag.Header)).Text.Equals("Grade 10"))
                return;

            // Due in 500 ms with a period of Timeout.Infinite, so it fires once; its state is the
            // press position in window coordinates.
            mouseDownTimer = new Timer(new TimerCallback(MouseDownTimer), e.GetPosition(Application.Current.MainWindow), 500, Timeout.Infinite);
            

            

        }

        /// <summary>
        /// Removes the group adorner when the key state is anything other than the left button
        /// alone (button released, or a modifier or other button added), when the drag is
        /// cancelled, or when Escape is pressed.
        /// </summary>
        private void TabHandleBorder_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.KeyStates != DragDropKeyStates.LeftMouseButton ||
                e.Action == DragAction.Cancel ||
                e.EscapePressed)
                this.DragAdorenerLayer.Remove(groupAdorner);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so it posts the work to the UI context captured in the
        /// constructor.
        /// </summary>
        public void MouseDownTimer(object obj)
        {
            _context.Post(MouseDownFromTimer, obj);
        }
        /// <summary>
        /// Opens the polar menu only if the left button is still down and the mouse is exactly
        /// where it was pressed. The sum of the absolute moves must be 0, so a move of even one
        /// unit stops the menu from opening.
        /// </summary>
        public void MouseDownFromTimer(object obj)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed) return;
            Point initPos = (Point)obj;
            Point mousePosAtTimeout = Mouse.GetPosition(Application.Current.MainWindow);
            
            if (Math.Abs(initPos.X - mousePosAtTimeout.X) + Math.Abs(initPos.Y - mousePosAtTimeout.Y) == 0)
            {
                // Offsetting left and top by half the menu's Width and Height centres the menu on
                // the mouse.
                double panelLeftX = mousePosAtTimeout.X - this.groupsPolarMenu.Width/2;
                double panelTopY = mousePosAtTimeout.Y - this.groupsPolarMenu.Height/2;
                Canvas.SetLeft(this.groupsPolarMenu, panelLeftX);
                Canvas.SetTop(this.groupsPolarMenu, panelTopY);
                if (this.groupsPolarMenu.IsVisible == false)
                    this.groupsPolarMenu.Visibility = Visibility.Visible;
                // Plays the ShowPolarMenu storyboard on the menu each time it opens.
                polarMenuAnimationSB.Begin(this.groupsPolarMenu, true);
            }
        }
        private void PolarMenuCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.groupsPolarMenu.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Starts a group drag on any move with the left button down over a group tab, unless the
        /// press began on the Add tab or the polar menu is showing. DoDragDrop returns only when
        /// the drag ends, so the adorner is removed by the QueryContinueDrag and drop handlers.
        /// </summary>
        private void TabHandleBorder_MouseMove(object sender, MouseEventArgs e)
        {
            
            if (e.LeftButton != MouseButtonState.Pressed) return;

            Border tabHandle = sender as Border;
            object o = ((ContentPresenter)tabHandle.Child).Content;
            if (o.GetType().Equals(typeof(Label)) == true)
                return;

            if (bAddGroupEvent == false && this.groupsPolarMenu.Visibility != Visibility.Visible)
            {
                Point mousePoint = e.GetPosition(Application.Current.MainWindow);

                Point clickPoint = new Point(mousePoint.X, e.GetPosition(Application.Current.MainWindow).Y);

                BooksGroupInfo groupToDrag = (BooksGroupInfo)(((TextBox)o).Tag);

                GroupDragInfo grpDi;
                // The offset is the tab corner minus the mouse point, both in window coordinates:
                // with the tab at (10, 200) and the mouse at (25, 230), the offset is (-15, -30).
                grpDi.groupTabXY = ((Border)(sender)).TranslatePoint(new Point(0, 0), Application.Current.MainWindow);
                grpDi.dragDxDy = new Point(grpDi.groupTabXY.X - clickPoint.X, grpDi.groupTabXY.Y - clickPoint.Y); // distance between clickX and bit tab X
                groupAdorner = new GroupTabAdorner((Border)sender);
                grpDi.groupAdorner = groupAdorner;
                grpDi.Group = groupToDrag;

                // The group's Groups index equals its tab index; TabHandle_Drop uses it to find
                // the tab to move.
                grpDi.draggedIndex = _currentLibrary.Groups.IndexOf(groupToDrag);
                // Made not hit-testable so the adorner does not take drag-over and drop events
                // away from the tabs beneath it.
                groupAdorner.IsHitTestVisible = false;
                this.DragAdorenerLayer.Add(groupAdorner);


                DataObject data = new DataObject(DataFormats.Serializable, grpDi);
                DragDrop.DoDragDrop((Border)sender, data, DragDropEffects.Move);

            }


        }

        private void polarMenuAnimationSB_Completed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Always hides the polar menu. For a press that began on the Add tab, it also clears the
        /// highlight, adds a group before the Add tab only if the release is inside the tab, and
        /// releases the mouse capture taken at the press.
        /// </summary>
        private void TabHandleBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            groupsPolarMenu.Visibility = Visibility.Hidden;
            Border tabHandle = sender as Border;
            object o = ((ContentPresenter)tabHandle.Child).Content;
            if (bAddGroupEvent == true && o.GetType().Equals(typeof(Label)) == true)
            {
                Label temp = (Label)(((ContentPresenter)tabHandle.Child).Content);
                temp.Background = Brushes.Transparent;
                e.Handled = true;
                bAddGroupEvent = false;
                Point mousePos = e.GetPosition(Application.Current.MainWindow);
                Point movedTabHandleOrigPoint = tabHandle.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);
                // The bounds check uses window coordinates and includes the edges, so releasing
                // outside the tab adds nothing.
                if (movedTabHandleOrigPoint.X <= mousePos.X &&
                    movedTabHandleOrigPoint.X + tabHandle.RenderSize.Width >= mousePos.X &&
                    movedTabHandleOrigPoint.Y <= mousePos.Y &&
                    movedTabHandleOrigPoint.Y + tabHandle.RenderSize.Height >= mousePos.Y)
                {
                    MainWindow.AddGroupCommand.Execute("BeforeLast", sender as IInputElement);
                }


                tabHandle.ReleaseMouseCapture();
            }
        }

        #endregion LibraryManagerUI Drag Stuff

        /// <summary>
        /// Shows the activation dialog modally.
        /// </summary>
        private void ActvBtn_Click(object sender, RoutedEventArgs e)
        {
             ActivateDlg actDlg = new ActivateDlg();
             actDlg.ShowDialog();
        }

    }
}
