/*
 * Code-behind for a window whose layout comes from its XAML, loaded by the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// ImageExplorer.xaml 的交互逻辑
    /// </summary>
    public partial class ImageExplorer : Window
    {
        public ImageExplorer()
        {
            InitializeComponent();

        }
    }
}
