/*
 * Code-behind for the father view; its constructor just loads the layout declared in XAML via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using LorneTro.Models;

namespace LorneTro.Typographics.Hang
{
    /// <summary>
    /// Interaction logic for FatherControl.xaml
    /// </summary>
    public partial class FatherControl : UserControl
    {
        public FatherControl()
        {
            InitializeComponent();
        }
    }
}
