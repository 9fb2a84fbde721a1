/*
 * Code-behind for PrintModeDialog; its constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
namespace LorneTro.Typographics.Views
{
    /// <summary>
    /// PrintModeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PrintModeDialog
    {
        public PrintModeDialog()
        {
            InitializeComponent();
        }
    }
}
