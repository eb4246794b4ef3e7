/*
 * Holds one table-of-contents entry: the page index and title given to the constructor. The name
 * property reads and writes the same public _name field, so setting either one changes both.
 */
namespace ZensaVel
{
    using System.Windows;
    using System.Windows.Controls;

    //Represents an item in the Bookmark (TOC) tree
    public class BookmarkItem
    {
        public int pgIndexB1;
        public string _name;

        /// <summary>
        /// Constructor
        /// </summary>
        public BookmarkItem(int pg, string nm)
        {
            this.pgIndexB1 = pg;
            this._name = nm;
        }

        public string name
        {
            set
            {
                _name = value;
            }
            get
            {
                return _name;
            }
        }
    }
}
