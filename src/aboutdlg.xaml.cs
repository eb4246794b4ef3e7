/*
 * Shows the about box, with an activation button that appears only when setMessage is given a
 * non-empty message.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for AboutDlg.xaml
    /// </summary>
    public partial class AboutDlg : Window
    {
        public AboutDlg()
        {
            InitializeComponent();
            this.activateBtn.Visibility = Visibility.Collapsed;
        }

        public void setMessage(string msg)
        {
            DaysLeftField.Text = msg;
            if(DaysLeftField.Text.Length > 0)
                this.activateBtn.Visibility = Visibility.Visible;
            else
                this.activateBtn.Visibility = Visibility.Collapsed;
        }
        
        private void activateBtn_Click(object sender, RoutedEventArgs e)
        {
            ActivateDlg activateDlg = new ActivateDlg();
            // The about box closes before the activation dialog opens modally, so the two are not
            // on screen together.
            this.Close();
            activateDlg.ShowDialog();    
        }
    }
}
