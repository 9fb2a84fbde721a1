using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// NewVersionDialog.xaml 的交互逻辑
    /// </summary>
    public partial class NewVersionDialog : Window
    {
        /// <summary>
        /// Shows the offered package of its NewVersionViewModel, which sets DialogResult.
        /// </summary>
        public NewVersionDialog()
        {
            InitializeComponent();
        }
    }
}
