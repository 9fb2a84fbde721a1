using System.Windows.Controls;

namespace LorneTro.Controls
{
    /// <summary>
    /// WorkspacePane.xaml 的交互逻辑
    /// </summary>
    public partial class WorkspacePane : UserControl
    {
        /// <summary>
        /// Edit pane of the workspace view model: the member and spouse tabs, or quickInputControl
        /// while quick input is on, and the member's photos.
        /// </summary>
        public WorkspacePane()
        {
            InitializeComponent();
        }
    }
}
