using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// AboutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Shows the product details of its AboutViewModel.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
