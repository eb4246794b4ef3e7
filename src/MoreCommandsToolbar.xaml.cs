using System.Windows;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for MoreCommandsToolbar.xaml
    /// </summary>
    public partial class MoreCommandsToolbar : Window
    {
        /// <summary>
        /// Width and Height are fixed in the XAML because ToolbarPanel places the window with them
        /// before it is first shown.
        /// </summary>
        public MoreCommandsToolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The viewer of the open book, or null while no book is open; the book commands then do
        /// nothing.
        /// </summary>
        private PageViewer openBookViewer()
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            return mainWindow.IsDocOpen ? mainWindow.ActivePageViewer : null;
        }

        private void ExportAnnotationsBtn_Click(object sender, RoutedEventArgs e)
        {
            showExportDlg(ExportDlg.ExportTypes.Annotations);
        }

        private void CreateSummaryBtn_Click(object sender, RoutedEventArgs e)
        {
            showExportDlg(ExportDlg.ExportTypes.Summary);
        }

        private void showExportDlg(ExportDlg.ExportTypes exportType)
        {
            this.Hide();
            PageViewer pv = openBookViewer();
            if (pv == null)
                return;

            ExportDlg exportDlg = new ExportDlg(pv);
            // ExportType is set once, before the dialog is shown, as the dialog expects.
            exportDlg.ExportType = exportType;
            exportDlg.Owner = Application.Current.MainWindow;
            exportDlg.ShowDialog();
        }

        private void ImportAnnotationsBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            PageViewer pv = openBookViewer();
            if (pv == null)
                return;

            ImportDlg importDlg = new ImportDlg(pv);
            importDlg.Owner = Application.Current.MainWindow;
            importDlg.ShowDialog();
        }

        private void PrintBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            PageViewer pv = openBookViewer();
            if (pv == null)
                return;

            pv.zenrinixDoc.print();
        }

        /// <summary>
        /// There is no source of trial information, so the box says the copy is not activated and
        /// shows its Activate button.
        /// </summary>
        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            AboutDlg aboutDlg = new AboutDlg();
            aboutDlg.setMessage(App.mainTextResourceDictionary["NotActivated"] as string);
            aboutDlg.Owner = Application.Current.MainWindow;
            aboutDlg.ShowDialog();
        }
    }
}
