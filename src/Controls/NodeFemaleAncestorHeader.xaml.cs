using System.Windows.Controls;

namespace LorneTro.Controls
{
    /// <summary>
    /// NodeFemaleAncestorHeader.xaml 的交互逻辑
    /// </summary>
    public partial class NodeFemaleAncestorHeader : UserControl
    {
        /// <summary>
        /// Tree-node header of a female top-level ancestor, marked 奶, in the female colour.
        /// </summary>
        public NodeFemaleAncestorHeader()
        {
            InitializeComponent();
        }
    }
}
