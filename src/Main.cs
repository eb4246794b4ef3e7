using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Data.SQLite;
using System.Data;
using System.ComponentModel;
using System.Windows;
using ZensaVel.Sources.Dialogs;
namespace ZensaVel
{
    //the information of the currently opened library including the books and the groups
    public class LibraryInfo : IDisposable
    {
        private bool m_disposed;
        private String _libraryName;//name of the library to be opened

        private String _libRelativePath; //the directory which stores the library files

        private SearchDatabaseManager dbMan;

        //the currently selected book out of all the books in the currently opened library
        private BookInfo _selectedBook;

        //the currently selected group
        private BooksGroupInfo _currentGroup;

        //the last opened group
        private int _lastGroupIndex;

        //queue of books to be deleted
        private Queue<BookInfo> _booksToBeDeleted;
        
        //thread that is adding all books
        private BackgroundWorker _addBooksThread;

        //the connection to sqlite
        private SQLiteConnection connection;

        //the groups in this library
        private List<BooksGroupInfo> _groups;

        
         public  LibraryInfo(String libraryName)
        {
            _groups = new List<BooksGroupInfo>();
            _booksToBeDeleted = new Queue<BookInfo>();
            _libraryName = libraryName;
            _selectedBook = null;
            _currentGroup = null;
            dbMan = null;
            _lastGroupIndex = -1;            
            AddBooksThread = null;
            try
            {
                // The trailing backslash lets LibraryPath be joined directly with file names. For
                // a library named "Main" the database is
                // Documents\ZensaVel\Libraries\Main\Main.db.
                _libRelativePath = @"ZensaVel\Libraries\" + _libraryName + "\\";

                //library directory doesn't exist, then create it
                if(! Directory.Exists(LibraryPath))
                {
                    Directory.CreateDirectory(LibraryPath);
                }



                // The search manager is created before the connection is opened. Any failure up to
                // here is shown and then rethrown to the caller.
                dbMan = new SearchDatabaseManager(this); 
            }
            catch (Exception ex)
            {
                 String exceptionMessage =   "Exception at Library info constructor\r\n" + ex; 
                MessageDlgBox exceptionMessageBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, exceptionMessage);
                exceptionMessageBox.ShowDialog();
                throw ex;
            }


            // initConnection reports its own failures in a dialog and does not throw, so the
            // object can exist without an open connection.
            initConnection();
        }

         public SearchDatabaseManager SrchDBMan
         {
             get { return dbMan; }
         }
        
         public BackgroundWorker AddBooksThread
        {
            get
            {
                return _addBooksThread;
                
            }
            set
            {
                _addBooksThread = value;
            }
        }
        public BookInfo SelectedBook
        {
            get { 
                return _selectedBook;
            }
            set {
                _selectedBook = value;
                if(value != null)
                {
                    // Selecting a book also makes its parent group current. Setting null leaves
                    // CurrentGroup as it was.
                    CurrentGroup = _selectedBook.ParentGroup;
                }
            }
        
        }
        
        //ger or set the currently opened group in the left side
        public BooksGroupInfo CurrentGroup
        {
            get { 

                    return _currentGroup; 
            }

            set { _currentGroup = value; }
        }

  

        //finds a string with teh specific parameters
        public Hashtable find(String text, Dictionary<string, string> findOptions, int searchRange)
        {
            return dbMan.find(text, findOptions, searchRange);
        }






        //directory where the library files are stored
        public String LibraryPath
        {
            get
            {
                return MyDocumentsPath + "\\" + _libRelativePath;
            }


        }

