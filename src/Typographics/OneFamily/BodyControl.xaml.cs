/*
 * Code-behind for BodyControl; the constructor only loads the control's XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// BodyControl.xaml 的交互逻辑
    /// </summary>
    public partial class BodyControl : UserControl
    {
        public BodyControl()
        {
            InitializeComponent();
        }
    }
}
