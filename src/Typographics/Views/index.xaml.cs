/*
 * Code-behind for the Index page. The constructor only calls InitializeComponent, which loads the
 * layout declared in the page's XAML and connects its named elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LorneTro.Typographics;
using LorneTro.Typographics.Controls;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.ViewModels;
using LorneTro.Typographics.Views;
using LorneTro.Utils;

namespace LorneTro.Typographics.Views
{
    /// <summary>
    /// Index.xaml 的交互逻辑
    /// </summary>
    public partial class Index : Page
    {
        public Index()
        {
            InitializeComponent();
        }
    }
}
