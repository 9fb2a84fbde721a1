/*
 * Code-behind for a Page, meant to be hosted by a navigation container rather than shown as its
 * own window; the constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorneTro.ViewModels;

namespace LorneTro.Views
{
    /// <summary>
    /// StartPage.xaml 的交互逻辑
    /// </summary>
    public partial class StartPage : Page
    {
        public StartPage()
        {
            InitializeComponent();
        }
    }

    
}
