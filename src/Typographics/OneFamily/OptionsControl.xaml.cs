/*
 * Code-behind for OptionsControl; its constructor only loads the control's XAML-defined content by
 * calling InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// OptionsControl.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsControl : UserControl
    {
        public OptionsControl()
        {
            InitializeComponent();
        }
    }
}
