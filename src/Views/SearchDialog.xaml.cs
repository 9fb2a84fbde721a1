/*
 * Code-behind for a search dialog window; the constructor only builds the content declared in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using LorneTro.Utils;
using LorneTro.Views;
using LorneTro.Models;

namespace LorneTro.Views
{
    /// <summary>
    /// SearchDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SearchDialog : Window
    {
        public SearchDialog()
        {
            InitializeComponent();
        }
    }
}
