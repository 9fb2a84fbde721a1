/*
 * Code-behind for the hang details view; the constructor only loads the layout declared in XAML
 * through InitializeComponent, leaving bindings to the markup.
 */
using LorneTro.Models;
using LorneTro.Properties;
using LorneTro.Typographics.Elements;
using LorneTro.Utils;
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Hang
{
    /// <summary>
    /// Interaction logic for DetailsControl.xaml
    /// </summary>
    public partial class DetailsControl : UserControl
    {
        public DetailsControl()
        {
            InitializeComponent();
        }
    }
}
