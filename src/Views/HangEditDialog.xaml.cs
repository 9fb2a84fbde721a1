/*
 * Code-behind for an edit dialog window; it adds no logic of its own, and the constructor only
 * builds the XAML-defined layout through InitializeComponent.
 */
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using LorneTro.Models;
using LorneTro.ViewModels;

namespace LorneTro.Views
{
    /// <summary>
    /// HangEditDialog.xaml 的交互逻辑
    /// </summary>
    public partial class HangEditDialog : Window
    {
        public HangEditDialog()
        {
            InitializeComponent();
        }
    }
}
