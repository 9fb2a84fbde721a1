/*
 * Code-behind for DetailsControl; its constructor only loads the XAML-defined content of the
 * control through InitializeComponent.
 */
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// DetailsControl.xaml 的交互逻辑
    /// </summary>
    public partial class DetailsControl : UserControl
    {
        public DetailsControl()
        {
            InitializeComponent();
        }
    }
}
