/*
 * A tool window whose two button handlers only hide it; the constructor binds
 * MainWindow.HighlighCommand to the main window's OnHighlight, so that command raised inside this
 * window is handled by the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for HighlighterMoreOptionsBar.xaml
    /// </summary>
    public partial class HighlighterMoreOptionsBar : Window
    {
        public HighlighterMoreOptionsBar()
        {
            InitializeComponent();
            MainWindow ownerWindow = (MainWindow)Application.Current.MainWindow;
            this.CommandBindings.Add(new CommandBinding(MainWindow.HighlighCommand, ownerWindow.OnHighlight));
        }

        private void HighlightTextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the same instance alive so it can be shown again.
            Hide();
        }

        private void HighlightRectBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }


    }
}
