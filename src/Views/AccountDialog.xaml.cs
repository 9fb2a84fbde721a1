/*
 * Code-behind for the account window; it loads its markup and closes the window when the close
 * button is clicked.
 */
using System.Windows;

namespace LorneTro.Views
{
    public partial class AccountDialog : Window
    {
        public AccountDialog()
        {
            this.InitializeComponent();
        }

        private void HandleCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
