/*
 * Code-behind for DetailsLevelControl; its constructor only loads the control's XAML-defined
 * content by calling InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// DetailsLevelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DetailsLevelControl : UserControl
    {
        public DetailsLevelControl()
        {
            InitializeComponent();
        }
    }
}
