/*
 * Code-behind for a XAML-defined user control; the constructor only loads its markup and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace ZensaVel
{
    public partial class BrowsingPolarContextMenu : UserControl
    {
        public BrowsingPolarContextMenu()
        {
            InitializeComponent();
        }
    }
}
