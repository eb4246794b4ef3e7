/*
 * Keeps a linear back/forward history of viewing positions (file, page, wide view, scroll offset)
 * with a cursor into the list. Callers test canGoBack or canGoForward, then take a record with
 * getBackRecord or getForwardRecord, and push new positions with addRecord, which discards any
 * forward entries. While the main window shows its library, going back or forward returns the
 * record at the cursor without moving it.
 */
using System.Collections.Generic;

namespace ZensaVel
{
    public class NavigationHistoryRecord
    {
        public string filePathAndName;
        public int pageNumber;
        public bool bIsWideView;
        public double scrollBarVPos;
    }

    public class NavigationManager
    {
        private List<NavigationHistoryRecord> _history;
        /// <summary>
        /// Index of the current record; -1 while the history is empty.
        /// </summary>
        private int _currentPos;
        private MainWindow _mainWindow;

        public NavigationManager(MainWindow mw)
        {
            this._history = new List<NavigationHistoryRecord>();
            this._currentPos = -1;
            _mainWindow = mw;
        }

        public bool canGoBack()
        {
            if (_mainWindow.IsLibraryShowing() && _currentPos >= 0) // in that case any valid record could be returned
                return true;

            if (this._currentPos > 0)
                return true;

            return false;
        }

        public bool canGoForward()
        {
            if (this._currentPos < _history.Count - 1 && this._currentPos >= 0)
                return true;

            return false;
        }

        public NavigationHistoryRecord getBackRecord() // make sure you check canGoBack() first
        {
            NavigationHistoryRecord rec = null;
            if (this.canGoBack())
            {
                // With the library showing, the cursor stays put and the record at the cursor is
                // returned as is.
                if(!_mainWindow.IsLibraryShowing())
                    this._currentPos--;
                rec = this._history[this._currentPos];
            }

            return rec;
        }

        public NavigationHistoryRecord getForwardRecord() // make sure you check canGoForward() first
        {
            NavigationHistoryRecord rec = null;
            if (this.canGoForward())
            {
                if (!_mainWindow.IsLibraryShowing())
                    this._currentPos++;
                rec = this._history[this._currentPos];
            }

            return rec;
        }

        public void addRecord(NavigationHistoryRecord rec)
        {
            // Example: with five records and the cursor at 1, the cursor moves to 2, slot 2 is
            // replaced, and slots 3 and 4 are removed, leaving three records.
            if (this.canGoForward())
            {
                this._currentPos++;
                this._history[this._currentPos] = rec;
                if (this.canGoForward())
                {
                    this._history.RemoveRange(this._currentPos + 1, this._history.Count - (this._currentPos + 1));
                }
            }
            else
            {
                // From an empty history the cursor goes from -1 to 0.
                this._history.Add(rec);
                this._currentPos++;
            }
        }
    }
}
