using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// FieldsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FieldsWindow : Window
    {
        /// <summary>
        /// Toggles the options of the FormOptions it is given as DataContext; the workspace saves
        /// each change while the window is open.
        /// </summary>
        public FieldsWindow()
        {
            InitializeComponent();
        }
    }
}
