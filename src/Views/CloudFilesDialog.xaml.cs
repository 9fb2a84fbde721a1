using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// CloudFilesDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CloudFilesDialog : Window
    {
        /// <summary>
        /// Lists the cloud files of its CloudFilesViewModel, which loads them once the window has
        /// loaded.
        /// </summary>
        public CloudFilesDialog()
        {
            InitializeComponent();
        }
    }
}
