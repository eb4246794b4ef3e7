/*
 * Dialog window that puts keyboard focus in its theComment box as soon as it is built, so typing
 * goes straight there.
 */
using System.Windows;
using System.Windows.Controls;


namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for CommentOnHighlight.xaml
    /// </summary>
    public partial class CommentOnHighlight : Window
    {
        public CommentOnHighlight()
        {
            InitializeComponent();
            theComment.Focus();
        }
    }
}
