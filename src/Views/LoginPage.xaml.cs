/*
 * Code-behind for a page whose content is entirely defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// LoginPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
