/*
 * Code-behind for the user profile window; it loads its markup and closes the window when the
 * close button is clicked.
 */
using System.Windows;

namespace LorneTro.Views
{
    public partial class UserProfileDialog : Window
    {
        public UserProfileDialog()
        {
            this.InitializeComponent();
        }

        private void HandleCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
