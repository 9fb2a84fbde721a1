/*
 * Code-behind for MixedDetailsControl; its constructor only loads the control's XAML-defined
 * content by calling InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// MixedDetailsControl.xaml 的交互逻辑
    /// </summary>
    public partial class MixedDetailsControl : UserControl
    {
        public MixedDetailsControl()
        {
            InitializeComponent();
        }
    }
}
