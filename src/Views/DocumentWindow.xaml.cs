using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// DocumentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DocumentWindow : Window
    {
        /// <summary>
        /// Shows the Document of its DocumentViewModel.
        /// </summary>
        public DocumentWindow()
        {
            InitializeComponent();
        }
    }
}