        //returns the current user's documents directory
        public static String MyDocumentsPath
        {
            get
            {
                // Personal is the current user's My Documents folder.
                return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

        }


        // the library directory (relative to My Documents
        public String LibraryRelativePath
        {
            get
            {
                return _libRelativePath;
            }
        }


        //getter for the currently opened library name
        public String LibraryName
        {
            get
            {
                return _libraryName;
            }
        }

        //list of the groups available at the opened library

        internal List<BooksGroupInfo> Groups
        {
            get { return _groups; }
            set { _groups = value; }
        }





        #region ManipulateDB
       

        //add a new book to the library
        public void addBook(BooksGroupInfo group, BookInfo book)
        {
            group.BooksInfo.Add(book);
            book.ParentGroup = group;   

        }

        //queues a book for indexing
        public void indexBook(BookInfo book)
        {
            SrchDBMan.addBookToIndexingQ(book);
        }

        //add a new group to the currently opened library
        public void addGroup(BooksGroupInfo group)
        {

           
            //get the group posiotion (the new group is always the last one)
            int pos = 0;
          	SQLiteCommand command = new SQLiteCommand("select max(positionIndex) as posIndex from groups;", connection);
                    SQLiteDataReader rdr = command.ExecuteReader();
                    // max() gives NULL on an empty table, so the first group gets position 0.
                    // Otherwise the group goes one past the highest position, e.g. positions 0..3
                    // give 4.
                    if (rdr.Read() && !rdr.IsDBNull(rdr.GetOrdinal("posIndex")))
                    {
                        pos = rdr.GetInt32(rdr.GetOrdinal("posIndex")) + 1;
                   
                    }
                    rdr.Close();
                    command.Dispose();

           command = new SQLiteCommand("insert into groups (ID,name,positionIndex) values (@id,@name,@pos);", connection);
           command.Parameters.AddWithValue("@id", group.ID);
           command.Parameters.AddWithValue("@name", group.GroupName);
           command.Parameters.AddWithValue("@pos", pos);

            command.ExecuteNonQuery();
            
            
            
            command.Dispose();

            
            // The group is added to the in-memory list only after the insert succeeds, so a failed
            // insert leaves Groups unchanged.
            Groups.Add(group);
        }


        //deletes a goup (i.e. makes all the books in it unavailable)
        public void deleteGroup(BooksGroupInfo group)
        {
            //let's delete all books
            try
            {
                // Walk the list backwards because removeBook takes each book out of
                // group.BooksInfo, so a forward loop would skip every second book. If any removal
                // throws, the group stays in the database and in Groups, but the books already
                // removed stay removed.
                for (int i = group.BooksInfo.Count - 1; i >= 0; i--)
                {
                    removeBook(group, group.BooksInfo[i]);
                }

            }
            catch (Exception)
            {

                throw new Exception("Failed to delete some books in this group. The group will not be delted!");
               
            }

            //let's delete the group

            SQLiteCommand command = new SQLiteCommand("DELETE FROM groups WHERE ID=@id;", connection);
            command.Parameters.AddWithValue("@id", group.ID);
            command.ExecuteNonQuery();

        
            command.Dispose();
            
            int deletedIndex = Groups.IndexOf(group);
            Groups.Remove(group);
            // The group saved at exit for the next start must exist: a later one moves down by
            // one, and the deleted one itself gives way to the first group.
            if (_lastGroupIndex > deletedIndex)
                _lastGroupIndex--;
            else if (_lastGroupIndex == deletedIndex)
            {
                _lastGroupIndex = 0;
                _currentGroup = Groups[0];
            }
        }

        //checks whether any group of the library still holds a book with this name
        private bool doesBookExist(String docName)
        {
            foreach (BooksGroupInfo grp in _groups)
            {
                foreach (BookInfo book in grp.BooksInfo)
                {
                    if (book.DocumentName.Equals(docName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        //cleanups files from the pc
        private void cleanupFiles()
        {
            // Each book is dequeued before its files are handled, so a failed delete is not
            // retried. Delete errors are ignored one file at a time.
            while (_booksToBeDeleted.Count > 0)
            {
                BookInfo book = _booksToBeDeleted.Dequeue();

                //if there isn't any book that has that same name
                if (!doesBookExist(book.DocumentName))
                {

                    //delete thumbnails
                    if (File.Exists(book.FilePathAndName + ".png"))
                    {
                        try
                        {
                            File.Delete(book.FilePathAndName + ".png");
                        }
                        catch (Exception)
                        {


                        }
                    }


                    //delete indices files
                    String docName = Path.GetFileNameWithoutExtension(book.FilePathAndName);
                    // The thumbnail name appends ".png" to the full name, e.g. a.pdf gives
                    // a.pdf.png. The index file instead replaces the extension, so a.pdf gives
                    // a.ant in the same folder.
                    if (File.Exists(Path.GetDirectoryName(book.FilePathAndName) + @"\" + docName + ".ant"))
                    {
                        try
                        {
                            File.Delete(Path.GetDirectoryName(book.FilePathAndName) + @"\" + docName + ".ant");
                        }
                        catch (Exception)
                        {


                        }
                    }
                    //if the book is the library's own copy

                    if (File.Exists(book.FilePathAndName))
                    {

                        try
                        {
                            // The document itself is deleted only when it is the library's own
                            // copy in LibraryPath. Linked files and files elsewhere are left on disk.
                            if (book.FilePathAndName.StartsWith(LibraryPath))
                                File.Delete(book.FilePathAndName);

                        }
                        catch (Exception)
                        {


                        }
                    }
                }
            }
        }

        //removes a certain book from the library (it doesn't actually delete the document from the pc)
        public void removeBook(BooksGroupInfo group, BookInfo book)
        {

            lock (book.lockSynchObject)
            {

                // Books whose status is NOT_INDEXED are not queued, so cleanupFiles never touches
                // their files.
                if (book.BookStatus != LoadingStates.NOT_INDEXED)
                {
                    _booksToBeDeleted.Enqueue(book);
                }

                // The status is changed under the same lock the book object provides, before the
                // book leaves its group and the databases.
                book.BookStatus = LoadingStates.TO_BE_DELETED;
                group.BooksInfo.Remove(book);

                SrchDBMan.deleteBook(book);
                try
                {
                    // A failed delete here is ignored. The book is already gone from memory and
                    // from the search database.
                    SQLiteCommand command = new SQLiteCommand("DELETE FROM books WHERE ID=@id;", connection);
                    command.Parameters.AddWithValue("@id", book.ID);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
                catch (Exception)
                {


                }
            }




        }


        //moves a group from an index to another index
        public void moveGroup(BooksGroupInfo group, int newIndex)
        {
            // newIndex counts positions after the group is removed, so it must be between 0 and
            // Groups.Count after removal.
            Groups.Remove(group);
            Groups.Insert(newIndex, group);

            // Every group's positionIndex is rewritten as its list index, so stored positions stay
            // 0..n-1 in list order. A failed update skips only that group.
            for (int i = 0; i < Groups.Count(); i++)
            {
                try
                {
                    BooksGroupInfo gr = Groups[i];
                    String updatePosition = "update groups set positionIndex=@pos where ID=@id;";
                    SQLiteCommand command = new SQLiteCommand(updatePosition, connection);
                    command.Parameters.AddWithValue("@pos", i);
                    command.Parameters.AddWithValue("@id", gr.ID);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
                catch (Exception)
                {
                 
                }

            }


        }

        //moves book from an index to another
        public void moveBook(BooksGroupInfo group, BookInfo book, int fromIndex, int newIndex)
        {
            // fromIndex must be the book's current index. newIndex counts positions after the
            // removal.
            group.BooksInfo.RemoveAt(fromIndex);
            group.BooksInfo.Insert(newIndex, book);

          
              group.updateGroupContentsForDB(connection);      
        }
        public void moveBookToGroup(BookInfo book, BooksGroupInfo fromGroup, BooksGroupInfo toGroup)
        {
            fromGroup.BooksInfo.Remove(book);
            // The moved book always goes to the end of the target group. Both groups are written
            // back before the search database is told.
            toGroup.BooksInfo.Add(book);
            book.ParentGroup = toGroup;
    
            fromGroup.updateGroupContentsForDB(connection);
            toGroup.updateGroupContentsForDB(connection);
            SrchDBMan.moveBook(book, toGroup);
        }

        
       

        #endregion


        #region OpenClose
        //opens a library 
        public void Open()
        {
            //read all the Groups
            SQLiteCommand command = new SQLiteCommand("SELECT * from groups ORDER BY positionIndex ASC;", this.connection);
            // Groups are read in positionIndex order, so a list index matches the stored position
            // used by currentGroupIndex.
            SQLiteDataReader rdr = command.ExecuteReader();
            while (rdr.Read())
            {

                BooksGroupInfo group = new BooksGroupInfo();
                group.read(rdr);
                _groups.Add(group);
            }
            rdr.Close();
            command.Dispose();

            //read the inner books for each group
            foreach (BooksGroupInfo group in _groups)
            {
                group.readBooks(connection);
            }

            //read general information from the last opeing of this library
            command = new SQLiteCommand("SELECT * from general;", connection);
            rdr = command.ExecuteReader();
            {
                if (rdr.Read())
                {
                    int index = rdr.GetInt32(rdr.GetOrdinal("currentGroupIndex"));
                    // -1 means no group was open. Any other value must be a valid index into
                    // Groups, and lastReadBookIndex is only read in that case.
                    if (index != -1)
                    {
                        _currentGroup = Groups[index];
                        _lastGroupIndex = index;


                        //get last book read index
                        index = rdr.GetInt32(rdr.GetOrdinal("lastReadBookIndex"));
                        if (index != -1)
                        {
                            _currentGroup.LastReadBookIndex = index;
                        }
                        
                    }


                }
                rdr.Close();
                command.Dispose();


                // The indexing queue is started only after all groups and their books are loaded.
                dbMan.initIndexingQ();
            }

           
        }

        //updates the library info before closing it
        public void updateCurrentStatus()
        {
            // Indexing is stopped first (the index closes with it), so the statuses and indexed
            // pages saved below are the ones it stopped at.
            dbMan.Dispose();
            try
            {
                // The general row is written only when both a last group index and a current group
                // exist. It stores _lastGroupIndex with the current group's last read book.
                if (_lastGroupIndex != -1 && CurrentGroup != null)
                {

                    String updateStr = "update general set currentGroupIndex='" + _lastGroupIndex + "',lastReadBookIndex='" + _currentGroup.LastReadBookIndex + "';";
                    SQLiteCommand command = new SQLiteCommand(updateStr, connection);
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
                // An exception anywhere here skips the remaining group updates, but cleanupFiles
                // still runs.
                foreach (BooksGroupInfo group in Groups)
                {
                    group.updateBooksStatusForDB(connection);
                }

            }
            catch (Exception)
            {
            }

            // Queued file deletions happen only here, after the statuses are saved.
            cleanupFiles();
        }


        #endregion

        //update group Name to the database (name is an information needed when opening a library)
        public void updateGroupNameToDataBase(BooksGroupInfo grp)
        {
            try
            {
                String updateGroupname = "update groups set name=@name where ID=@id;";
                SQLiteCommand command = new SQLiteCommand(updateGroupname, connection);
                command.Parameters.AddWithValue("@name", grp.GroupName);
                command.Parameters.AddWithValue("@id", grp.ID);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception)
            {



            }

        }
        //add a new book to the database
        public void addBookToDatabase(BookInfo bk)
        {

            //check for the existence of the same book
            SQLiteCommand commandCheck = new SQLiteCommand("SELECT filePathAndName FROM books where ID=@id;", connection);
            commandCheck.Parameters.AddWithValue("@id", bk.ID);
            SQLiteDataReader rdr = commandCheck.ExecuteReader();
            // Read returns true when any row has this ID. In that case nothing is written.
            bool book_exists = rdr.Read();
            rdr.Close();
            commandCheck.Dispose();

            if (book_exists)
            {
                MessageBox.Show("Book already exists");
                return;
            }

            bk.addBookToDatabase(connection);
        }

        //get or set the info of the last opened group
        public int LastGroupIndex
        {
            get { return _lastGroupIndex; }
            set { _lastGroupIndex = value; }
        }

       

        //get the book with the specific book name
        public BookInfo getBookInfoFromName(String docName)
        {
            foreach (BooksGroupInfo grp in Groups)
            {
                foreach (BookInfo book in grp.BooksInfo)
                {
                    // The match ignores case, and the first match in group order wins.
                    if (book.DocumentName.Equals(docName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return book;
                    }
                }

            }

            return null;
        }
        //get the book with the specific book full path and name
        public BookInfo getBookInfoFromFileFullPath(String filePath)
        {
            foreach (BooksGroupInfo grp in Groups)
            {
                foreach (BookInfo book in grp.BooksInfo)
                {
                    // The match ignores case, and the first match in group order wins.
                    if (book.FilePathAndName.Equals(filePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return book;
                    }
                }

            }

            return null;
        }

        //connect or reconnect to the database of this library
        public void initConnection()
        {
            try
            {

                //try to open a connection to the existing database. If a problem happen, the connection will be opened to a new database (instead of the) 
                openConnectionSubFunction();

            }
            catch (Exception)
            {
                try
                {
                    //the connection needs to be closed to prevent SQLite from locking the DB so that we can write the DB again
                    closeConnection();
                    //copying a fresh copy of the database
                    String appStartPath = this.LibraryPath + this.LibraryName + ".db";

                    // FileMode.Create below overwrites any existing library file with the bundled
                    // database, so whatever the old file held is replaced.
                    Uri res = new Uri("/Resources/Main library.db",UriKind.Relative);

                    System.Windows.Resources.StreamResourceInfo sr = System.Windows.Application.GetResourceStream(res); 
                     
                    Stream stream = sr.Stream;
                    BinaryReader reader = new BinaryReader(stream);

                    Byte[] bytes = new Byte[stream.Length];

                    reader.Read(bytes, 0, bytes.Length);
                    reader.Close();

                    FileStream fs = new FileStream(appStartPath, FileMode.Create);

                    BinaryWriter writer =
                          new BinaryWriter(fs);

                    writer.Write(bytes);
                    writer.Close();

                    openConnectionSubFunction();
                }
                catch (Exception)
                {
                    String exceptionMessage = (App.mainTextResourceDictionary["CannotOpenDB"] as string) + "\n" + this.LibraryName + ".db";
                    MessageDlgBox exceptionMessageBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, exceptionMessage);
                    exceptionMessageBox.ShowDialog();
                }

                //copying the oiginal manual if it exists
                try
                {
                    String appStartPath = this.LibraryPath + "Zenrinix Manual.pdf";

                    Uri res = new Uri("/Resources/Zenrinix Manual.pdf", UriKind.Relative);

                    System.Windows.Resources.StreamResourceInfo sr = System.Windows.Application.GetResourceStream(res);

                    Stream stream = sr.Stream;
                    BinaryReader reader = new BinaryReader(stream);

                    Byte[] bytes = new Byte[stream.Length];

                    reader.Read(bytes, 0, bytes.Length);
                    reader.Close();

                    FileStream fs = new FileStream(appStartPath, FileMode.Create);

                    BinaryWriter writer =
                          new BinaryWriter(fs);

                    writer.Write(bytes);
                    writer.Close();
           
                }
                catch (Exception)
                {
                    
                 }

            }
        }
        private void openConnectionSubFunction()
        {

            // Any previous connection is closed before a new one replaces it.
            closeConnection();
            String dbfile = this.LibraryPath + this.LibraryName + ".db";



            connection = new SQLiteConnection("Data Source=" + dbfile);



            connection.Open();

            // Opening a missing file with SQLite makes a new empty database, so this query on
            // groups is what fails for a missing or unusable file and sends initConnection to its
            // fallback.
            SQLiteCommand command = new SQLiteCommand("select * from groups;", connection);
            SQLiteDataReader rdr = command.ExecuteReader();
            rdr.Close();
            command.Dispose();
        }

        #region IDisposable Members



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool calledByUser)
        {
            // After the first call, later Dispose calls do nothing.
            if (m_disposed == false)
            {

                closeConnection();

                if (dbMan != null)
                    dbMan.Dispose();
            }

            m_disposed = true;
        }

        ~LibraryInfo()
        {
            Dispose(false);
        }

        #endregion

        public void closeConnection()
        {
            //closing the current connection
            if (connection != null)
                connection.Close();
            // Resetting to null lets closeConnection be called any number of times.
            connection = null;
        }



    }



    #region library manager

    //manages all the libraries (creation, deletion, loading of libraries)
    public class LibraryManager
    {


        private LibraryInfo _currentLib; //the currently opened library
        public LibraryManager()
        {
            //open the main library
            try
            {
                _currentLib = new LibraryInfo(App.mainTextResourceDictionary["MainLibrary"] as string);

            }
            catch(Exception)
            {
                String errorOpenLibrary = App.mainTextResourceDictionary["ErrorOpen"] as string;
                MessageDlgBox exceptionMessageBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, errorOpenLibrary);
                exceptionMessageBox.ShowDialog(); 
             
                
                // When the main library cannot be opened, CurrentLib is null and callers must
                // check for that.
                _currentLib = null;
            
            }
        }

        public LibraryInfo CurrentLib
        {
            get { return _currentLib; }
            set { _currentLib = value; }
        }

    }
    #endregion

}
