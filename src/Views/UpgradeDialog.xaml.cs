using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// UpgradeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeDialog : Window
    {
        /// <summary>
        /// Picks the old and new file and runs the upgrade through its UpgradeViewModel.
        /// </summary>
        public UpgradeDialog()
        {
            InitializeComponent();
        }
    }
}
