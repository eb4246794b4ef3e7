/*
 * Code-behind for the NotePolarContextMenu user control; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ZensaVel;

namespace ZensaVel
{
	/// <summary>
	/// Interaction logic for NotePolarContextMenu.xaml
	/// </summary>
	public partial class NotePolarContextMenu : UserControl
	{
		public NotePolarContextMenu()
		{
			this.InitializeComponent();
		}
	}
}
