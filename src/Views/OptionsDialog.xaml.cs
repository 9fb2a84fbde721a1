/*
 * Code-behind for an options window; the constructor only loads the XAML layout and adds no
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// OptionsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsDialog : Window
    {
        public OptionsDialog()
        {
            InitializeComponent();
        }
    }
}
