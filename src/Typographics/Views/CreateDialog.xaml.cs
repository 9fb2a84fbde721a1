/*
 * Builds the dialog by loading its XAML-defined layout through InitializeComponent in the
 * constructor.
 */
using System.Windows;

namespace LorneTro.Typographics.Views
{
    /// <summary>
    /// CreateDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CreateDialog
    {
        public CreateDialog()
        {
            InitializeComponent();
        }
    }
}
