/*
 * Builds, maintains and searches a SQLite word index for one library, kept in a file named from
 * the library's path and name. Books are queued, and one background thread at a time takes a book,
 * reads its words page by page and stores each word once in the words table and each position in
 * words_pos. When a book ends, the worker posts indexNextInQ back to the synchronization context
 * captured at construction, and that call starts the next book. find splits the search text into
 * words and runs a single-word, all-words or consecutive-words query. Indexing and searching share
 * the one connection and take turns by locking it; Dispose stops the worker through
 * terminateThread and waits on threadSynchObject before closing the connection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SQLite;
using System.Data;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Threading;

namespace ZensaVel
{
    /// <summary>
    /// Owns the index connection, the indexing queue and the worker thread; Dispose must run before
    /// the connection is dropped so the worker is not left indexing against a closed connection.
    /// </summary>
    public class SearchDatabaseManager:IDisposable
    {
        /// <summary>
        /// Lets closeConnection run only once, whichever of Dispose or the finalizer gets there
        /// first.
        /// </summary>
        private bool m_disposed = false;
        private SQLiteConnection connection;
        private LibraryInfo libInfo;
        /// <summary>
        /// The current worker; a new one is started only when forced or when this is null or has
        /// Stopped.
        /// </summary>
        private Thread indexingThread;
        /// <summary>
        /// Books waiting to be indexed; Dequeue on an empty queue throws, and indexNextInQ treats
        /// that throw as the end of the queue.
        /// </summary>
        private Queue<BookInfo> indexingQ;
        /// <summary>
        /// Captured in the constructor; indexBook posts indexNextInQ here so that the next book is
        /// taken off the queue on this context, not on the worker thread.
        /// </summary>
        SynchronizationContext _context;
        /// <summary>
        /// Both counters are incremented in indexPage under the connection lock and are not read in
        /// this class.
        /// </summary>
        private int nUniqueWords;
        private int nTotalWords;
        /// <summary>
        /// Held by indexBook for a whole book, so Dispose can wait for the worker by taking and
        /// releasing it.
        /// </summary>
        public object threadSynchObject;
        /// <summary>
        /// Set by Dispose, cleared at the start of each indexBook, and checked once per page and
        /// once per word so that a stop takes effect within one word.
        /// </summary>
        public bool terminateThread;
        /// <summary>
        /// The connection is opened before the context is captured, so the constructing thread's
        /// context is the one indexing posts back to.
        /// </summary>
        public SearchDatabaseManager(LibraryInfo li)
        {
            try
            {
                libInfo = li;
                connection = null;
                nUniqueWords = 0;
                nTotalWords = 0;
                indexingQ = new Queue<BookInfo>();
                initConnection();
                _context = SynchronizationContext.Current;
                threadSynchObject = new object();
            }
            catch (Exception e)
            {
                // The exception is shown and then thrown again, so the caller never receives a
                // manager whose constructor failed.
                MessageBox.Show("Exception at SearchDatabaseManager info constructor\r\n"+e.ToString());
                throw e;
            }
        }
        #region Dispose usage

        public void Dispose()
        {
            // Indexing stops, and its current book is let go, before the index connection closes;
            // with the queue emptied, no other book is started.
            indexingQ.Clear();
            terminateThread = true;
            // The empty lock blocks until indexBook releases threadSynchObject, which it does once
            // its page and word loops see terminateThread and return.
            lock (threadSynchObject) { }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // If called by user, call Dispose(true); If called by GC, call Dispose(false);
        protected void Dispose(bool calledByUser)
        {
            // The connection is closed the first time only; a second Dispose or a later finalizer
            // does nothing.
            if (!m_disposed)
            {
                closeConnection();
                m_disposed = true;
            }
        }
        // Call from Destructor: Dispose(false);
        ~SearchDatabaseManager()
        {
            // This path only closes the connection; it does not clear the queue or wait for the
            // worker as Dispose does.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// A new flat list on every get: every group in order, and every book of each group in
        /// order; changing the list does not change the library.
        /// </summary>
        public List<BookInfo> allLibBooks
        {
            get
            {
                List<BookInfo> val = new List<BookInfo>();
                foreach (BooksGroupInfo group in libInfo.Groups)
                {
                    foreach (BookInfo book in group.BooksInfo)
                    {
                        val.Add(book);
                    }
                }
                return val;
            }
        }
        /// <summary>
        /// Tries the existing index file first; on any failure the file is overwritten with the
        /// embedded resource database and opened again. A second failure shows the error and a
        /// localized message and returns without throwing, so the caller goes on with whatever
        /// connection is left.
        /// </summary>
        public void initConnection()
        {
            try
            {
                openConnectionSubFunction();
            }
            catch (Exception)
            {
                try
                {
                    // Drops whatever the failed attempt opened before the file is replaced.
                    closeConnection();               
                    // Plain concatenation, so LibraryPath must end with a separator: "books/" and
                    // "Main library" give "books/Main library index.db".
                    string indexFilePathAndName = libInfo.LibraryPath + libInfo.LibraryName + " index.db";
                    Uri resourceUri = new Uri("/Resources/Main library index.db", UriKind.RelativeOrAbsolute);
                    System.Windows.Resources.StreamResourceInfo sri = Application.GetResourceStream(resourceUri);
                    Stream stream = sri.Stream;
                    BinaryReader reader = new BinaryReader(stream);
                    // The whole resource is read into memory, then written out with
                    // FileMode.Create, which replaces any existing file.
                    byte[] bytes = new byte[stream.Length];
                    reader.Read(bytes, 0, bytes.Length);
                    reader.Close();
                    FileStream f = new FileStream(indexFilePathAndName, FileMode.Create);
                    BinaryWriter writer = new BinaryWriter(f);
                    writer.Write(bytes);
                    writer.Close();
                    
                    openConnectionSubFunction();
                }
                catch (Exception e)
                {
                    // Localized text from the application's resource dictionary, followed by the
                    // index file name.
                    string msg = (App.mainTextResourceDictionary["CannotOpenDB"] as string) + "\n" + libInfo.LibraryName+" index.db";
                    MessageBox.Show(e.ToString());
                    MessageBox.Show(msg);
                }
            }

        }

        /// <summary>
        /// Opens the index file and runs a select on book_name as a probe; SQLite creates an empty
        /// file for a missing path, so a file without that table throws here, which is what sends
        /// initConnection to copy the resource.
        /// </summary>
        private void openConnectionSubFunction()
        {
            closeConnection();
            string databaseFilePathAndName = libInfo.LibraryPath + libInfo.LibraryName + " index.db";
            connection = new SQLiteConnection("Data Source=" + databaseFilePathAndName);
            connection.Open();
            SQLiteCommand command = new SQLiteCommand("select * from book_name;", connection);
            SQLiteDataReader SQLReader = command.ExecuteReader();
            SQLReader.Close();
            command.Dispose();
        }
        /// <summary>
        /// Can be called any number of times; afterwards connection is null until
        /// openConnectionSubFunction runs again.
        /// </summary>
        public void closeConnection()
        {
            if (connection != null)
            {
                connection.Close();
            }
            connection = null;
        }
        /// <summary>
        /// Queues books that were never indexed and books left INDEXING, which indexBook resumes
        /// from their last indexed page. The final forced call starts a worker even when an
        /// indexing thread object already exists.
        /// </summary>
        public void initIndexingQ()
        {
            foreach (BookInfo book in allLibBooks)
            {
                if (book.BookStatus == LoadingStates.NOT_INDEXED || book.BookStatus == LoadingStates.INDEXING)
                {
                    addBookToIndexingQ(book);
                }
            }
            indexNextInQ(true);
        }
        /// <summary>
        /// Enqueues, then starts a worker only when no worker exists or the last one has Stopped;
        /// otherwise the running chain picks the book up later.
        /// </summary>
        public void addBookToIndexingQ(BookInfo book)
        {
            indexingQ.Enqueue(book);
            indexNextInQ(false);
        }
        /// <summary>
        /// The parameter is an object so this method can be passed to SynchronizationContext.Post
        /// as a callback. The loop skips books that are TO_BE_DELETED or READY_TO_DELETE and stops
        /// at an empty queue or a null entry. For example, with A (TO_BE_DELETED) and B queued, A
        /// is dropped and a worker starts on B.
        /// </summary>
        private void indexNextInQ(object forceNewThread)
        {
            // A forced call comes from a worker that is finishing; the other calls must not start
            // a second worker while one is running.
            if ((bool)forceNewThread || indexingThread == null || indexingThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                if (indexingQ.Count > 0)
                {
                    BookInfo book;
                    while (true)
                    {
                        try
                        {
                            // On an empty queue Dequeue throws InvalidOperationException; the
                            // catch turns that into a null book, and the method returns.
                            book = indexingQ.Dequeue();
                            if (book != null)
                            {
                                if (book.BookStatus == LoadingStates.TO_BE_DELETED)
                                {
                                    continue;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            book = null;
                        }
                        if (book != null)
                        {
                            if (book.BookStatus != LoadingStates.READY_TO_DELETE)
                            {
                                break;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    // Thread.Start takes a single object, so the connection and the book travel
                    // together in this struct.
                    SearchParameters sp = new SearchParameters();
                    sp.connection = this.connection;
                    sp.bookInfo = book;

                    indexingThread = new Thread(indexBook);
                    // A background thread does not keep the process alive, and the lower priority
                    // leaves the UI thread ahead of indexing.
                    indexingThread.IsBackground = true;
                    indexingThread.Priority = ThreadPriority.BelowNormal;
                    indexingThread.Start(sp);

                }
            }

        }
        //==========================================================================================================
        private void indexBook(object param)
        {
            // Runs on the worker thread. A book left INDEXING resumes at the page after
            // LastIndexedPage; any other book is registered in book_name and indexed from page 1,
            // unless it is already there, in which case it is only marked INDEXED. Each page is
            // then read word by word, and a new worker is posted on each path except a stop or a
            // deletion.
            this.terminateThread = false;
            lock (threadSynchObject)
            {
                SearchParameters sp = (SearchParameters)param;
                // Nothing is left to index. A book waiting for deletion is moved to
                // READY_TO_DELETE so that its deletion can go ahead, and the next queued book is
                // started.
                if (sp.bookInfo.BookStatus == LoadingStates.INDEXED || sp.bookInfo.BS_markedForDeletion)
                {
                    if (sp.bookInfo.BookStatus == LoadingStates.TO_BE_DELETED)
                    {
                        sp.bookInfo.BookStatus = LoadingStates.READY_TO_DELETE;
                    }
                    _context.Post(indexNextInQ, true);
                    return;
                }
                // -1 tells the catch below that no page was started, so LastIndexedPage must stay
                // as it is.
                int startPageIndex = -1;
                ZenrinixDoc oDoc = null;
                try
                {
                    oDoc = ZenrinixDoc.getTheRightZenrinixDoc(sp.bookInfo.FilePathAndName);
                    oDoc.openForDataAccessOnly(sp.bookInfo.FilePathAndName);
                    

                    if (sp.bookInfo.BookStatus == LoadingStates.INDEXING)
                    {
                        // LastIndexedPage 4 gives page 5, whose rows are deleted before it is read
                        // again; LastIndexedPage equal to NPages finishes the book;
                        // LastIndexedPage -1 gives 0, which the else below turns into page 1 with
                        // nothing to delete.
                        startPageIndex = sp.bookInfo.LastIndexedPage + 1;
                        if (startPageIndex > sp.bookInfo.NPages)
                        {
                            sp.bookInfo.BookStatus = LoadingStates.INDEXED;
                            oDoc.Dispose();
                            oDoc = null;
                            _context.Post(indexNextInQ, true);
                            return;
                        }
                        if (startPageIndex > 0)
                        {
                            // The index connection is used by one thread at a time.
                            lock (connection)
                            {
                                // Rows of a partly indexed page are removed so that indexing it
                                // again does not store its words twice.
                                string deleteCommand = "delete from words_pos where book_index=" + sp.bookInfo.ID + " and page_no=" + startPageIndex + ";";
                                SQLiteCommand command = new SQLiteCommand(deleteCommand, connection);
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }
                        }
                        else
                        {
                            startPageIndex = 1;
                        }
                    }
                    else
                    {
                        lock (connection)
                        {
                            // A book_name row for this document ID means the book was already
                            // registered, so it is only marked INDEXED.
                            SQLiteCommand command = new SQLiteCommand("select * from book_name where bookindex=" + oDoc.ID + ";", connection);
                            SQLiteDataReader SQLReader = command.ExecuteReader();
                            if (SQLReader.Read())
                            {
                                SQLReader.Close();
                                command.Dispose();
                                sp.bookInfo.BookStatus = LoadingStates.INDEXED;
                                oDoc.Dispose();
                                oDoc = null;
                                _context.Post(indexNextInQ, true);
                                return;
                            }
                            SQLReader.Close();
                            command.Dispose();
                            // Set before the insert, so a later failure or stop leaves the book
                            // INDEXING and initIndexingQ queues it again.
                            sp.bookInfo.BookStatus = LoadingStates.INDEXING;
                            int groupID = sp.bookInfo.ParentGroup.ID;
                            command = new SQLiteCommand("insert into book_name (bookindex,name,stage) values (@bookindex,@name,@stage);", sp.connection);
                            command.Parameters.AddWithValue("@bookindex", oDoc.ID.ToString());
                            command.Parameters.AddWithValue("@name", oDoc.DocumentName);
                            // The stage column holds the group ID; moveBook changes it and a group
                            // search filters on it.
                            command.Parameters.AddWithValue("@stage", groupID.ToString());
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                        startPageIndex = 1;
                    }
                    // Options for the word iterator, passed as the strings from bool.ToString: no
                    // case matching, and diacritics and hamza ignored.
                    var findOptions = new Dictionary<string, string>();
                    findOptions["matchCase"] = false.ToString();
                    findOptions["ignoreDiac"] = true.ToString();
                    findOptions["ignoreHamza"] = true.ToString();
                    // Ends after the last page or as soon as terminateThread is set; the loop
                    // variable keeps the current page for the catch.
                    for (; startPageIndex <= oDoc.NPages && !terminateThread; startPageIndex++)
                    {
                        // A deletion request is checked once per page; after the break, the final
                        // check below decides whether another book is started.
                        if (sp.bookInfo.BookStatus == LoadingStates.TO_BE_DELETED)
                        {
                            oDoc.Dispose();
                            oDoc = null;
                            sp.bookInfo.BookStatus = LoadingStates.READY_TO_DELETE;
                            break;
                        }
                        // Set one below the page before the page is read and raised to the page
                        // after it, so page 7 first records 6 and then 7, and a stop in between
                        // resumes at page 7.
                        sp.bookInfo.LastIndexedPage = startPageIndex - 1;
                        var wordIterator = oDoc.getWordIterator(startPageIndex, oDoc.ReadingDirection, true, findOptions);
                        indexPage(oDoc, wordIterator);
                        // A group change made while the book is indexing is written to book_name
                        // here, then cleared so it is written once.
                        if (sp.bookInfo.bGroupChanged)
                        {
                            moveBook(sp.bookInfo, sp.bookInfo.ParentGroup);
                            sp.bookInfo.bGroupChanged = false;
                        }
                        if (!terminateThread)
                        {
                            sp.bookInfo.LastIndexedPage = startPageIndex;
                            sp.bookInfo.updateIndexedPageOnUI();
                        }
                    }
                }
                catch (System.Exception)
                {
                    // The page being indexed is not complete, so resume starts at it again. A
                    // failure before the first page leaves the resume point as it was.
                    if (startPageIndex != -1)
                        sp.bookInfo.LastIndexedPage = startPageIndex - 1;
                    // The book is left as INDEXING so that initIndexingQ queues it again, and the
                    // next queued book is started.
                    sp.bookInfo.BookStatus = LoadingStates.INDEXING;
                    _context.Post(indexNextInQ, true);
                    return;
                }
                finally
                {
                    // oDoc is null when an early path already disposed it, so each document is
                    // disposed once.
                    if (oDoc != null)
                    {
                        oDoc.Dispose();
                    }
                    oDoc = null;
                }
                // A book only becomes INDEXED when it was neither stopped nor marked for deletion.
                // Otherwise it stays INDEXING for a later resume. Only this path, a failure and the
                // early returns above start the next queued book.
                if (!sp.bookInfo.BS_markedForDeletion && !terminateThread)
                {
                    sp.bookInfo.BookStatus = LoadingStates.INDEXED;
                    _context.Post(indexNextInQ, true);
                }
            }
            
            
        }
        /// <summary>
        /// Reads words until the iterator returns null or terminateThread is set, keeps those
        /// filterWord accepts with 3 to 30 characters, and stores each one's position. Any
        /// exception is shown and swallowed, so indexBook goes on to the next page as if this one
        /// succeeded.
        /// </summary>
        private void indexPage(ZenrinixDoc doc , ZenrinixDocWordIterator wordIterator)
        {
            try
            {
                while (true)
                {
                    string text = wordIterator.getNextWord();
                    if (text == null || terminateThread) break;
                    text = filterWord(text);
                    if (text != null)
                    {
                        // filterWord already returns at least 3 characters, so only the 30 limit
                        // drops words here.
                        if (text.Length <= 30 && text.Length >= 3)
                        {
                            // The index connection is used by one thread at a time, here one
                            // word at a time, so a search waits for no more than one word.
                            lock (connection)
                            {
                                nTotalWords++;
                                // findWord returns -1 for a word not yet stored; insertUniqueWord
                                // then adds it and reads back its new id.
                                int wordIndex = findWord(text);
                                if (wordIndex == -1)
                                {
                                    nUniqueWords++;
                                    wordIndex = insertUniqueWord(text);
                                }
                                // The block number stored by indexing is 0 for every word.
                                insertWordId(wordIndex, doc.ID, wordIterator.CurrentPageIndexB1,0, wordIterator.CurrentLineIndex, wordIterator.CurrentWordIndex, wordIterator.IsCurWordLastWord);
                            }
                        }
                    }

                }
                wordIterator = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Removes the book's book_name row and all its words_pos rows; the shared words rows stay,
        /// since other books may use them.
        /// </summary>
        public void deleteBook(BookInfo book)
        {
            lock (connection)
            {
                string commandString = "delete from book_name where bookindex=" + book.ID + ";";
                SQLiteCommand command = new SQLiteCommand(commandString, connection);
                command.ExecuteNonQuery();
                command.Dispose();

                commandString = "delete from words_pos where book_index=" + book.ID + ";";
                command = new SQLiteCommand(commandString, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }

        }
        /// <summary>
        /// Rewrites the book's stage to the new group ID, so group searches find it under its new
        /// group.
        /// </summary>
        public void moveBook(BookInfo book, BooksGroupInfo toGroup)
        {
            lock (connection)
            {
                string commandString = "update book_name set stage="+toGroup.ID+" where bookindex=" + book.ID;
                SQLiteCommand command = new SQLiteCommand(commandString, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }

        }
        //==========================================================================================================
        private int findWord(string word)
        {
            // LIKE with no wildcard acts as a case-insensitive equality here, because filterWord
            // keeps only letters and digits. Returns the first matching id, or -1 when none
            // matches or the query fails.
            try
            {
                SQLiteCommand command = new SQLiteCommand("select id from words where word like @word;", connection);
                command.Parameters.AddWithValue("@word", word);
                SQLiteDataReader SQLReader = command.ExecuteReader();
                if (!SQLReader.Read())
                {
                    SQLReader.Close();
                    command.Dispose();
                    return -1;
                }
                else
                {
                    Object idOb = SQLReader[0];
                    int theID = int.Parse(idOb.ToString());
                    SQLReader.Close();
                    command.Dispose();
                    return theID;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error with word (" + word + ")");
                return -1;
            }
         }
        private int insertUniqueWord(string word)
        {
            try
            {
                // The id is not taken from the insert; the word is looked up again after it, so a
                // failed insert also ends in a lookup.
                SQLiteCommand command = new SQLiteCommand("insert into words (word) values (@word);", connection);
                command.Parameters.AddWithValue("@word", word);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception)
            {
                MessageBox.Show("Error with word (" + word + ")");               
            }
            return findWord(word);

       }
        private void insertWordId(int wordId, int bookIndex, int pageNo, int blockNo, int lineNo, int wordNo, bool bLastWord)
        {
            // The last-word flag is stored as 1 or 0, which the searches read back with GetChar.
            int bit = (bLastWord) ? 1 : 0;
            string commandString = "insert into words_pos (word_id,book_index,page_no,block_no,line_no,word_no, last_word) values (" + wordId + "," + bookIndex + "," + pageNo + "," + blockNo + "," + lineNo + "," + wordNo + "," + bit + ");";
            SQLiteCommand command = new SQLiteCommand(commandString, connection);
            command.ExecuteNonQuery();
            command.Dispose();
        }
        /// <summary>
        /// Lowercases the word, trims characters that are not letters or digits from both ends, and
        /// rejects it when fewer than 3 characters remain or any inner character is not a letter or
        /// digit. For example, "(Hello)," gives "hello", "ab." gives null, and "don't" gives null
        /// because of the apostrophe.
        /// </summary>
        private string filterWord(string word)
        {
            int startPos = 0;
            word = word.ToLower();

            for (startPos = 0; startPos < word.Length; startPos++)
            {
                if (Char.IsLetterOrDigit(word[startPos])) break;
            }
            if (startPos > 0)
            {
                Console.WriteLine(word);

            }
            // Rejects the word when fewer than 3 characters remain from startPos: with length 5
            // and startPos 3, 3 >= 3 holds, and only 2 characters remain.
            if (startPos >= word.Length - 2)
            {
                return null;
            }
            int endPos;
            for (endPos = (word.Length - 1); endPos > startPos; endPos--)
            {
                if (Char.IsLetterOrDigit(word[endPos])) break;
            }

            // A span where endPos is at most one past startPos holds no more than 2 characters, so
            // it is rejected.
            if ((endPos - startPos) <= 1)
            {
                return null;
            }
            for (int i = startPos; i <= endPos; i++)
            {
                if (!Char.IsLetterOrDigit(word[i]))
                {
                    return null;
                }
            }
            return word.Substring(startPos, endPos - startPos + 1);

        }
        //==========================================================================================================
        public Hashtable find(string text,Dictionary<string,string> findOptions,int searchRange)
        {
            // Spaces, commas and periods split the text, and each piece goes through
            // ZenrinixDoc.filterWord with the caller's options; pieces of length 0 are dropped.
            // findOptions must contain "wholeWord", and "ConsecutiveWords" when there are several
            // words, or the Dictionary indexer throws KeyNotFoundException. The result maps book
            // name to a Hashtable that maps a page-number string to its PageSearchResult.
            string[] words = text.Split(new char[] { ' ', ',', '.' });
            List<string> wordsList = new List<string>();
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = ZenrinixDoc.filterWord(words[i], findOptions,false);
                if (words[i].Length > 0) wordsList.Add(words[i]);
            }
            words = wordsList.ToArray();
            // Text of separators alone holds no word, so nothing matches.
            if (words.Length == 0)
            {
                return new Hashtable();
            }
            // The index connection is used by one thread at a time, so indexing waits while
            // the search runs.
            lock (connection)
            {
                // searchRange 1 limits the search to the selected book, 2 to the current group,
                // and any other value searches every book.
                if (words.Length == 1)
                {
                    return searchForSingleWord(words[0], findOptions, searchRange);
                }
                else
                {
                    if(findOptions["ConsecutiveWords"].Equals(true.ToString()))
                    {
                        return searchForMultiConsecutiveWords(words, findOptions, searchRange);
                    }
                    else
                    {
                        return searchForMultiWords(words, findOptions, searchRange);
                    }
                
                }
            }
        }
        private string getWordIDsForWord(string word,Dictionary<string,string> findOptions, int searchRange)
        {
            string lookupWord;
            // Unless wholeWord is "True", the word is wrapped in % and matches any stored word
            // containing it, so "book" also matches "notebook".
            if (!findOptions["wholeWord"].Equals(true.ToString()))
            {
                lookupWord = "%" + word + "%";
            }
            else
            {
                lookupWord = word;
            }
            // Returns every matching id joined by commas, such as "12,40,41", ready for the IN
            // list of the position queries.
            SQLiteCommand command = new SQLiteCommand("select id from words w where word like @word;", connection);
            command.Parameters.AddWithValue("@word", lookupWord);
            SQLiteDataReader SQLReader = command.ExecuteReader();
            StringBuilder builder = new StringBuilder();
            int idOrd = SQLReader.GetOrdinal("id");
            while (SQLReader.Read())
            {
                if (builder.Length > 0)
                {
                    builder.Append(',');
                }
                builder.Append(SQLReader.GetInt64(idOrd));
            }
            SQLReader.Close();
            command.Dispose();
            return builder.ToString();
        }
        private Hashtable searchForSingleWord(string word,Dictionary<string,string> findOptions, int searchRange)
        {
            // Runs one position query for the chosen range and groups its rows by book name and
            // then by page. Range 1 with no selected book or an ID of -1, or range 2 with no
            // current group, returns an empty table.
            string ids = getWordIDsForWord(word, findOptions, searchRange);
            
            SQLiteCommand command;
            Hashtable returnData = new Hashtable();
            Hashtable pagesHashTable;
            PageSearchResult pageSearchResult;
            DBWordSearchResult wordSearchResult;
            string pageNoStr;
            int bookindex;
            if (searchRange==1)
            {
                if(libInfo.SelectedBook==null || (bookindex=libInfo.SelectedBook.ID)==-1)
                {
                    return returnData;
                }
                string commandString = "select bn.name,wp.page_no, wp.block_no, wp.line_no, wp.word_no,wp.last_word from words_pos wp inner join book_name bn on wp.book_index=bn.bookindex where bn.bookindex=" + bookindex + " and wp.word_id in (" + ids + ");";
                command = new SQLiteCommand(commandString, this.connection);
            }
            else if(searchRange==2)
            {
                if(libInfo.CurrentGroup==null)
                {
                    return returnData;
                }
                int categId=libInfo.CurrentGroup.ID;
                string commandString = "select bn.name,wp.page_no, wp.block_no, wp.line_no, wp.word_no,wp.last_word from words_pos wp inner join book_name bn on wp.book_index=bn.bookindex where bn.stage=" + categId + " and wp.word_id in (" + ids + ");";
                command = new SQLiteCommand(commandString, connection);
            }
            else
            {
                 command = new SQLiteCommand("select bn.name,wp.page_no, wp.block_no, wp.line_no, wp.word_no,wp.last_word from words_pos wp inner join book_name bn on wp.book_index=bn.bookindex where wp.word_id in (" + ids + ");", connection);
            }
            SQLiteDataReader SQLReader = command.ExecuteReader();
            int nameOrd = SQLReader.GetOrdinal("name");
            int pageOrd = SQLReader.GetOrdinal("page_no");
            int blockOrd = SQLReader.GetOrdinal("block_no");
            int lineOrd = SQLReader.GetOrdinal("line_no");
            int wordOrd = SQLReader.GetOrdinal("word_no");
            int lastWordOrd=SQLReader.GetOrdinal("last_word");
            while (SQLReader.Read())
            {
                pagesHashTable = (Hashtable)returnData[SQLReader.GetString(nameOrd)];
                if (pagesHashTable == null)
                {
                    pagesHashTable = new Hashtable();
                    returnData[SQLReader.GetString(nameOrd)] = pagesHashTable;
                }
                pageNoStr = SQLReader.GetString(pageOrd);
                pageSearchResult = (PageSearchResult)pagesHashTable[pageNoStr];
                if (pageSearchResult == null)
                {
                    pageSearchResult = new PageSearchResult();
                    pageSearchResult.wordsList = new List<DBWordSearchResult>();
                    pagesHashTable[pageNoStr] = pageSearchResult;
                    // Bit 0 marks the first search word as found on the page;
                    // subMultiWordSearchFunction sets one higher bit for each later word.
                    pageSearchResult.foundWordFlags = 0x01;
                    pageSearchResult.pageNo = pageNoStr;
                }
                wordSearchResult = new DBWordSearchResult();
                wordSearchResult.blockNo = int.Parse(SQLReader.GetString(blockOrd));
                wordSearchResult.lineNo = int.Parse(SQLReader.GetString(lineOrd));
                wordSearchResult.wordNo = int.Parse(SQLReader.GetString(wordOrd));
                // A last_word value of 0 reads as false; any other value reads as true.
                wordSearchResult.lastWord = (SQLReader.GetChar(lastWordOrd) == 0) ? false : true;
                // searchWordIndex is the position of the matching word in the search text, here 0.
                wordSearchResult.searchWordIndex = 0;
                wordSearchResult.nextLinked = false;
                wordSearchResult.prevLinked = false;
                pageSearchResult.wordsList.Add(wordSearchResult);
            }
            SQLReader.Close();
            command.Dispose();
            return returnData;
        }
        private Hashtable subMultiWordSearchFunction(string[] words,Dictionary<string,string> findOptions, int searchRange)
        {
            // Starts from the first word's results and, for each later word i, adds its hits only
            // to pages already present, setting bit i with wordFlag 0x02, 0x04, 0x08 and so on.
            // Pages lacking a later word keep that bit clear, so the callers filter on the flags.
            Hashtable dataTable = searchForSingleWord(words[0],findOptions, searchRange);
            Hashtable pagesHashTable;
            PageSearchResult pageSearchResult;
            DBWordSearchResult wordSearchResult;
            string ids;
            long wordFlag = 0x02;
            for (int i = 1; i < words.Length; i++)
            {
                ids = getWordIDsForWord(words[i],findOptions,searchRange);
                int nameOrd, pageOrd, blockOrd, lineOrd, wordOrd,lastWordOrd;
                SQLiteCommand command;

                int bookindex;
                if (searchRange == 1)
                {
                    // These checks match searchForSingleWord's, which has already returned an
                    // empty table in these cases.
                    if (libInfo.SelectedBook == null || (bookindex = libInfo.SelectedBook.ID) == -1)
                    {
                        return dataTable;
                    }
                    string commandString = "select bn.name,wp.page_no, wp.block_no, wp.line_no, wp.word_no,wp.last_word from words_pos wp inner join book_name bn on wp.book_index=bn.bookindex where bn.bookindex=" + bookindex + " and wp.word_id in (" + ids + ");";
                    command = new SQLiteCommand(commandString, connection);
                }
                else if (searchRange == 2)
                {
                    if (libInfo.CurrentGroup == null)
                    {
                        return dataTable;
                    }
                    int categId = libInfo.CurrentGroup.ID;
                    string commandString = "select bn.name,wp.page_no, wp.block_no, wp.line_no, wp.word_no,wp.last_word from words_pos wp inner join book_name bn on wp.book_index=bn.bookindex where bn.stage=" + categId + " and wp.word_id in (" + ids + ");";
                    command = new SQLiteCommand(commandString, connection);
                }
                else
                {
                    command = new SQLiteCommand("select bn.name,wp.page_no, wp.block_no, wp.line_no, wp.word_no,wp.last_word from words_pos wp inner join book_name bn on wp.book_index=bn.bookindex where wp.word_id in (" + ids + ");", connection);
                }
                SQLiteDataReader SQLReader = command.ExecuteReader();
                nameOrd = SQLReader.GetOrdinal("name");
                pageOrd = SQLReader.GetOrdinal("page_no");
                blockOrd = SQLReader.GetOrdinal("block_no");
                lineOrd = SQLReader.GetOrdinal("line_no");
                wordOrd = SQLReader.GetOrdinal("word_no");
                lastWordOrd = SQLReader.GetOrdinal("last_word");
                
                while (SQLReader.Read())
                {
                    pagesHashTable = (Hashtable)dataTable[SQLReader.GetString(nameOrd)];
                    // Hits on a book or page with no first-word hit are skipped, since such a page
                    // could never hold all the words.
                    if (pagesHashTable != null)
                    {
                        pageSearchResult = (PageSearchResult)pagesHashTable[SQLReader.GetString(pageOrd)];
                        if (pageSearchResult != null)
                        {
                            pageSearchResult.foundWordFlags = pageSearchResult.foundWordFlags | wordFlag;
                            wordSearchResult = new DBWordSearchResult();
                            wordSearchResult.blockNo = int.Parse(SQLReader.GetString(blockOrd));
                            wordSearchResult.lineNo = int.Parse(SQLReader.GetString(lineOrd));
                            wordSearchResult.wordNo = int.Parse(SQLReader.GetString(wordOrd));
                            wordSearchResult.lastWord = (SQLReader.GetChar(lastWordOrd) == 0) ? false : true;
                            wordSearchResult.searchWordIndex = i;
                            wordSearchResult.nextLinked = false;
                            wordSearchResult.prevLinked = false;
                            pageSearchResult.wordsList.Add(wordSearchResult);
                        }
                    }
                }
                SQLReader.Close();
                command.Dispose();
                wordFlag = wordFlag * 2;
            }
            return dataTable;
        }

        private Hashtable searchForMultiWords(string[] words, Dictionary<string, string> findOptions, int searchRange)
        {
            // Keeps only the pages whose flags equal 2^n - 1, meaning every word was found there:
            // with 3 words a page needs 7, so flags 5 (0b101) drop it. Books left with no pages
            // are removed.
            Hashtable dataTable = subMultiWordSearchFunction(words, findOptions, searchRange);
            Hashtable pagesHashTable;
            List<string> workList;
            List<string> booksToBeRemovedList = new List<string>();
            foreach (string bookName in dataTable.Keys)
            {
                pagesHashTable = (Hashtable)dataTable[bookName];
                workList = new List<string>();
                foreach (PageSearchResult pageRes in pagesHashTable.Values)
                {
                    if (pageRes.foundWordFlags != (long)(Math.Pow(2, words.Length) - 1))
                    {
                        workList.Add(pageRes.pageNo);
                    }
                }
                // Removals wait until each loop ends, because a Hashtable enumerator throws if the
                // table changes during enumeration.
                foreach (string pageNo in workList)
                {
                    pagesHashTable.Remove(pageNo);
                }

                if (pagesHashTable.Count == 0)
                {
                    booksToBeRemovedList.Add(bookName);
                }
            }
            foreach (string bookName in booksToBeRemovedList)
            {
                dataTable.Remove(bookName);
            }
            return dataTable;
        }
        private Hashtable searchForMultiConsecutiveWords(string[] words, Dictionary<string, string> findOptions, int searchRange)
        {
            // Applies the same all-words filter, then for each pair of neighbouring search words
            // keeps only the hits that link up. A hit on word k links to a hit on word k+1 in the
            // same block on the same line extraSpaces positions later, or, when the first is the
            // last word of its line, to word 1 of the next line. Unlinked hits are removed, then
            // pages with no hits and books with no pages.
            Hashtable dataTable = subMultiWordSearchFunction(words, findOptions, searchRange);
            Hashtable pagesHashTable;
            List<string> workList;
            List<string> booksToBeRemovedList = new List<string>();

            List<DBWordSearchResult> workListWords1;
            List<DBWordSearchResult> workListWords2;
            DBWordSearchResult wordSR1, wordSR2;
            int extraSpaces =1;
            BookInfo book;
            foreach (string bookName in dataTable.Keys)
            {
                book = libInfo.getBookInfoFromName(bookName);
                // For a file path ending in "sdf", in any case, the second word must be two
                // positions after the first instead of one.
                if(book.FilePathAndName.EndsWith("sdf",true,null))
                {
                    extraSpaces=2;
                }
                else
                {
                    extraSpaces = 1;
                }
                pagesHashTable = (Hashtable)dataTable[bookName];
                workList = new List<string>();
                foreach (PageSearchResult pageRes in pagesHashTable.Values)
                {
                    if (pageRes.foundWordFlags != (long)(Math.Pow(2, words.Length) - 1))
                    {
                        workList.Add(pageRes.pageNo);
                    }
                    else
                    {
                        for (int wordNo = 0; wordNo < words.Length - 1; wordNo++)
                        {
                            int firstSearchWordIndex = wordNo;
                            int secondSearchWordIndex = firstSearchWordIndex + 1;
                            workListWords1 = getResultsForIndex(pageRes, firstSearchWordIndex);
                            workListWords2 = getResultsForIndex(pageRes, secondSearchWordIndex);
                            for (int i = 0; i < workListWords1.Count; i++)
                            {
                                wordSR1 = workListWords1[i];
                                for (int j = 0; j < workListWords2.Count; j++)
                                {
                                    wordSR2 = workListWords2[j];
                                    if (wordSR1.blockNo == wordSR2.blockNo)
                                    {
                                        if ((wordSR1.lineNo == wordSR2.lineNo && wordSR1.wordNo == wordSR2.wordNo - extraSpaces) ||
                                            (wordSR1.lastWord && wordSR1.lineNo == wordSR2.lineNo - 1 && wordSR2.wordNo == 1))
                                        {
                                            wordSR1.nextLinked = true;
                                            wordSR2.prevLinked = true;
                                            // Each first-word hit links to the first matching
                                            // second-word hit only.
                                            break;
                                        }
                                    }
                                }
                                if (!wordSR1.nextLinked)
                                {
                                    pageRes.wordsList.Remove(wordSR1);
                                }
                            }
                            // Second-word hits that no first-word hit linked to are dropped, so
                            // the next pair starts only from hits that follow a match.
                            for (int j = 0; j < workListWords2.Count; j++)
                            {
                                wordSR2 = workListWords2[j];
                                if (!wordSR2.prevLinked)
                                {
                                    pageRes.wordsList.Remove(wordSR2);
                                }
                            }

                        }

                    }
                }
                PageSearchResult pageSearchResult;
                foreach (string pageNoStr in pagesHashTable.Keys)
                {
                    pageSearchResult = (PageSearchResult)pagesHashTable[pageNoStr];
                    if (pageSearchResult.wordsList.Count == 0)
                    {
                        workList.Add(pageNoStr);
                    }
                }
                foreach (string pageNo in workList)
                {
                    pagesHashTable.Remove(pageNo);
                }

                if (pagesHashTable.Count == 0)
                {
                    booksToBeRemovedList.Add(bookName);
                }
            }
            foreach (string bookName in booksToBeRemovedList)
            {
                dataTable.Remove(bookName);
            }
            return dataTable;
        }
        private List<DBWordSearchResult> getResultsForIndex(PageSearchResult pageResults, int searchWordIndex)
        {
            List<DBWordSearchResult> returnVal = new List<DBWordSearchResult>();
            foreach (DBWordSearchResult wordRes in pageResults.wordsList)
            {
                if (wordRes.searchWordIndex == searchWordIndex)
                {
                    returnVal.Add(wordRes);
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Boxed and passed to the worker thread through Thread.Start, which takes one object.
        /// </summary>
        private struct SearchParameters
        {
            public SQLiteConnection connection;
            public BookInfo bookInfo;
        }
    }
    /// <summary>
    /// One stored position of a search word on a page, as read back from words_pos.
    /// </summary>
    public class DBWordSearchResult
    {
        public int blockNo;
        public int lineNo;
        public int wordNo;
        /// <summary>
        /// Position of the matching word in the search text, 0 for the first; the consecutive
        /// search pairs hits by this value.
        /// </summary>
        public int searchWordIndex;
        public bool lastWord;
        /// <summary>
        /// Set by the consecutive search when this hit is joined to the hit of the next search word
        /// (nextLinked) or the previous one (prevLinked).
        /// </summary>
        public bool nextLinked;
        public bool prevLinked;
    }
    class PageSearchResult
    {
        public string pageNo;
        /// <summary>
        /// Bit i is set when search word i was found on the page; all n words found gives 2^n - 1.
        /// </summary>
        public long foundWordFlags;
        public List<DBWordSearchResult> wordsList;
    }
}
