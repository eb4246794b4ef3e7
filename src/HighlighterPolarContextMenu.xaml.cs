/*
 * Code-behind for the HighlighterPolarContextMenu user control; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ZensaVel;

namespace ZensaVel
{
	/// <summary>
	/// Interaction logic for HighlighterPolarContextMenu.xaml
	/// </summary>
	public partial class HighlighterPolarContextMenu : UserControl
	{
		public HighlighterPolarContextMenu()
		{
			this.InitializeComponent();
		}
	}
}
