/*
 * A find dialog that keeps a caller-owned options dictionary in step with its check boxes and
 * search text, and routes Find Next/Find Previous to the main window's handlers. The dictionary is
 * held by reference and written in place, so the main window's searches see each change at once.
 * Outside code reports progress through CurrentStatus, which only changes the title, and any edit
 * to the search text puts the title back to idle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ZensaVel
{
	/// <summary>
	/// Interaction logic for FindDlg.xaml
	/// </summary>
	public partial class FindDlg : Window
	{
        public enum Status { IDLE, SEARCHING, NOT_FOUND };
		
		private Dictionary<String,String> findOptions;

        private MainWindow mainWindow;

        /// <summary>
        /// Write-only: each value picks a title from the app's text resources, and any value other
        /// than SEARCHING or NOT_FOUND gives the idle title.
        /// </summary>
        public Status CurrentStatus
        {
            set
            {

                ResourceDictionary dict = App.mainTextResourceDictionary;

                if (value == FindDlg.Status.SEARCHING)
                {
                    this.Title = dict["FindSearching"] as string;
                }
                else if (value == FindDlg.Status.NOT_FOUND)
                {
                    this.Title = dict["FindNoMatches"] as string;
                }
                else
                {
                    this.Title = dict["FindTb"] as string;
                }
            }
        }

        public FindDlg(MainWindow mw, Dictionary<String, String> fo)
        {
            InitializeComponent();

            findOptions = fo;
            mainWindow = mw;
            
            // This dialog is a separate window, so routed commands raised inside it do not reach
            // the main window's bindings. Binding them here to the main window's handlers lets
            // them run from the dialog.
            this.CommandBindings.Add(new CommandBinding(MainWindow.FindNextCommand, mainWindow.OnFindNext, mainWindow.CanExecuteFindNext));
            this.CommandBindings.Add(new CommandBinding(MainWindow.FindPrevCommand, mainWindow.OnFindPrev, mainWindow.CanExecuteFindPrev));

            FindTextBox.Focus();

            // The dictionary must already hold "matchCase" and "wholeWord", or the indexer throws.
            // Only the exact string "True" checks a box, and "findString" is optional.
            MatchCaseCB.IsChecked = findOptions["matchCase"].Equals("True");
            WholeWordCB.IsChecked = findOptions["wholeWord"].Equals("True");

            if (findOptions.ContainsKey("findString"))
            {
                FindTextBox.Text = findOptions["findString"];
            }
        }

        private void WholeWordCB_Checked(object sender, RoutedEventArgs e)
        {
            findOptions["wholeWord"] = "True";
        }

        private void WholeWordCB_Unchecked(object sender, RoutedEventArgs e)
        {
            findOptions["wholeWord"] = "False";
        }

        private void MatchCaseCB_Unchecked(object sender, RoutedEventArgs e)
        {
            findOptions["matchCase"] = "False";
        }

        private void MatchCaseCB_Checked(object sender, RoutedEventArgs e)
        {
            findOptions["matchCase"] = "True";
        }

        private void FindTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            string findStr = tb.Text;
            // Only the trimmed text is stored, so typing "  cat " searches for "cat" while the box
            // still shows the spaces.
            findStr = findStr.Trim();
            findOptions["findString"] = findStr;

            this.CurrentStatus = Status.IDLE;
        }

        private void LibraryBtn_Click(object sender, RoutedEventArgs e)
        {
            // Library-mode find is opened before this dialog closes, which hands the search over
            // to it.
            mainWindow.showFindDlgLibMode();
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
