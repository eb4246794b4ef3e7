using System;
using System.Windows;
using System.Windows.Controls;

namespace ZensaVel.Britannica
{
    /// <summary>
    /// Interaction logic for BrSearchResultsDlg.xaml
    /// </summary>
    public partial class BrSearchResultsDlg : UserControl
    {
        /// <summary>
        /// The panel starts collapsed; the page viewer shows it when the Britannica icon is
        /// clicked and reads Collapsed as hidden.
        /// </summary>
        public BrSearchResultsDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the encyclopedia's search page for the text. The search address is the
        /// "BritannicaSearchURL" string, to which the escaped text is appended.
        /// </summary>
        public void searchFor(string text)
        {
            if (text == null || text.Trim().Length == 0)
                return;

            ResourceDictionary dict = App.mainTextResourceDictionary;
            string searchURL = dict["BritannicaSearchURL"] as string;
            TheBrowser.Navigate(new Uri(searchURL + Uri.EscapeDataString(text.Trim())));
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            ((MainWindow)Application.Current.MainWindow).updatePageView();
        }
    }
}
