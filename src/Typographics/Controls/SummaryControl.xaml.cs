/*
 * Code-behind that only loads the XAML-defined summary control through InitializeComponent and
 * holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// SummaryControl.xaml 的交互逻辑
    /// </summary>
    public partial class SummaryControl : UserControl
    {
        public SummaryControl()
        {
            InitializeComponent();
        }
    }
}
