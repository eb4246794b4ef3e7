/*
 * Collects a page range and content choices for writing annotations, or a summary, of the viewer's
 * document to a file. OK_Click turns the chosen radio button into fromPg and toPg, then opens a
 * save dialog whose FileOk event runs OnSave. OnSave closes this window and passes the start page,
 * the page count and the check box states to either the annotation manager or the document's
 * summary writer, with a wait cursor shown while it works.
 */
using Microsoft.Win32;
using ZensaVel.Sources.Dialogs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for ExportDlg.xaml
    /// </summary>
    public partial class ExportDlg : Window
    {
        public enum ExportTypes
        {
            Summary,
            Annotations
        }
        PageViewer pageViewer;
        int fromPg, toPg;
        /// <summary>
        /// Starts as Summary, the enum's first member, but the title and check box changes run only
        /// when ExportType is assigned, so callers set it before showing the window.
        /// </summary>
        ExportTypes _exportType;
        public ExportTypes ExportType
        {
            get
            {
                return _exportType;
            }

            set
            {
                _exportType = value;
                // A summary has no freeform or bookmark output, so those boxes are hidden; OnSave
                // does not pass them for summaries.
                if (_exportType == ExportTypes.Summary)
                {
                    ResourceDictionary dict = App.mainTextResourceDictionary;
                    this.Title = dict["CreateSum"] as string;

                    FreeformCB.Visibility = Visibility.Hidden;
                    bookmarksCB.Visibility = Visibility.Hidden;
                }
            }
        }
        public ExportDlg(PageViewer pv)
        {
            InitializeComponent();

            pageViewer = pv;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (RangeRB.IsChecked == true)
            {
                // A non-numeric entry and an out-of-range one get the same message. For example, 3
                // to 2 fails fromPg > toPg, and a To value beyond NPages fails too.
                try
                {
                    fromPg = int.Parse(FromTB.Text);
                    toPg = int.Parse(ToTB.Text);

                    if (fromPg < 1 || toPg > pageViewer.zenrinixDoc.NPages || fromPg > toPg)
                        throw new Exception();
                }
                catch (Exception)
                {
                    ResourceDictionary dict = App.mainTextResourceDictionary;
                    String msg = dict["InvalidPageValues"] as String;
                    MessageDlgBox msgBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, msg);
                    msgBox.ShowDialog();
                    return;
                }
            }
            else if (CurrentRB.IsChecked == true)
            {
                // The current page alone: start and end are the same page, which gives a count of
                // one.
                fromPg = pageViewer.CurrentPageB1;
                toPg = pageViewer.CurrentPageB1;
            }
            else
            {
                fromPg = 1;
                toPg = pageViewer.zenrinixDoc.NPages;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            // Saving happens in OnSave when the user confirms a name, not after ShowDialog
            // returns.
            dlg.FileOk += new System.ComponentModel.CancelEventHandler(OnSave);
            dlg.CheckFileExists = false;
            dlg.AddExtension = true;
            dlg.CheckPathExists = true;
            if (ExportType == ExportTypes.Annotations)
            {
                dlg.DefaultExt = "ant";
                dlg.Filter = "Annotation files (*.ant)|*.*";
            }
            else
            {
                dlg.DefaultExt = "html";
                dlg.Filter = "HTML files (*.html)|*.*";
            }            
            dlg.ShowDialog();
        }


        private void OnSave(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveFileDialog dlg = (SaveFileDialog)sender;

            // The export dialog closes before the write starts; fromPg and toPg stay set on the
            // instance.
            this.Close();

            Cursor parentCur = pageViewer.theCursor;
            pageViewer.theCursor = Cursors.Wait;
            // The count is inclusive: pages 3 to 7 give 7 - 3 + 1 = 5.
            if (ExportType == ExportTypes.Annotations)
                pageViewer.zenrinixDoc.AnnotMan.save(dlg.FileName, fromPg, toPg - fromPg + 1, HighlightsCB.IsChecked.Value, NotesCB.IsChecked.Value, FreeformCB.IsChecked.Value, bookmarksCB.IsChecked.Value);
            else
                pageViewer.zenrinixDoc.createSummary(dlg.FileName, fromPg, toPg - fromPg + 1, HighlightsCB.IsChecked.Value, NotesCB.IsChecked.Value);
            pageViewer.theCursor = parentCur;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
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
