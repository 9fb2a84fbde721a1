/*
 * Code-behind for OutlineControl. The constructor loads its XAML content, and two RoutedEventArgs
 * handlers for landscape and non-landscape Checked events have empty bodies, so neither choice
 * runs code here.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// OutlineControl.xaml 的交互逻辑
    /// </summary>
    public partial class OutlineControl : UserControl
    {
        public OutlineControl()
        {
            InitializeComponent();
        }
        private void HandleLandscapeChecked(object sender, RoutedEventArgs e)
        {

        }

        private void HandleNonLandscapeChecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
