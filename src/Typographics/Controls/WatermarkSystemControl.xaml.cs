/*
 * Code-behind whose only work is loading the XAML-defined watermark control through
 * InitializeComponent when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// WatermarkSystemControl.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkSystemControl : UserControl
    {
        public WatermarkSystemControl()
        {
            InitializeComponent();
        }
    }
}
