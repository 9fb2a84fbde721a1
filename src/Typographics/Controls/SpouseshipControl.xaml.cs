/*
 * Code-behind for a user control; construction only runs InitializeComponent, which creates the
 * layout from its XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// SpouseshipControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpouseshipControl : UserControl
    {
        public SpouseshipControl()
        {
            InitializeComponent();
        }
    }
}
