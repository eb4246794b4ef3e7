using System.Windows;

namespace ZensaVel.Sources.Dialogs
{
    /// <summary>
    /// Modal message box with OK, or Yes and No. result is "ok", "yes" or "no" after ShowDialog;
    /// a Yes/No box closed any other way answers "no", an OK box so closed leaves it empty.
    /// </summary>
    public partial class MessageDlgBox : Window
    {
        public enum DialogType { OkDlg, YesNoDlg }

        public string result = "";

        public MessageDlgBox(DialogType type, Window owner, string message)
        {
            InitializeComponent();
            if (owner != null)
                Owner = owner;
            MessageField.Text = message;
            OkBtn.Visibility = type == DialogType.OkDlg ? Visibility.Visible : Visibility.Collapsed;
            YesBtn.Visibility = NoBtn.Visibility = type == DialogType.YesNoDlg ? Visibility.Visible : Visibility.Collapsed;
            if (type == DialogType.YesNoDlg)
                result = "no";
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            result = "ok";
            Close();
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            result = "yes";
            Close();
        }

        private void NoBtn_Click(object sender, RoutedEventArgs e)
        {
            result = "no";
            Close();
        }
    }
}
