using System.Windows;

namespace ZensaVel
{
    /// <summary>
    /// Interaction logic for ActivateDlg.xaml
    /// </summary>
    public partial class ActivateDlg : Window
    {
        public ActivateDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is no licence server, so every key is refused and the dialog says so. The key is
        /// neither checked nor kept.
        /// </summary>
        private void ActivateBtn_Click(object sender, RoutedEventArgs e)
        {
            RefusedField.Visibility = Visibility.Visible;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
