/*
 * Code-behind for a rearrange dialog; all it does is build the XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using LorneTro.Models;

namespace LorneTro.Views
{
    /// <summary>
    /// RearrangeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RearrangeDialog : Window
    {
        public RearrangeDialog()
        {
            InitializeComponent();
        }
    }
}
