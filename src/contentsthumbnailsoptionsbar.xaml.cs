/*
 * A tool window whose two named click handlers only hide it; the constructor binds
 * MainWindow.ContentsCommand to the main window's OnContents, which requires the application's
 * main window to be a MainWindow or the cast throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZensaVel
{
    public partial class ContentsThumbnailsOptionsBar : Window
    {
        public ContentsThumbnailsOptionsBar()
        {
            InitializeComponent();
            MainWindow ownerWindow = (MainWindow)Application.Current.MainWindow;
            this.CommandBindings.Add(new CommandBinding(MainWindow.ContentsCommand, ownerWindow.OnContents));
        }


        private void ThumbnailsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing lets the same instance be shown again.
            Hide();
        }

        private void ContentsBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        private void ContentsBtn_Click_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
