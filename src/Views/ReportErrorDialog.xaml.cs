using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// ReportErrorDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ReportErrorDialog : Window
    {
        /// <summary>
        /// Shows the message and stack trace of its ReportErrorViewModel.
        /// </summary>
        public ReportErrorDialog()
        {
            InitializeComponent();
        }
    }
}
