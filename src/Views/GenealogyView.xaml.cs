/*
 * Code-behind for a window whose content is defined in XAML; the constructor loads it and a Loaded
 * handler is wired.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Views
{
    /// <summary>
    /// GenealogyView.xaml 的交互逻辑
    /// </summary>
    public partial class GenealogyView : Window
    {
        public GenealogyView()
        {
            InitializeComponent();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
