/*
 * Code-behind for a dialog window; the constructor only builds its XAML-defined content through
 * InitializeComponent, and no handlers or state are added here.
 */
using System.Windows;
using System.Windows.Controls;
using LorneTro.Models;

using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Controls.Primitives;
using LorneTro.Utils;

namespace LorneTro.Views
{
    /// <summary>
    /// StatDialog.xaml 的交互逻辑
    /// </summary>
    public partial class StatDialog : Window
    {
        public StatDialog()
        {
            InitializeComponent();
        }
    }
}
