using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// PaymentDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentDialog : Window
    {
        /// <summary>
        /// Picks source and method and pays through its PaymentViewModel, which sets DialogResult.
        /// </summary>
        public PaymentDialog()
        {
            InitializeComponent();
        }
    }
}
