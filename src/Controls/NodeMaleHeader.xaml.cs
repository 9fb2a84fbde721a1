using System.Windows.Controls;

namespace LorneTro.Controls
{
    /// <summary>
    /// NodeMaleHeader.xaml 的交互逻辑
    /// </summary>
    public partial class NodeMaleHeader : UserControl
    {
        /// <summary>
        /// Tree-node header of a male member: its icon and full name, from the MemberIndex DataContext.
        /// </summary>
        public NodeMaleHeader()
        {
            InitializeComponent();
        }
    }
}
