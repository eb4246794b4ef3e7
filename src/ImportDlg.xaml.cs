/*
 * Reads part of an annotation file back into the viewer's document. Browse_Click opens a file
 * dialog whose FileOk event runs OnOpen. OnOpen asks the annotation manager for the file's page
 * range and enables the remaining controls only if that succeeds. OKBtn_Click then checks the
 * typed range against the file's range, loads the chosen annotation kinds for those pages,
 * refreshes the viewer and closes.
 */
using Microsoft.Win32;
using ZensaVel.Sources.Dialogs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for ImportDlg.xaml
    /// </summary>
    public partial class ImportDlg : Window
    {
        PageViewer pageViewer;
        /// <summary>
        /// The page span stored in the chosen file, filled in by OnOpen; typed ranges must fall
        /// inside it.
        /// </summary>
        int fileFromPg, fileToPg;
        string fileName;

        public ImportDlg(PageViewer pv)
        {
            InitializeComponent();

            pageViewer = pv;
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            ResourceDictionary dict = App.mainTextResourceDictionary;
            
            int fromPg, toPg;

            if (RangeRB.IsChecked == true)
            {
                try
                {
                    fromPg = int.Parse(FromTB.Text);
                    toPg = int.Parse(ToTB.Text);

                    // For a file holding pages 5 to 14, a range of 4 to 6 is refused, while 6 to 9
                    // loads four pages.
                    if (fromPg < fileFromPg || toPg > fileToPg || fromPg > toPg)
                        throw new Exception();
                }
                catch (Exception)
                {
                    String msg = dict["InvalidPageValues"] as String;
                    MessageDlgBox msgBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, msg);
                    msgBox.ShowDialog();
                    return;
                }
            }
            else
            {
                // All pages means the document's full range, not the file's stored span.
                fromPg = 1; toPg = pageViewer.zenrinixDoc.NPages;
            }

            int nPages = toPg - fromPg + 1;

            pageViewer.zenrinixDoc.AnnotMan.open(this.fileName, fromPg, nPages,
                HighlightsCB.IsChecked.Value, NotesCB.IsChecked.Value, FreeformCB.IsChecked.Value, bookmarksCB.IsChecked.Value);

            // Refreshes the viewer's annotations and current page after loading.
            pageViewer.updateAnnotationsUponPageChange();
            pageViewer.updateCurrentPage();

            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileOk += new System.ComponentModel.CancelEventHandler(OnOpen);
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Filter = "Annotation files (*.ant)|*.ant";
            dlg.ShowDialog();
        }

        private void OnOpen(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OpenFileDialog dlg = (OpenFileDialog)sender;

            // Defaults passed as ref arguments, then replaced by the file's stored start page and
            // page count.
            fileFromPg = 1;
            int fileNPages = pageViewer.zenrinixDoc.NPages;
            this.fileName = dlg.FileName;
            try
            {
                pageViewer.zenrinixDoc.AnnotMan.getAnnotFileInfo(this.fileName, ref fileFromPg, ref fileNPages);
            }
            catch (Exception exc)
            {
                // A file of another book, or not an annotations file, is refused with its reason.
                MessageDlgBox msgBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, exc.Message);
                msgBox.ShowDialog();
                OtherControls.IsEnabled = OKBtn.IsEnabled = false;
                return;
            }
            // The end page is inclusive: a start of 5 and 10 pages give 5 + 10 - 1 = 14.
            fileToPg = fileFromPg + fileNPages - 1;
            PageRngLbl.Content = "pages " + fileFromPg + " - " + fileToPg;

            OtherControls.IsEnabled = OKBtn.IsEnabled = true;
        }

        private void RangeRB_Checked(object sender, RoutedEventArgs e)
        {
            RangeBoxesPanel.IsEnabled = true;
        }

        private void RangeRB_Unchecked(object sender, RoutedEventArgs e)
        {
            RangeBoxesPanel.IsEnabled = false;
        }
    }
}
