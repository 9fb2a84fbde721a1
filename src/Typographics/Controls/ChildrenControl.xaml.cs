/*
 * Code-behind for a user control; its constructor does nothing beyond InitializeComponent loading
 * the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// ChildrenControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChildrenControl : UserControl
    {
        public ChildrenControl()
        {
            InitializeComponent();
        }
    }
}
