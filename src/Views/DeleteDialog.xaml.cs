using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// DeleteDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteDialog : Window
    {
        /// <summary>
        /// Offers the deletion modes of its DeleteViewModel, which sets DialogResult.
        /// </summary>
        public DeleteDialog()
        {
            InitializeComponent();
        }
    }
}
