using System.Windows.Controls;

namespace LorneTro.Controls
{
    /// <summary>
    /// QuickInputControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuickInputControl : UserControl
    {
        /// <summary>
        /// Quick-input editor of the workspace; the workspace view model reads and moves the caret
        /// of editControl.
        /// </summary>
        public QuickInputControl()
        {
            InitializeComponent();
        }
    }
}
