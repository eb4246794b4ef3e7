/*
 * Shows a small floating window of actions for one highlighted passage, holding its text, its
 * highlight control and the page viewer that drew it. Each action either clears the highlight or,
 * through CloseAndAddHighlight, keeps it, and then closes the window.
 */
namespace ZensaVel
{
	using System;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Controls;
	using System.Windows.Media.Effects;
	using System.Windows.Controls.Primitives;

	public partial class TextHilightCommandsBar : Window
	{
		private string theText;
		private HighlightControl highlightRect;
		private PageViewer thePageViewer;

		public TextHilightCommandsBar(PageViewer pv, HighlightControl hc)
		{
			this.InitializeComponent();
			// Routes the highlight command to the main window's handler so it still runs while
			// this window has focus.
			this.CommandBindings.Add(
				new CommandBinding(
					MainWindow.HighlighCommand,
					((MainWindow)Application.Current.MainWindow).OnHighlight
				)
			);
			theText = hc.highlight.TheHighlightedText;
			highlightRect = hc;
			thePageViewer = pv;
		}

		private void CopyText_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(theText);
			thePageViewer.clearHighlightedRect(highlightRect);
			this.Close();
		}

		private void SearchWeb_Click(object sender, RoutedEventArgs e)
		{
			thePageViewer.clearHighlightedRect(highlightRect);
			this.Close();
		}

		private void SearchDoc_Click(object sender, RoutedEventArgs e)
		{
			// Owner must be the MainWindow here, or this cast throws.
			MainWindow theMainWindow = (MainWindow)this.Owner;
			theMainWindow.showFindDlg(theText);
			thePageViewer.clearHighlightedRect(highlightRect);
			this.Close();
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			// Hands activation back to the owner window whenever this one loses it.
			Owner.Activate();
		}

		public void CloseAndAddHighlight()
		{
			// Keeps the highlight instead of clearing it as the other actions do.
			thePageViewer.doAddHighlight(highlightRect);

			this.Close();
		}

		private void Window_MouseEnter(object sender, MouseEventArgs e)
		{
			this.Opacity = 1.0;
		}

		private void Window_MouseLeave(object sender, MouseEventArgs e)
		{
			this.Opacity = 0.8;
		}
	}
}
