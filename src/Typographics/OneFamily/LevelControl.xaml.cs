/*
 * Code-behind for LevelControl; the constructor only loads the control's XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// LevelControl.xaml 的交互逻辑
    /// </summary>
    public partial class LevelControl : UserControl
    {
        public LevelControl()
        {
            InitializeComponent();
        }
    }
}
