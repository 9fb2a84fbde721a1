/*
 * Login window bound to a LoginViewModel. WPF's PasswordBox.Password cannot be data-bound, so the
 * box is seeded from the model and every change is copied back by hand.
 */
using System.Windows;
using System.Windows.Controls;
using LorneTro.ViewModels;

namespace LorneTro.Views
{
    /// <summary>
    /// LoginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoginDialog : Window
    {
        private readonly LoginViewModel model;
        public LoginDialog()
        {
            // Created before InitializeComponent so the view model exists before the XAML loads.
            model = new LoginViewModel(this);
            InitializeComponent();
            this.DataContext = model;

            passwordBox.Password = model.Password;
            // Subscribed after seeding, so setting the initial password does not trigger a write
            // back to the model.
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            model.Password = passwordBox.Password;
        }
    }
}
