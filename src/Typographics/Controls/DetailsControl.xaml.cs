/*
 * Code-behind for a user control; the constructor only runs InitializeComponent to create the
 * XAML-defined elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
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
