/*
 * Code-behind for a WPF user control; its constructor only loads the layout declared in the
 * matching XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for InkCanvasPolarContextMenu.xaml
    /// </summary>
    public partial class InkCanvasPolarContextMenu : UserControl
    {
        public InkCanvasPolarContextMenu()
        {
            InitializeComponent();
        }
    }
}
