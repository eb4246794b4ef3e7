/*
 * Lets the user type or browse for a link target for a Highlight and stores it on that highlight.
 * Whole-number text is treated as a page number and accepted only between 1 and the document's
 * NPages. Any other text, such as a file path chosen through the browse dialog, is stored as it
 * is. After storing the link, OK updates the cursor of the on-page HighlightControl, and adds its
 * link image, based on the highlight's LinkType.
 */
namespace ZensaVel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Microsoft.Win32;
    using ZensaVel.Sources.Dialogs;

    /// <summary>
    /// Interaction logic for LinkDlg.xaml
    /// </summary>
    public partial class LinkDlg : Window
    {
        private string linkStr; 
        private ZenrinixDoc zenrinixDoc;
        private Highlight highlight;
        private HighlightControl wpfRect;

        //Constructor
        public LinkDlg(ZenrinixDoc od, HighlightControl rct, Highlight hl)
        {
            zenrinixDoc = od;
            highlight = hl; 
            wpfRect = rct;
            this.InitializeComponent();
            // The box is prefilled only when the highlight already has a non-empty link, so an
            // empty string and null are treated the same.
            if (hl.Link != null && hl.Link.Length > 0)
            {
                this.LinkTextBox.Text = hl.Link;
            }
        }

        //Browse to file handler
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog(); 
            // FileOk fires only when the user confirms a file, so cancelling the browse dialog
            // leaves the typed text unchanged.
            ofd.FileOk += new System.ComponentModel.CancelEventHandler(OnOpen);
            ofd.CheckFileExists = true; 
            ofd.CheckPathExists = true;
            ofd.Filter = "All files (*.*)|*.*";
            ofd.ShowDialog();
        }

        private void OnOpen(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OpenFileDialog ofd = (OpenFileDialog)sender;
            this.LinkTextBox.Text = ofd.FileName;
        }
        
        //Cancel Button Handler
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //OK Button Handler 
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            linkStr = this.LinkTextBox.Text;
            int pgNo = -1; 
            try
            {
                // Text that isn't an integer throws here and falls to the catch, which treats it
                // as a non-page link. For example, "C:\a.pdf" is stored as typed.
                pgNo = Int32.Parse(linkStr); 

                //Validate target page link
                if (pgNo <= 0 || pgNo > zenrinixDoc.NPages)
                {
                    string errMsg = App.mainTextResourceDictionary["InvalidPgNo"] as string + " " + zenrinixDoc.NPages; 
                    MessageDlgBox msgBox = new MessageDlgBox(MessageDlgBox.DialogType.OkDlg, null, errMsg);
                    msgBox.ShowDialog(); 
                    return; 
                }
            }
            catch (Exception )
            {
                //Not a page link
                pgNo = -1;
            }

            highlight.Link = linkStr; 
            // A hand cursor and link image are shown only when the stored link gives a LinkType
            // other than NONE; otherwise the cursor is reset.
            if (highlight.LinkType != LinkTypes.NONE)
            {
                wpfRect.Cursor = Cursors.Hand;
                wpfRect.setLinkImage();
            }
            else
            {
                wpfRect.Cursor = null;
            }
            this.Close(); 
        }
    }
}
