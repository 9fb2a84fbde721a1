using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// OutlineControl.xaml 的交互逻辑
    /// </summary>
    public partial class OutlineControl : UserControl
    {
        /// <summary>
        /// Generic outline panel, used for templates of the default type; its DataContext is the
        /// model's outline.
        /// </summary>
        public OutlineControl()
        {
            InitializeComponent();
        }
    }
}
