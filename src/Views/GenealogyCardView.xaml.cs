/*
 * Window that builds its own view model as data context and starts a search with a null argument
 * once the items control has loaded.
 */
using System.Windows;
using LorneTro.ViewModels;

namespace LorneTro.Views
{
    /// <summary>
    /// GenealogyCardView.xaml 的交互逻辑
    /// </summary>
    public partial class GenealogyCardView : Window
    {
        GenealogyCarViewModel vm;
        public GenealogyCardView()
        {
            InitializeComponent();
            vm = new GenealogyCarViewModel();
            this.DataContext = vm;
        }

        private void ItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            vm.SearchAsync(null);
        }
    }
}
