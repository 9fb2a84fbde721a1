/*
 * Code-behind for a user control; its constructor only calls InitializeComponent to build the
 * content declared in the matching XAML.
 */
using LorneTro.Data;
using LorneTro.Controllers;
using LorneTro.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Media = System.Windows.Media;

namespace LorneTro.Controls {
    /// <summary>
    /// FamilyTreePane.xaml 的交互逻辑
    /// </summary>
    public partial class FamilyTreePane : UserControl {
        public FamilyTreePane() {
            InitializeComponent();
        }
    }
}
