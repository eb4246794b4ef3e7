/*
 * Code-behind for the HighlightRectPolarContextMenu user control; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZensaVel
{
	/// <summary>
	/// Interaction logic for HighlightRectPolarContextMenu.xaml
	/// </summary>
	public partial class HighlightRectPolarContextMenu : UserControl
	{
		public HighlightRectPolarContextMenu()
		{
			this.InitializeComponent();
		}

	}
}
