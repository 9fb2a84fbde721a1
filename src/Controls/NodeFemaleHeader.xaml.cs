using System.Windows.Controls;

namespace LorneTro.Controls
{
    /// <summary>
    /// NodeFemaleHeader.xaml 的交互逻辑
    /// </summary>
    public partial class NodeFemaleHeader : UserControl
    {
        /// <summary>
        /// Tree-node header of a female member, in the female colour.
        /// </summary>
        public NodeFemaleHeader()
        {
            InitializeComponent();
        }
    }
}
