/*
 * Code-behind whose only work is loading the XAML-defined editing control through
 * InitializeComponent when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// TypographicEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class TypographicEditControl : UserControl
    {
        public TypographicEditControl()
        {
            InitializeComponent();
        }
    }
}
