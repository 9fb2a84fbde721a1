using System.Windows;
using System.Windows.Controls;

namespace LorneTro.Typographics.Hang
{
    /// <summary>
    /// Interaction logic for LevelControl.xaml
    /// </summary>
    public partial class LevelControl : UserControl
    {
        /// <summary>
        /// The markup holds no child elements.
        /// </summary>
        public LevelControl()
        {
            InitializeComponent();
        }
    }
}
