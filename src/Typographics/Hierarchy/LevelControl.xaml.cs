/*
 * Code-behind for the hierarchy level view; its constructor only loads the XAML-declared layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using LorneTro.Typographics.Elements;

namespace LorneTro.Typographics.Hierarchy
{
    /// <summary>
    /// Interaction logic for LevelControl.xaml
    /// </summary>
    public partial class LevelControl : UserControl
    {
        public LevelControl()
        {
            InitializeComponent();
        }
    }
}
