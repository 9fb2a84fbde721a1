/*
 * Code-behind for a waiting window; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// AsyncWaitingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AsyncWaitingDialog : Window
    {
        public AsyncWaitingDialog()
        {
            InitializeComponent();
        }
    }
}
