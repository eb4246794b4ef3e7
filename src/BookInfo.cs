/*
 * Holds one library book's metadata and thumbnail. It is filled either from an opened ZenrinixDoc
 * (SetInfo) or from a books-table row (read), and it writes itself back to SQLite. After
 * addBookToDatabase stores the connection, each later BookStatus change is also written to the
 * database and raises a ThumnailStatusText change for bound UI. File paths under My
 * Documents\ZensaVel are stored relative to My Documents, and page height is stored as an integer
 * scaled by SMALL_THUMBNAIL_WIDTH. The thumbnail is cached as a PNG beside the book file and is
 * regenerated from the document when that PNG cannot be loaded.
 */
namespace ZensaVel
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Data.SQLite;
	using System.ComponentModel;

	using Microsoft.Win32;

	public class BookInfo : INotifyPropertyChanged
	{
		/// <summary>
		/// Besides the thumbnail width, this is the factor used to store page height as an integer:
		/// 11 inches is stored as 1100.
		/// </summary>
		private const double _SMALL_THUMBNAIL_WIDTH = 100;
		public static double SMALL_THUMBNAIL_WIDTH { get { return _SMALL_THUMBNAIL_WIDTH; } }
		public const double LARGE_THUMBNAIL_WIDTH = 450;
		private string _title;
		private string _author;
		private string _subTitle;
		private int _nPages;
		private double _pageHeightInInches; // this needs to be consistent
		private double _scale; // pixles per inch
		private string _filePathAndName;
		ImageSource _thumbnail;
		LoadingStates _bookStatus;
		int _lastIndexedPage;
		int _id;
		BooksGroupInfo _parentGroup;
		public Object lockSynchObject;

		public bool bGroupChanged = false;

		public BookInfo()
		{
			_subTitle = "";
			_scale = 5; // 5 pixels per inch
			_title = "";
			_author = "";
			_pageHeightInInches = 11;
			_nPages = 1;
			// Placeholder shown until a real thumbnail is set; freezing it lets WPF share it
			// across threads.
			_thumbnail = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Loading document.png", UriKind.RelativeOrAbsolute));
			if (_thumbnail.CanFreeze)
			{
				_thumbnail.Freeze();
			}
			BookStatus = LoadingStates.TO_BE_LOADED;
			_lastIndexedPage = 0;
			lockSynchObject = new Object();
		}

		public void SetInfo(ZenrinixDoc od)
		{
			_title = od.TitleFromFile;
			_author = od.Author;
			_pageHeightInInches = od.PageHeightInInches;
			_nPages = od.NPages;
			// The thumbnail is page 1 rendered at LARGE_THUMBNAIL_WIDTH pixels wide. The file path
			// is not set here.
			_thumbnail = od.getPageImage(1, (int)LARGE_THUMBNAIL_WIDTH, -1, false);
			_id = od.ID;
		}

		public int ID
		{
			get { return _id; }
		}

		public BooksGroupInfo ParentGroup
		{
			get { return _parentGroup; }
			set { _parentGroup = value; }
		}

		public LoadingStates BookStatus
		{
			get { return _bookStatus; }
			set
			{
				if (_bookStatus != value)
				{
					_bookStatus = value;
					// Only the status text is announced, because ThumnailStatusText is the value
					// derived from the status.
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ThumnailStatusText"));
					// The connection is set only by addBookToDatabase, so until that runs, status
					// changes stay in memory.
					if (libDBConnection != null)
					{
						updateBookStatusForDB(libDBConnection);
					}
				}
			}
		}

		/// <summary>
		/// The LastIndexedPage setter raises no event, so indexing progress reaches the UI only
		/// when this is called.
		/// </summary>
		public void updateIndexedPageOnUI()
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ThumnailStatusText"));
		}

		public int LastIndexedPage
		{
			get { return _lastIndexedPage; }
			set
			{
				_lastIndexedPage = value;
			}
		}

		public BookInfo clone()
		{
			BookInfo clonedInfo = new BookInfo();
			copyInto(clonedInfo);
			return clonedInfo;
		}

		/// <summary>
		/// ID, ParentGroup and the connection are not copied. BookStatus goes through the setter,
		/// so if the target already has a connection, its row is updated and its status text is
		/// refreshed.
		/// </summary>
		public void copyInto(BookInfo clonedInfo)
		{
			clonedInfo._title = _title;
			clonedInfo._author = _author;
			clonedInfo._subTitle = _subTitle;
			clonedInfo._nPages = _nPages;
			clonedInfo._pageHeightInInches = _pageHeightInInches;
			clonedInfo._scale = _scale;
			clonedInfo._filePathAndName = _filePathAndName;
			clonedInfo._thumbnail = _thumbnail;
			clonedInfo._lastIndexedPage = _lastIndexedPage;
			clonedInfo.BookStatus = _bookStatus;
		}

		public ImageSource Thumbnail
		{
			get { return _thumbnail; }
			set { _thumbnail = value; }
		}

		/// <summary>
		/// Checks run in order. A book still loading shows only its file name, and other states map
		/// to localized resources. Indexing shows the next page, 1-based: LastIndexedPage 4 gives
		/// the "Indexing" text followed by 5. Any other state gives an empty string.
		/// </summary>
		public string ThumnailStatusText
		{
			get
			{
				ResourceDictionary resDic = App.mainTextResourceDictionary;
				if (BS_notFullyLoaded)
				{
					return DocumentName;
				}
				if (_bookStatus == LoadingStates.NOT_INDEXED)
				{
					return resDic["NotIndexed"] as string;
				}
				if (_bookStatus == LoadingStates.INDEXING)
				{
					return (resDic["Indexing"] as string) + (LastIndexedPage + 1);
				}
				if (_bookStatus == LoadingStates.NOT_FOUND)
				{
					return resDic["Not found"] as string;
				}
				if (BS_markedForDeletion)
				{
					return "Deleting";
				}
				return "";
			}
		}

		public string DocumentName
		{
			get { return Path.GetFileNameWithoutExtension(FilePathAndName); }
		}

		public string FilePathAndName
		{
			get { return _filePathAndName; }
			set { _filePathAndName = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}


		/// <summary>
		/// Yields, for example, "name\n(120 &lt;Pages text&gt;)\n" and then "Author: X". The author
		/// line is left out when the author is null or empty.
		/// </summary>
		public string InfoForThumbnail
		{
			get
			{
				ResourceDictionary resDic = App.mainTextResourceDictionary;
				string strPages = resDic["Pages"] as string;
				StringBuilder sb = new StringBuilder(DocumentName);
				sb.Append("\n(");
				sb.Append(NPages);
				sb.Append(" ");
				sb.Append(strPages);
				sb.Append(")\n");
				if (_author != null && _author.Length > 0)
				{
					sb.Append("Author: ");
					sb.Append(_author);
				}
				return sb.ToString();
			}
		}

		public BookInfo TheBookInfo { get { return this; } }

		public string Author
		{
			get { return _author; }
			set { _author = value; }
		}

		public string SubTitle
		{
			get { return _subTitle; }
			set { _subTitle = value; }
		}

		public int NPages
		{
			get { return _nPages; }
			set { _nPages = value; }
		}

		/// <summary>
		/// Assumes 2 inches per 1000 pages: 500 pages gives 1.0 inch.
		/// </summary>
		public double ThicknessInInches { get { return _nPages / 1000.0 * 2.0; } }

		public double Scale
		{
			get { return _scale; }
			set { _scale = value; }
		}

		/// <summary>
		/// At the default scale of 5, 500 pages gives 1.0 * 5 * 4 = 20 pixels.
		/// </summary>
		public double ThicknessInPixles { get { return ThicknessInInches * Scale * 4; } }

		public double PageHeightInPixles { get { return PageHeightInInches * Scale; } }

		public double PageHeightInInches { get { return _pageHeightInInches; } }

		/// <summary>
		/// Stores the connection, places the book after the last position in its group, inserts the
		/// row, then saves the thumbnail PNG. ParentGroup must be set before this is called.
		/// </summary>
		public void addBookToDatabase(SQLiteConnection connection)
		{
			int posIndex = 0;
			libDBConnection = connection;

			SQLiteCommand positionCommand = new SQLiteCommand("select max(positionIndex) as posIndex from books where groupID=@groupID;", connection);
			positionCommand.Parameters.AddWithValue("@groupID", ParentGroup.ID.ToString());
			SQLiteDataReader reader = positionCommand.ExecuteReader();
			try{
				if(reader.Read()){
					// If the group holds books at positions up to 3, this gives 4. For an empty
					// group, max() returns NULL, GetInt32 throws, and the catch leaves posIndex at
					// 0.
					posIndex = reader.GetInt32(reader.GetOrdinal("posIndex")) + 1;
				}
			}catch(Exception){
				// no existing entry, no problem, just don't do anything
			}
			reader.Close();
			positionCommand.Dispose();

			string strToSave = _filePathAndName;
			// Paths under My Documents\ZensaVel are stored relative to My Documents, as read adds
			// the prefix back only when the stored text starts with "\ZensaVel".
			if (strToSave.StartsWith(LibraryInfo.MyDocumentsPath + "\\ZensaVel"))
			{
				// For example, MyDocuments\ZensaVel\a.pdf is stored as \ZensaVel\a.pdf.
				strToSave = strToSave.Substring(LibraryInfo.MyDocumentsPath.Length);
			}
			SQLiteCommand cmd = new SQLiteCommand("insert into books (" +
				"filePathAndName," +
				"ID," +
				"groupID," +
				"author," +
				"title," +
				"subTitle," +
				"nPages," +
				"pageHeightInInches," +
				"bookStatus," +
				"lastIndexedPage," +
				"positionIndex" +
				") values (" +
				"@filePathAndName," +
				"@ID," +
				"@groupID," +
				"@author," +
				"@title," +
				"@subTitle," +
				"@nPages," +
				"@pageHeightInInches," +
				"@bookStatus," +
				"@lastIndexedPage," +
				"@positionIndex" +
				");", connection);
			cmd.Parameters.AddWithValue("@filePathAndName", strToSave);
			cmd.Parameters.AddWithValue("@ID", _id.ToString());
			cmd.Parameters.AddWithValue("@groupID", ParentGroup.ID.ToString());
			cmd.Parameters.AddWithValue("@author", _author);
			cmd.Parameters.AddWithValue("@title", _title);
			cmd.Parameters.AddWithValue("@subTitle", _subTitle);
			cmd.Parameters.AddWithValue("@nPages", _nPages.ToString());
			// Stored as integer hundredths and divided back in read: 8.5 inches becomes 850. Any
			// finer digits are truncated.
			cmd.Parameters.AddWithValue("@pageHeightInInches", ((int)(_pageHeightInInches*SMALL_THUMBNAIL_WIDTH)).ToString());
			// Status is stored as the enum's integer value, which read converts back.
			cmd.Parameters.AddWithValue("@bookStatus", ((int)BookStatus).ToString());
			cmd.Parameters.AddWithValue("@lastIndexedPage", LastIndexedPage.ToString());
			cmd.Parameters.AddWithValue("@positionIndex", posIndex.ToString());
			cmd.ExecuteNonQuery();
			cmd.Dispose();
			// save the thumbnail in file filepathandname.png
			if (BS_notFullyLoaded == false)
			{
				if (File.Exists(_filePathAndName + ".png") == false)
				{
					FileStream stream = null;
					try
					{
						PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
						pngBitmapEncoder.Frames.Add(BitmapFrame.Create(_thumbnail as BitmapSource));
						stream = new FileStream(_filePathAndName + ".png", FileMode.Create);
						pngBitmapEncoder.Save(stream);
						stream.Close();
					}
					catch (Exception e)
					{
						if (stream != null)
						{
							stream.Close();
						}
						Console.Write(e.ToString());
						// strange thing, let me just print and ignore!
					}
				}
			}
		}

		/// <summary>
		/// Any exception is swallowed, so the in-memory status stays as set even when the row is
		/// not updated.
		/// </summary>
		public void updateBookStatusForDB(SQLiteConnection connection)
		{
			try
			{
				string statement = "update books set bookStatus=@bookStatus,lastIndexedPage=@lastIndexedPage where ID=@ID;";
				SQLiteCommand command = new SQLiteCommand(statement, connection);
				command.Parameters.AddWithValue("@bookStatus", ((int)BookStatus).ToString());
				command.Parameters.AddWithValue("@lastIndexedPage", _lastIndexedPage.ToString());
				command.Parameters.AddWithValue("@ID", ID);
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception)
			{
				// nothing to do
			}
		}

		/// <summary>
		/// A row whose status means "not fully loaded" is switched to TO_BE_DELETED and the method
		/// returns early. That book keeps the placeholder thumbnail and a LastIndexedPage of 0.
		/// </summary>
		public void read(SQLiteDataReader rdr)
		{
			string filePathAndNameFromDB = rdr.GetString(rdr.GetOrdinal("filePathAndName"));
			// Reverses the relative-path storage done in addBookToDatabase.
			if(filePathAndNameFromDB.StartsWith("\\ZensaVel")){
				_filePathAndName = LibraryInfo.MyDocumentsPath + filePathAndNameFromDB;
			}else{
				_filePathAndName = filePathAndNameFromDB;
			}
			_id = rdr.GetInt32(rdr.GetOrdinal("ID"));
			_author = rdr.GetString(rdr.GetOrdinal("author"));
			_title = rdr.GetString(rdr.GetOrdinal("title"));
			_subTitle = rdr.GetString(rdr.GetOrdinal("subTitle"));
			_nPages = rdr.GetInt32(rdr.GetOrdinal("nPages"));
			_pageHeightInInches = (double)rdr.GetInt32(rdr.GetOrdinal("pageHeightInInches")) / BookInfo.SMALL_THUMBNAIL_WIDTH;
			// Goes through the setter, so the status-text change is raised. A database update
			// happens only if this instance already has a connection.
			BookStatus = (LoadingStates)Enum.ToObject(typeof(LoadingStates), rdr.GetInt32(rdr.GetOrdinal("bookStatus")));
			if (BS_notFullyLoaded)
			{
				BookStatus = LoadingStates.TO_BE_DELETED;
				return;
			}
			_lastIndexedPage = rdr.GetInt32(rdr.GetOrdinal("lastIndexedPage"));
			try
			{
				BitmapImage tempimg = new BitmapImage();
				tempimg.BeginInit();
				tempimg.CacheOption = BitmapCacheOption.OnLoad; // this is a LOT faster and prevents the cross-thread exception!
				// With OnLoad, the file is read during EndInit, so a missing or bad PNG throws
				// here and the catch below runs.
				tempimg.UriSource = new Uri(_filePathAndName + ".png", UriKind.RelativeOrAbsolute);
				tempimg.EndInit();
				_thumbnail = tempimg;
			}
			catch (Exception)
			{
				FileStream stream = null;
				ZenrinixDoc theDoc = null; // if I break the file in the middle, I should make sure the memory gets freed
				try
				{
					// that was not found, regenerate thumbnial
					theDoc = ZenrinixDoc.getTheRightZenrinixDoc(_filePathAndName);
					if (theDoc != null)
					{
						theDoc.openForNormalRenderingOnly(_filePathAndName);
						_thumbnail = theDoc.getPageImage(1, (int)LARGE_THUMBNAIL_WIDTH, -1, false);
						PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
						pngBitmapEncoder.Frames.Add(BitmapFrame.Create(_thumbnail as BitmapSource));
						stream = new FileStream(_filePathAndName + ".png", FileMode.Create);
						pngBitmapEncoder.Save(stream);
					}
				}
				catch (Exception)
				{
					BookStatus = LoadingStates.NOT_FOUND;
				}
				finally
				{
					// Runs on every path, so the document is disposed and the stream is closed
					// even after a failed render or save.
					if (theDoc != null)
					{
						theDoc.Dispose();
					}
					if (stream != null)
					{
						stream.Close();
					}
				}
			}
		}

		/// <summary>
		/// True for TO_BE_LOADED and LOADING, the states in which the metadata and thumbnail are
		/// not yet real.
		/// </summary>
		public bool BS_notFullyLoaded
		{
			get
			{
				if (BookStatus == LoadingStates.TO_BE_LOADED || BookStatus == LoadingStates.LOADING)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// True for both deletion states, TO_BE_DELETED and READY_TO_DELETE.
		/// </summary>
		public bool BS_markedForDeletion
		{
			get
			{
				if (BookStatus == LoadingStates.TO_BE_DELETED || BookStatus == LoadingStates.READY_TO_DELETE)
				{
					return true;
				}
				return false;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Set only by addBookToDatabase; while it is null, BookStatus changes do not touch the
		/// database.
		/// </summary>
		SQLiteConnection libDBConnection = null;
	}
}
