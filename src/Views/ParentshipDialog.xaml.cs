/*
 * Dialog window code-behind whose constructor does nothing beyond InitializeComponent loading the
 * markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// ParentshipDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ParentshipDialog : Window
    {
        public ParentshipDialog()
        {
            InitializeComponent();
        }
    }
}
