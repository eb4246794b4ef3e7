/*
 * Code-behind for a XAML-defined user control; its constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace ZensaVel
{
    public partial class BooksGroupPolarContextMenu : UserControl
    {
        public BooksGroupPolarContextMenu()
        {
            InitializeComponent();
        }
    }
}
