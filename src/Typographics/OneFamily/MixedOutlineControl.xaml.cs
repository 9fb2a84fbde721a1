/*
 * Code-behind for MixedOutlineControl. The constructor loads its XAML content, and two
 * RoutedEventArgs handlers for landscape and non-landscape Checked events have empty bodies, so
 * neither choice runs code here.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.OneFamily
{
    /// <summary>
    /// MixedOutlineControl.xaml 的交互逻辑
    /// </summary>
    public partial class MixedOutlineControl : UserControl
    {
        public MixedOutlineControl()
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
