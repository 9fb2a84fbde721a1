/*
 * Code-behind for a repair dialog window; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// RepairLevelDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RepairLevelDialog : Window
    {
        public RepairLevelDialog()
        {
            InitializeComponent();
        }
    }
}
