/*
 * Code-behind for the hierarchy outline view. The constructor loads the XAML layout through
 * InitializeComponent, and the class provides handlers for the landscape and non-landscape Checked
 * events.
 */
using LorneTro.Typographics.Utils;
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Hierarchy
{
    /// <summary>
    /// Interaction logic for OutlineControl.xaml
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
