using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;

namespace ZensaVel
{
    /// <summary>
    /// BooksGroupInfo is the basic stock keeping unit in the current library. It contains the user-provided
    /// group name, the ID and link to all the member books (BookInfo objects).
    /// </summary>
    public class BooksGroupInfo
    {
        private String _groupName;
        private int _id;
        List<BookInfo> booksInfo;
        private int _lastReadBookIndex;
       
        public BooksGroupInfo()
        {
            booksInfo = new List<BookInfo>();     
            // DateTime.Ticks is a 64-bit value cast to int, so only its low bits survive and the
            // ID may be negative.
            _id = (int)(DateTime.Now.Ticks);
            //mark the group as a newly created one
            LastReadBookIndex = -1;
        }

        /// <summary>
        /// Called with an ID that came from storage, which replaces the ticks-based one set by the
        /// default constructor.
        /// </summary>
        public BooksGroupInfo(int id, String name)
            : this()
        {
            _id = id;
            _groupName = name;
        }

        public String GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        internal List<BookInfo> BooksInfo
        {
            get { return booksInfo; }
            set { booksInfo = value; }
        }

        public int ID
        {
            get { return _id; }
        }

        public int LastReadBookIndex
        {
            get { return _lastReadBookIndex; }
            set { _lastReadBookIndex = value; }
        }

         public void updateBooksStatusForDB(SQLiteConnection connection)
        {
                foreach (BookInfo book in BooksInfo)
                    book.updateBookStatusForDB(connection);
        }

         public void updateGroupContentsForDB(SQLiteConnection connection)
         {
             // Each book's list index becomes its stored positionIndex, so the list order is what
             // readBooks restores through ORDER BY.
             for (int k = 0; k < BooksInfo.Count(); k++)
             {
                 // A failed update for one book is ignored and the loop goes on with the next
                 // book.
                 try
                 {
                     BookInfo book = BooksInfo[k];
                     String sql = "update books set positionIndex=@positionIndex , groupID=@groupID  where ID=@bookID;";
                     SQLiteCommand command = new SQLiteCommand(sql, connection);
                     command.Parameters.AddWithValue("@positionIndex", k);
                     command.Parameters.AddWithValue("@groupID", ID);
                     command.Parameters.AddWithValue("@bookID", book.ID);
                     command.ExecuteNonQuery();
                     command.Dispose();                    
                 }
                 catch (Exception)
                 {
                 }
             }
         }

         public void read(SQLiteDataReader rdr)
         {
             _id = rdr.GetInt32(rdr.GetOrdinal("ID"));
             _groupName = rdr.GetString(rdr.GetOrdinal("name"));
         }
         public void readBooks(SQLiteConnection connection)
         {
             String sql = "select * from books bk where bk.groupID = @groupID  ORDER BY positionIndex ASC;";
             SQLiteCommand command = new SQLiteCommand(sql, connection);
             command.Parameters.AddWithValue("@groupID", ID);
             SQLiteDataReader rdr = command.ExecuteReader();
             while (rdr.Read())
             {
                 // A row that fails to read is skipped and the remaining rows still load.
                 try
                 {
                     BookInfo book = new BookInfo();
                     book.ParentGroup = this;
                     book.read(rdr);


                     // A book that is not fully loaded is kept only if its file still exists; it
                     // is neither checked for deletion nor dropped here.
                     if (book.BS_notFullyLoaded)
                     {
                         //these are books with no text (bmp images that should be converted generally)
                         //they should be processed later no worries.
                         if (!System.IO.File.Exists(book.FilePathAndName))
                             continue;
                     }
                     else
                     {
                         // Books marked for deletion are never added to the group, whether or not
                         // their file could be removed.
                         if (book.BS_markedForDeletion)
                         {
                             //this file was to be deleted so we had better try a deletion of the file
                             if (System.IO.File.Exists(book.FilePathAndName))
                             {
                                 try
                                 {
                                     //take care, as we don't want to delete anything outside of our database
                                     if (book.FilePathAndName.StartsWith(LibraryInfo.MyDocumentsPath + "\\ZensaVel"))
                                     {
                                         //check to see that the file being deleted is one of those we have been putting into library
                                         //and it is not some other file accidentally!
                                         System.IO.File.Delete(book.FilePathAndName);
                                     }
                                 }
                                 catch (Exception)
                                 {
                                 }
                             }
                             // Skipping here keeps the deleted book out of booksInfo, so its
                             // position is not rewritten when the group is saved.
                             continue;
                         }
                     }
                     booksInfo.Add(book);
                 }                
                 catch (Exception )
                 {
                 }
             }
             // The reader is closed before the command is disposed.
             rdr.Close();
             command.Dispose();
         }
    }
}
