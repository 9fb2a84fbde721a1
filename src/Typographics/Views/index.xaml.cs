using System;
using System.Windows;
using System.Windows.Controls;
using LorneTro.Aigle;
using LorneTro.Aigle.Serializations;
using LorneTro.Aigle.ViewModels;
using LorneTro.Drawings;
using LorneTro.Drawings.Layouts;
using LorneTro.Mementos;
using LorneTro.Typographics;
using LorneTro.Typographics.Artifects;
using LorneTro.Typographics.Commands;
using LorneTro.Typographics.Controls;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Serialization;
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
        /// <summary>
        /// The XAML splits the page into an auto-width listView column and an editHostControl grid
        /// that takes the remaining width.
        /// </summary>
        public Index()
        {
            InitializeComponent();
        }
    }
}
