/*
 * Code-behind for a user control whose only logic is loading its XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// BranchTitleControl.xaml 的交互逻辑
    /// </summary>
    public partial class BranchTitleControl : UserControl
    {
        public BranchTitleControl()
        {
            InitializeComponent();
        }
    }
}
