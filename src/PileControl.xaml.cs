using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Media;
using ZensaVel.Sources.Dialogs;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Security.Policy;


namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for PileControl.xaml
    /// </summary>
    public partial class PileControl : UserControl
    {


        #region fields
        private int lastSelectedIndex;
        private LibraryInfo _currentLibrary;
        private BooksGroupInfo _currentGroup;
        private bool _bEditMode;
        private SynchronizationContext _context;
        private LibraryManagerUI parentControl;
        private Queue<BookInfo> booksToAddQueue;
        private BackgroundWorker addBookInfoBW;
        private BookThumbnailAdorner bookAdorner;
        private AddTypes currentAddFileType;
        #endregion fields



        #region ctor
        public PileControl(LibraryManagerUI prnt, LibraryInfo curLib, BooksGroupInfo curGrp)
        {
            this.InitializeComponent();
            this.parentControl = prnt;
            this.lastSelectedIndex = -1;
            this._currentLibrary = curLib;
            this._currentGroup = curGrp;
            this._bEditMode = false;
            // Captured on the UI thread while the control is built, so the background worker can
            // post RemoveBook back to that thread.
            this._context = SynchronizationContext.Current;
            this.booksToAddQueue = new Queue<BookInfo>();
            this.addBookInfoBW = new BackgroundWorker();
            this.addBookInfoBW.DoWork += new DoWorkEventHandler(this.addBookInfoBW_DoWork);
            this.addBookInfoBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.addBookInfoBW_RunWorkerCompleted);
            this.addBookInfoBW.ProgressChanged += new ProgressChangedEventHandler(addBookInfoBW_ProgressChanged);
            this.addBookInfoBW.WorkerReportsProgress = true;
            this.addBookInfoBW.WorkerSupportsCancellation = true;
            // The library keeps a reference to this worker so other code can reach it, for example
            // to cancel it.
            this._currentLibrary.AddBooksThread = addBookInfoBW;
        }

        void addBookInfoBW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.BooksList.Items.Refresh();
        }

        void addBookInfoBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            // Books queued after the loop found the queue empty, while the worker was still
            // busy, are added now; a cancelled worker is not started again.
            if (!e.Cancelled && booksToAddQueue.Count > 0)
                addBookInfoBW.RunWorkerAsync(booksToAddQueue);
        }

        private void addBookInfoBW_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // This is the same booksToAddQueue instance that startAddingBooks fills. Books
            // enqueued while the loop is running are picked up by this loop. That is why the
            // worker is only started when it is not already busy.
            Queue<BookInfo> q = (Queue<BookInfo>)e.Argument;

            while (q.Count > 0 && !worker.CancellationPending)
            {
                // The UI thread adds to the queue while this loop takes from it.
                BookInfo book;
                lock (q)
                    book = q.Dequeue();
                string originalFileName = book.FilePathAndName;
                string newFileName = null;
                // As written, checkAndGetNewFileName always returns AddNew, so the Cancel branch
                // below is never taken.
                ReplaceFileOptions result = checkAndGetNewFileName(originalFileName, ref newFileName);

                if (result == ReplaceFileOptions.Cancel)
                {
                    continue;
                }
                else
                {
                    try
                    {

                        // pdf and sdf are the only formats supported for indexing
                        if (originalFileName.EndsWith("pdf", true, null) ||
                            originalFileName.EndsWith("sdf", true, null))
                        {
                            // Status and path change together under the book's lock, so any thread
                            // that takes the same lock never sees a new status paired with an old
                            // path.
                            lock (book.lockSynchObject)
                            {
                                book.BookStatus = LoadingStates.LOADING;
                                // Overwrite is allowed because checkAndGetNewFileName either
                                // deleted a file unknown to the library or picked a numbered name
                                // that did not exist. MOVE moves the file into the library, and
                                // LINK leaves it where it is, so the book keeps its own path.
                                if (currentAddFileType == AddTypes.LINK)
                                    newFileName = originalFileName;
                                else if (currentAddFileType == AddTypes.MOVE)
                                    File.Move(originalFileName, newFileName, overwrite: true);
                                else
                                    File.Copy(originalFileName, newFileName, overwrite: true);
                                book.FilePathAndName = newFileName;
                                book.BookStatus = LoadingStates.NOT_INDEXED;
                            }
                        }
                        else // convert the other file formats to pdf
                        {
                            if (StarOfficeConverter.runSOfficeService())
                            {
                                // Starting the conversion service can take time, so cancellation
                                // is checked again before any conversion work begins.
                                if (worker.CancellationPending)
                                {                                    
                                    break;
                                }

                                // LibraryPath is joined by plain concatenation, so it must end
                                // with a directory separator. For example, "report.doc" becomes
                                // LibraryPath + "report_converted.pdf". checkAndGetNewFileName
                                // numbers it when a book of the library has that name already,
                                // such as "report.ppt" converted before.
                                newFileName = _currentLibrary.LibraryPath + Path.GetFileNameWithoutExtension(originalFileName) + "_converted.pdf";
                                checkAndGetNewFileName(originalFileName, ref newFileName);

                                lock (book.lockSynchObject)
                                {
                                    // Only books still in the TO_BE_LOADED state (new books start so) are converted. A book
                                    // whose status was changed elsewhere is skipped, and its lock
                                    // is released when the loop continues.
                                    if (book.BookStatus != LoadingStates.TO_BE_LOADED)
                                        continue;
                                    else
                                        book.BookStatus = LoadingStates.LOADING;

                                    // convert and check if conversion suceeded
                                    if (!StarOfficeConverter.convertToPDF(originalFileName, newFileName) || worker.CancellationPending)
                                        throw new Exception("cannot convert " + originalFileName);

                                    book.FilePathAndName = newFileName;
                                    book.BookStatus = LoadingStates.NOT_INDEXED;
                                }
                            }
                            else
                            {
                                throw new Exception("cannot convert " + originalFileName);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        string resultMessage = App.mainTextResourceDictionary["FailMoveCopy"] as string + "\n" + originalFileName + "\n" +
                                               App.mainTextResourceDictionary["fileNotAdded"];
                        // The book is marked TO_BE_DELETED before removal is posted, so UI code
                        // that runs before RemoveBook already sees it as deleted.
                        book.FilePathAndName = newFileName;
                        book.BookStatus = LoadingStates.TO_BE_DELETED;

                        // Removal is posted to the UI thread captured in the constructor, and the
                        // loop moves on to the next queued book without waiting for it.
                        _context.Post(new SendOrPostCallback(RemoveBook), book);

                        continue;
                    }

                    // A book removed while it was added is not read or indexed; the worker goes on
                    // with the next queued book.
                    if (book.BS_markedForDeletion)
                        continue;


                    // get the book info and index it
                    try
                    {                                                
                        // The file is opened only to read the info stored in the book. The using
                        // block closes it before the database and index work starts.
                        using (ZenrinixDoc tempDoc = ZenrinixDoc.getTheRightZenrinixDoc(newFileName))
                        {
                            tempDoc.openForNormalRenderingOnly(newFileName);
                            book.SetInfo(tempDoc);
                        }

                        // refresh in order to update the view if it's active while adding
                        // remove if performance poor
                        worker.ReportProgress(1);


                        // we add this book now by itself and don't use a transaction and
                        // then a background thread to index for faster performance
                        _currentLibrary.addBookToDatabase(book);
                        // index this book so it becomes searchable; the indexing queue is kept on
                        // the UI thread, which takes the next book from it
                        _context.Post(b => _currentLibrary.indexBook((BookInfo)b), book);
                    }
                    catch (Exception ex)
                    {
                        // couldn't open this as an Oannisdoc
                        // 1) permissions don't allow access
                        // 2)  Or file is not PDF, cannot convert to PDF for indexing

                        book.BookStatus = LoadingStates.TO_BE_DELETED;
                        // As for the conversion failure above, removal is posted to the UI thread,
                        // as the group's list is the one the view shows.
                        _context.Post(new SendOrPostCallback(RemoveBook), book);
                        // refresh in order to update the view if it's active while adding
                        // remove if performance poor
                        worker.ReportProgress(1);

                    }
                }                

            }
            // Tells the completion that the worker was stopped, and not out of books.
            e.Cancel = worker.CancellationPending;

        }


        #endregion ctor



        // Book List property
        public List<BookInfo> books
        {
            // ItemsSource must hold a List<BookInfo>; any other collection makes this cast throw.
            get { return (List<BookInfo>)BooksList.ItemsSource; }
            set { BooksList.ItemsSource = value;}
        }


        #region event_handlers
        /// <summary>
        /// DeleteBtn Handler
        /// </summary>
		void DeleteBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (this.BooksList.SelectedIndex == -1)
                return;

            // make a local copy to avoid problems during deletion in yes no dialog
            Array tempArr = Array.CreateInstance(typeof(BookInfo), BooksList.SelectedItems.Count);
            BooksList.SelectedItems.CopyTo(tempArr, 0);
            foreach (BookInfo b in tempArr)
            {
                // If any selected book ends with one of these six file names, the whole delete
                // stops without a message and nothing is removed.
                if (b.FilePathAndName.EndsWith("G10PhyscisWBP1.pdf", true, null) ||
                    b.FilePathAndName.EndsWith("G10PhysicsP1.pdf",  true, null) ||
                    b.FilePathAndName.EndsWith("G10PhyscisWBP2.pdf",true, null) ||
                    b.FilePathAndName.EndsWith("G10PhysicsP2.pdf",  true, null) ||
                    b.FilePathAndName.EndsWith("G10GeographyP1.pdf",true,null)  ||
                    b.FilePathAndName.EndsWith("G10GeographyP2.pdf",true, null))
                {
                    return;
                }
                
            }

            string question;
            question = App.mainTextResourceDictionary["DeleteBook"] as string;


            MessageDlgBox dlg = new MessageDlgBox(MessageDlgBox.DialogType.YesNoDlg, null,  question);

            dlg.ShowDialog();


            // Any dialog result other than "yes", including closing the dialog, cancels the
            // delete.
            if (dlg.result != "yes")
                return;


            

            foreach (BookInfo book in tempArr)
            {
                // A book still LOADING is held by the worker, so it is skipped with a message
                // while the rest of the selection is still deleted.
                if (book.BookStatus ==  LoadingStates.LOADING)
                {
                    string message = App.mainTextResourceDictionary["DeleteLoad"] as string;
  
                    MessageDlgBox dlg_ = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, book.DocumentName + "\n" + message);

                    dlg_.ShowDialog();
                    continue;
                }

                // The wait cursor is kept only for one removal at a time. If removeBook throws,
                // the cursor is not restored.
                Cursor temp = this.Cursor;
                this.Cursor = Cursors.Wait;
                _currentLibrary.removeBook(_currentGroup, book);
                this.Cursor = temp;
            }
            // Removed books leave the list only after this refresh, since the list shows the
            // group's book list directly.
            RefreshList();
        }


        /// <summary>
        /// EditBtn Handler
        /// </summary>
		void EditBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            if (this.BooksList.SelectedIndex == -1)
                return;
            else
            {
                this.EnableEditBoxes(this.BooksList.SelectedIndex, true);
            }
		}

        /// <summary>
        /// Refresh the books list from the current group's BookList
        /// </summary>
        private void RefreshList()
        {
            this.BooksList.Items.Refresh();
        }
        
        /// <summary>
        /// Add Btn handler
        /// </summary>
        void AddBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAddFileType = AddTypes.COPY;
            addBook(currentAddFileType);

                
        }


        /// <summary>
        /// Utility for switching between edit and display mode.
        /// </summary>
        public static void EnableEditBox(TextBox myTextBox, bool bEnable)
        {
            myTextBox.Focusable = bEnable;
            myTextBox.IsReadOnly = !bEnable;
            myTextBox.IsHitTestVisible = bEnable;
            if (bEnable)
                myTextBox.BorderBrush = Brushes.Brown; 
            else
                myTextBox.BorderBrush = Brushes.Transparent;

        }


        /// <summary>
        /// Utility to find visual children of a particular type.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
        where childItem : DependencyObject
        {
            // Depth-first search that returns the first match in child order, or null when the
            // subtree has none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }


        /// <summary>
        /// Book selected changed handler
        /// </summary>
		void BooksList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // reset state of last selected book, if there was one
            if (lastSelectedIndex != -1 && lastSelectedIndex != this.BooksList.SelectedIndex)
            {
                this.EnableEditBoxes(this.lastSelectedIndex, false);
            }

            lastSelectedIndex = this.BooksList.SelectedIndex;
            
            // save current selection in the library ifno object
            this._currentLibrary.SelectedBook = (BookInfo)this.BooksList.SelectedItem;

            // Marking the event handled stops it from bubbling up to parent selectors.
            e.Handled = true;
        }
        #endregion event_handlers

        #region private_helpers

        void Copy_Click(object sender, RoutedEventArgs e)
        {
            currentAddFileType = AddTypes.COPY;
            addBook(currentAddFileType);
        }

        void Move_Click(object sender, RoutedEventArgs e)
        {
            currentAddFileType = AddTypes.MOVE;
            addBook(currentAddFileType);
        }

        void Link_Click(object sender, RoutedEventArgs e)
        {
            currentAddFileType = AddTypes.LINK;
            addBook(currentAddFileType);
        }

        /// <summary>
        /// add book to the library info (database manager) and refreshes library
        /// </summary>
        /// <param name="addType"></param>
        private void addBook(AddTypes addType)
        {
            string openFileFilter = "PDF (*.pdf)|*.pdf|" +
                                    "All files (*.*)|*.*";

            OpenFileDialog dlg = new OpenFileDialog();

            // FileOk fires while the dialog is still open. The files are queued from there, not
            // after ShowDialog returns.
            dlg.FileOk += new CancelEventHandler(OnAdd);

            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            // Multiselect allows several files to be queued in one go.
            dlg.Multiselect = true;

            dlg.Filter = openFileFilter;
            dlg.DefaultExt = ".pdf";

            dlg.ShowDialog(Application.Current.MainWindow);

        }

        /// <summary>
        /// remove book selected in the library info (database manager) and refreshes library
        /// </summary>
        /// <param name="result">result fromdatabse operaiton</param>
        private void RemoveBook(object result)
        {
            BookInfo book = (BookInfo)result;

            this._currentLibrary.removeBook(this._currentGroup, book);
        }
        /// <summary>
        /// Refresh list of all groups in the library    
        /// </summary>
        private void RefreshBooks(object result)
        {
            BookInfo book = (BookInfo)result;

            // A book already marked for deletion is neither read nor saved.
            if (book.BS_markedForDeletion)
            {
                return;
            }

            string path = book.FilePathAndName;
            try
            {
                using (ZenrinixDoc tempDoc = ZenrinixDoc.getTheRightZenrinixDoc(path))
                {
                    tempDoc.openForNormalRenderingOnly(path);

                    // set all book info ( info that is needed to quich render ebook)
                    book.SetInfo(tempDoc);
                }
         
                //refresh view
                RefreshList();

                //  save the extracted information to a database on disk
                _currentLibrary.addBookToDatabase(book);
                // index this book so it becomes searchable
                _currentLibrary.indexBook(book);
            }
            catch(Exception e)
            {
                // On failure the book is marked and removed, so a file that cannot be opened never
                // stays in the group.
                MessageBox.Show("Failed to add " + book.FilePathAndName + " to library");
                book.BookStatus = LoadingStates.TO_BE_DELETED;
                RemoveBook(book);
            }
            
        }
        private void AddBooksCompleted(object result)
        {
            // Clearing the reference lets the library tell that no add is running.
            _currentLibrary.AddBooksThread = null;
        }


        #endregion private_helpers


        /// <summary>
        /// handler for file drag and drop from windows explorer
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event params</param>
        public void UserControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                currentAddFileType = AddTypes.COPY;
                startAddingBooks(files);
            }
        }
 
        /// <summary>
        /// On copy call back
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAdd(object sender, CancelEventArgs e)
        {
            OpenFileDialog dlg = (OpenFileDialog)sender;
            string[] selectedFiles = dlg.FileNames;
            startAddingBooks(selectedFiles);
        }

        /// <summary>
        /// create a new book for each file and add it to the queue before going assync, the background worker will
        /// get the bookinfo and index, so far it's not fully working
        /// </summary>
        /// <param name="selectedFiles">thr list of files to add</param>
        private void startAddingBooks(string[] selectedFiles)
        {
            
            // delay showing the thumbnails for fast loading
            foreach (string fileName in selectedFiles)
            {
                BookInfo book = new BookInfo();
                // For now the path is the user's source file. The worker replaces it with the copy
                // or converted file inside the library.
                book.FilePathAndName = fileName;

                parentControl.SetTipsVisible(false);
            
                lock (booksToAddQueue)
                    this.booksToAddQueue.Enqueue(book);
                // The book is added to the group before the worker reads it, so the list shows it
                // at once as a placeholder while it loads.
                _currentLibrary.addBook(_currentGroup, book);
                RefreshList();
            }

            // If the worker is busy, its loop drains the newly queued books, or, when it has just
            // found the queue empty, its completion starts it again, so starting it here is not
            // needed.
            if (!addBookInfoBW.IsBusy)
                addBookInfoBW.RunWorkerAsync(booksToAddQueue);
        }
            

        // open the book and view it
        private void BooksList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.BooksList.SelectedIndex == -1 || this._bEditMode == true)
                return;

            //don't open incomplete books or broken ones
            if (books[BooksList.SelectedIndex].BS_notFullyLoaded ||
                books[BooksList.SelectedIndex].BS_markedForDeletion ||
                books[BooksList.SelectedIndex].BookStatus == LoadingStates.NOT_FOUND)
                return;

            try
            {
                // save selected book in library
                this._currentLibrary.SelectedBook = this.books[this.BooksList.SelectedIndex];

                // i should be doing this automatically here
                ((MainWindow)Application.Current.MainWindow).OpenDoc(books[BooksList.SelectedIndex].FilePathAndName, true, -1);

                // save position in the current group's last read book index
                this._currentGroup.LastReadBookIndex = this.BooksList.SelectedIndex;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// shows the thumbnail and title of the book under the mouse
        /// </summary>
        /// <param name="sender">the thumbnail image</param>
        /// <param name="e">event args</param>
        private void MouseOverBook(object sender, MouseEventArgs e)
        {
            parentControl.BookThumbnailBorder.Visibility = Visibility.Visible;
            parentControl.BookThumbnail.Source = ((Image)sender).Source;
            parentControl.BookThumbnail.Tag = (BookInfo)((Image)sender).Tag;
            parentControl.BookTitleField.Visibility = Visibility.Visible;
            parentControl.BookTitleField.Text = ((BookInfo)((Image)sender).Tag).InfoForThumbnail;
        }
        /// <summary>
        /// tells the books list to rearange thumbnail positions in case the width of 
        /// it changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BooksList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UniformGrid uniGrid = FindVisualChild<UniformGrid>(BooksList);

            // A change is detected with a step of thumbnail width + 30, but the new count uses
            // width + 20, which keeps the count from flipping back and forth. Example with a
            // thumbnail width of 100 and a list 620 wide: 620/130 = 4 is less than 5 columns, so
            // Columns is set to 620/120 = 5. The next resize at the same width gives the same
            // result, so it stays at 5.
            if ((int)(BooksList.RenderSize.Width / (BookInfo.SMALL_THUMBNAIL_WIDTH + 30)) <
                uniGrid.Columns)
            {
                uniGrid.Columns = (int)(BooksList.RenderSize.Width / (BookInfo.SMALL_THUMBNAIL_WIDTH + 20));
                
            }
            else if ((int)(BooksList.RenderSize.Width / (BookInfo.SMALL_THUMBNAIL_WIDTH + 30)) >
                uniGrid.Columns)
            {
                uniGrid.Columns = (int)(BooksList.RenderSize.Width / (BookInfo.SMALL_THUMBNAIL_WIDTH + 20));
            }

            
        }

        /// <summary>
        /// handles the mouse down event for when we start draging a book
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void DocThumbnail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _currentLibrary.SelectedBook = (BookInfo)this.BooksList.SelectedItem;
            Image draggedImage = (Image)sender;

            //MouseDpoint coordinates offset compared to the thumbnail coordinate to be able
            //to animate it in its position relative to the mouse
            Point outermostMouseOffset =
                e.GetPosition(Application.Current.MainWindow);

            outermostMouseOffset = new Point(
                    outermostMouseOffset.X,
                    e.GetPosition(Application.Current.MainWindow).Y
                    );


            Point imageZeroZeroCoor =
                draggedImage.TranslatePoint(new Point(0, 0), Application.Current.MainWindow);

            DragInfoStruct dragDropObject = new DragInfoStruct();
            // This is the offset from the mouse to the image's top-left corner, with both in
            // main-window coordinates. Example: image at (200,300) and mouse at (230,340) gives
            // (-30,-40).
            dragDropObject.dragDxDy = new Point(imageZeroZeroCoor.X - outermostMouseOffset.X,
                                                imageZeroZeroCoor.Y - outermostMouseOffset.Y);

            bookAdorner = new BookThumbnailAdorner(draggedImage);

            // The dragged book is selected first, so DragIndex is its real position in the list.
            BooksList.SelectedIndex = BooksList.Items.IndexOf(draggedImage.Tag);
            dragDropObject.DragIndex = BooksList.SelectedIndex;
            dragDropObject.bookAdorner = bookAdorner;

            dragDropObject.Group = _currentGroup;
            dragDropObject.DragBook = (BookInfo)((Image)sender).Tag;


            // The adorner must not be hit-testable, or it would sit under the mouse and take the
            // DragEnter and Drop events meant for the thumbnails.
            bookAdorner.IsHitTestVisible = false;
            parentControl.DragAdorenerLayer.Add(bookAdorner);
            DataObject dragData = new DataObject(DataFormats.Serializable, dragDropObject);


            // DoDragDrop blocks until the drop or cancel finishes.
            DragDrop.DoDragDrop(draggedImage, dragData, DragDropEffects.Move);
        }

        /// <summary>
        /// Stop edititng selected when cancel is clicked
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        void CanelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.EnableEditBoxes(this.BooksList.SelectedIndex, false);
        }


        public void EnableEditBoxes(int index, bool bEnable)
        {
            // Does nothing: every edit-mode call made through here has no effect.
            return;
        }

        /// <summary>
        /// handler for open library button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OpenBtn_Click(object sender, RoutedEventArgs e)
        {

            // all file types are supported by star office convert them
            string openFileFilter = "PDF (*.pdf)|*.pdf|" +
                                    "WinWord (*.doc)|*.doc|" +
                                    "PowerPoint (*.ppt)|*.ppt|" +
                                    "Excel (*.xls)|*.xls|" +
                                    "Mellebex SDF (*.sdf)|*.sdf|" +
                                    "All files (*.*)|*.*";

            OpenFileDialog dlg = new OpenFileDialog();

            dlg.FileOk += new CancelEventHandler(OnOpen);
            
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;

            dlg.Filter = openFileFilter;
            dlg.DefaultExt = ".pdf";
  
            dlg.ShowDialog();
        }


        /// <summary>
        /// on open severla books
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnOpen(object sender, CancelEventArgs e)
        {
            OpenFileDialog dlg = (OpenFileDialog)sender;
           
            ((MainWindow)Application.Current.MainWindow).OpenDoc(dlg.FileName, true, (int)OpenDialogResult.OPEN_AND_RETURN);

            
        }

        private void MoveToComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // The handler is detached so that resetting the index and rebuilding the items does
            // not trigger a move.
            MoveToComboBox.SelectionChanged -= MoveToComboBox_SelectionChanged;
            MoveToComboBox.SelectedIndex = 0;

            // Index 0 is the "Move to" placeholder and is kept. Only the group entries after it
            // are removed.
            for (int i = MoveToComboBox.Items.Count-1; i >= 1; i--)
            {
                MoveToComboBox.Items.RemoveAt(i);
            }

            // Groups are listed only while books are selected, and the current group is listed
            // too.
            if (BooksList.SelectedItems.Count > 0)
            {
                ComboBoxItem myComboBoxItem;
                // re-populate the list
                foreach (BooksGroupInfo group in _currentLibrary.Groups)
                {
                    myComboBoxItem = new ComboBoxItem();
                    myComboBoxItem.Content = group.GroupName;
                    myComboBoxItem.Tag = group;

                    MoveToComboBox.Items.Add(myComboBoxItem);

                }
                MoveToComboBox.SelectedIndex = 0;
            }
            MoveToComboBox.SelectionChanged += MoveToComboBox_SelectionChanged;

        }

        private void MoveToComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the placeholder, so choosing it moves nothing.
            if ((MoveToComboBox.SelectedIndex < 1) ||
                (BooksList == null) ||
                 (BooksList.SelectedItems.Count <= 0))
            {
                return;
            }

            bool hasReadOnlyBooks = false;

            // first check if it this is a non-movable books
            foreach (BookInfo bk in BooksList.SelectedItems)
            {
                // One protected file name in the selection stops the whole move, with no message.
                if (bk.FilePathAndName.EndsWith("G10PhyscisWBP1.pdf", true, null) ||
                    bk.FilePathAndName.EndsWith("G10PhysicsP1.pdf", true, null) ||
                    bk.FilePathAndName.EndsWith("G10PhyscisWBP2.pdf", true, null) ||
                    bk.FilePathAndName.EndsWith("G10PhysicsP2.pdf", true, null) ||
                    bk.FilePathAndName.EndsWith("G10GeographyP1.pdf", true, null) ||
                    bk.FilePathAndName.EndsWith("G10GeographyP2.pdf", true, null))
                {
                    return;
                }
            }

            foreach (BookInfo bk in BooksList.SelectedItems)
            {
                // Books that are loading, marked for deletion or missing are left in place and
                // reported once after the loop.
                if (bk.BookStatus == LoadingStates.LOADING ||
                    bk.BS_markedForDeletion ||
                    bk.BookStatus == LoadingStates.NOT_FOUND)
                {
                    hasReadOnlyBooks = true;
                    continue;
                }

                // this book changed while it was being indexed
                if (bk.BookStatus == LoadingStates.INDEXING)
                    bk.bGroupChanged = true;

                _currentLibrary.moveBookToGroup(bk, this._currentGroup, (BooksGroupInfo)((ComboBoxItem)MoveToComboBox.SelectedItem).Tag);
            }
            // The selection is cleared before the refresh because the moved books are no longer in
            // this group.
            BooksList.UnselectAll();
           
            RefreshList();

            if (hasReadOnlyBooks)
            {
                MessageBox.Show("Read only books and books that are not fully loaded and indexed are not moved.");
            }

        }

        private void MoveToComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // The dropdown is reset to the placeholder without firing a move, so picking the same
            // group again raises a fresh selection change.
            MoveToComboBox.SelectionChanged -= MoveToComboBox_SelectionChanged;
            MoveToComboBox.SelectedIndex = 0;
            MoveToComboBox.SelectionChanged += MoveToComboBox_SelectionChanged;
        }

        private void GroupBtn_Click(object sender, RoutedEventArgs e)
        {
            parentControl.Focus();
            ContextMenu groupCommands = (ContextMenu)this.Resources["GroupCommands"];
            groupCommands.PlacementTarget = this.GroupBtn;
            groupCommands.IsOpen = true;
            

        }
        /// <summary>
        /// will check if a file with that name exists and, if it does, pick
        /// a new numbered name. newFileName will contain the
        /// new book file path and name
        /// </summary>
        /// <param name="originalFileName">original file full path and name</param>
        /// <param name="newFileName">new file full path and name to be set</param>
        /// <returns>return cancel, replace or rename</returns> 
        private ReplaceFileOptions checkAndGetNewFileName(string originalFileName, ref string newFileName)
        {

            // .sdf files keep their extension. Every other format, converted or not, gets a .pdf
            // name.
            string destinationFileFormat = originalFileName.EndsWith("sdf", true, null)  ? ".sdf" : ".pdf";

            // if we wanna change it and call this function the new name will be set
            if (newFileName == null)
                
                newFileName = _currentLibrary.LibraryPath + Path.GetFileNameWithoutExtension(originalFileName)
                              + destinationFileFormat;

            // make sure it doesn't aready exist in the library
            if (File.Exists(newFileName))
            {
                // check permissions
                // book is not in the library
                if (_currentLibrary.getBookInfoFromFileFullPath(newFileName) == null)
                {

                    try
                    {
                        File.Delete(newFileName);
                        return ReplaceFileOptions.AddNew;
                    }
                    catch (Exception e)
                    {}
                        
                }

                int index = 1;
                // Numbers count up from 1 until a free name is found. Example: with "book.pdf"
                // taken, it tries "book1.pdf", then "book2.pdf", and so on.
                do
                {
                    newFileName = _currentLibrary.LibraryPath + Path.GetFileNameWithoutExtension(originalFileName)
                                + index + destinationFileFormat;
                    index++;

                } while(File.Exists(newFileName));


                return ReplaceFileOptions.AddNew;
            }
            
            return ReplaceFileOptions.AddNew;
        }

        /// <summary>
        /// handler for mouse hover event inside a book
        /// we show it on the bottom of the window and allow
        /// you to drag and drop it to a group listed above
        /// </summary>
        private void BookThumbnail_DragEnter(object sender, DragEventArgs e)
        {
            BookInfo book = (BookInfo)((Image)sender).Tag;
            int index = this.BooksList.Items.IndexOf(book);

            // While dragging, the book under the mouse becomes the selection. The drop reads its
            // target position from that selection.
            this.BooksList.SelectedIndex = index;
        }

        private void BookThumbnail_DragLeave(object sender, DragEventArgs e)
        {
            // Leaving a thumbnail clears the selection, so a drop outside any book has index -1
            // and moves nothing.
            this.BooksList.SelectedIndex = -1;
        }

        /// <summary>
        /// handler for drop of thumbnail
        /// </summary>
        private void BookThumbnail_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.Serializable))
                return;

            // The adorner is removed before the data is checked against positions, so it goes away
            // even when no move happens.
            parentControl.DragAdorenerLayer.Remove(bookAdorner);

            DragInfoStruct dataObject = (DragInfoStruct)e.Data.GetData(DataFormats.Serializable);

            int dropIndex = BooksList.SelectedIndex;

            // A move happens only between two valid, different positions.
            if ((dataObject.DragIndex != dropIndex) &&
                dataObject.DragIndex != -1 && dropIndex != -1)
            {
                this._currentLibrary.moveBook(this._currentGroup, dataObject.DragBook, dataObject.DragIndex, dropIndex);
                this.RefreshList();
            }
            return;
        }

       
        /// <summary>
        /// handler for changes during drag
        /// </summary>
        private void DocThumbnail_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // The drag ends visually when the left button is released, another key state is
            // pressed, the drag is cancelled or Escape is pressed.
            if (e.KeyStates != DragDropKeyStates.LeftMouseButton || e.Action == DragAction.Cancel || e.EscapePressed == true)
            {
                parentControl.DragAdorenerLayer.Remove(bookAdorner);
            }
        }

        /// <summary>
        /// restore the fields that are displayed for book information
        /// </summary>
        private void DocThumbnail_MouseLeave(object sender, MouseEventArgs e)
        {
            // When the mouse leaves a thumbnail, the preview panel goes back to the selected book,
            // if one is selected.
            if (BooksList.SelectedIndex >= 0)
            {
                BookInfo book = (BookInfo)BooksList.Items.GetItemAt(BooksList.SelectedIndex);

                parentControl.BookThumbnailBorder.Visibility = Visibility.Visible;
                parentControl.BookThumbnail.Source = book.Thumbnail;
                parentControl.BookThumbnail.Tag = book;
                parentControl.BookTitleField.Visibility = Visibility.Visible;
                parentControl.BookTitleField.Text = book.InfoForThumbnail;
            }
        }


        /// <summary>
        /// Only AddNew and Cancel are checked by the worker.
        /// </summary>
        private enum ReplaceFileOptions
        {
            Replace,
            Rename,
            Cancel,
            AddNew
        }

        private enum AddTypes
        {
            COPY, MOVE, LINK
        }

        /// <summary>
        /// Carried as DataFormats.Serializable data from DocThumbnail_MouseDown to
        /// BookThumbnail_Drop.
        /// </summary>
        public struct DragInfoStruct
        {
            public int DragIndex;
            public BookInfo DragBook;
            public BookThumbnailAdorner bookAdorner;
            public BooksGroupInfo Group;
            public Point dragDxDy;
        }
    }
}
