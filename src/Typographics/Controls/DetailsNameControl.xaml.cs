/*
 * Code-behind for a user control whose constructor only calls InitializeComponent to load its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// DetailsNameControl.xaml 的交互逻辑
    /// </summary>
    public partial class DetailsNameControl : UserControl
    {
        public DetailsNameControl()
        {
            InitializeComponent();
        }
    }
}
