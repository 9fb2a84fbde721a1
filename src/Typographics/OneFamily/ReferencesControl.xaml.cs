/*
 * Code-behind for ReferencesControl; its constructor only loads the control's XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// ReferencesControl.xaml 的交互逻辑
    /// </summary>
    public partial class ReferencesControl : UserControl
    {
        public ReferencesControl()
        {
            InitializeComponent();
        }
    }
}
