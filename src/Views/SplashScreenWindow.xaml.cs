/*
 * Splash window code-behind that only loads its markup.
 */
using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// SplashScreenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            this.InitializeComponent();
        }
    }
}
