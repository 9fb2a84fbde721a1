/*
 * Code-behind whose only work is loading the XAML-defined user control through InitializeComponent
 * when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// TabularDetailsNameControl.xaml 的交互逻辑
    /// </summary>
    public partial class TabularDetailsNameControl : UserControl
    {
        public TabularDetailsNameControl()
        {
            InitializeComponent();
        }
    }
}
