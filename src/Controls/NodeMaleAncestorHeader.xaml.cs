using System.Windows.Controls;

namespace LorneTro.Controls
{
    /// <summary>
    /// NodeMaleAncestorHeader.xaml 的交互逻辑
    /// </summary>
    public partial class NodeMaleAncestorHeader : UserControl
    {
        /// <summary>
        /// Tree-node header of a male top-level ancestor, marked 祖.
        /// </summary>
        public NodeMaleAncestorHeader()
        {
            InitializeComponent();
        }
    }
}
