using System.Windows;

namespace LorneTro.Views
{
    /// <summary>
    /// PropertiesDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PropertiesDialog : Window
    {
        /// <summary>
        /// Edits the three sections of its PropertiesViewModel; each grid is handed to its
        /// section's commands so focus returns to it.
        /// </summary>
        public PropertiesDialog()
        {
            InitializeComponent();
        }
    }
}
