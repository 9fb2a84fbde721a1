/*
 * Code-behind for the Edit page. The constructor loads the page's XAML-defined layout through
 * InitializeComponent and then reads the page's FontFamily property into a local variable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorneTro.Data;
using LorneTro.Typographics.Controls;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.ViewModels;
using LorneTro.Typographics.Views;

namespace LorneTro.Typographics.Views
{
    /// <summary>
    /// Edit.xaml 的交互逻辑
    /// </summary>
    public partial class Edit : Page
    {
        public Edit()
        {
            InitializeComponent();
            var typeface = FontFamily;
        }
    }
}
