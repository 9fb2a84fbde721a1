/*
 * Backs the start screen with commands that open or create a .zpx file through file dialogs, open
 * a recent file, or run the controller's Home and Typographics actions. All of these work is
 * handed to the shell controller. The recent-file list is filled by LoadAsync, which reads the MRU
 * list, and on first start the saved options, on a background task before updating through the
 * controller's Invoke. Keyword filters that list through the default collection view of the
 * ListView's items. That view is obtained only when the ListView loads, so Keyword must not change
 * before then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Properties;
using LorneTro.Utils;
using System.Windows.Controls;

namespace LorneTro.ViewModels
{
    class StartViewModel : BaseViewModel
    {
        private ICollectionView collectionView;
        private readonly ObservableCollection<RecentItem> recentItems = new ObservableCollection<RecentItem>();
        private readonly IShellController controller;
        private readonly ListView listView;
        private string keyword;
        private bool isBusy;
        private VerticalAlignment verticalAlignment = VerticalAlignment.Center;
        public StartViewModel(IShellController controller, ListView listView)
        {
            this.controller = controller;
            this.listView = listView;
            this.listView.Loaded += HandleLoaded;
            this.OpenCommand = new Command(() =>
            {
                var dlg = new OpenFileDialog()
                {
                    Title = "打开宗谱文件..",
                    Filter = "宗谱文件|*.zpx"
                };
                // ShowDialog returns a nullable bool, and only an explicit true continues, so
                // cancelling or closing leaves the controller untouched.
                if (dlg.ShowDialog(this.controller.Window) != true)
                    return;
                this.controller.OpenFromStart(dlg.FileName);
            });
            this.NewCommand = new Command(() =>
            {
                var dlg = new SaveFileDialog()
                {
                    Title = "新建家谱",
                    Filter = "宗谱文件|*.zpx"
                };

                if (dlg.ShowDialog(this.controller.Window) != true)
                    return;
                // The save dialog only picks the path for the new file; New receives it.
                this.controller.New(dlg.FileName);
            });
            this.ItemActivateCommand = new Command(() =>
    {
        // Activation with nothing selected does nothing.
        if (SelectedItem != null)
            this.controller.OpenFromStart(SelectedItem.Path);
    });
            this.TypographicsCommand = new Command(() =>
            {//排版
                this.controller.Typographics();
            });
            this.HomeCommand = new Command(() =>
            {//gohome
                this.controller.Home();
            });
        }

        public virtual bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public virtual RecentItem SelectedItem { get; set; }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Filtering acts on the default view over the list's ItemsSource, so it changes what
            // is displayed but leaves recentItems itself unchanged.
            this.collectionView = CollectionViewSource.GetDefaultView(this.listView.ItemsSource);
            collectionView.Filter = target =>
            {
                var x = target as RecentItem;
                // An empty keyword shows every item. Otherwise string.Contains is ordinal and
                // case-sensitive, so the keyword "abc" keeps "abc.zpx" but hides "Abc.zpx".
                return string.IsNullOrEmpty(this.keyword) || x.Name.Contains(this.keyword);
            };
        }
        public virtual string Keyword
        {
            get => this.keyword;
            set
            {
                if (this.keyword == value)
                    return;
                this.keyword = value;
                OnPropertyChanged(nameof(Keyword));
                // Reapplies the filter; collectionView is assigned only in HandleLoaded.
                this.collectionView.Refresh();
            }
        }
        public virtual VerticalAlignment VerticalAlignment
        {
            get => verticalAlignment;
            set
            {
                if (verticalAlignment == value)
                    return;
                verticalAlignment = value;
                OnPropertyChanged(nameof(VerticalAlignment));
            }
        }

        public virtual IEnumerable<RecentItem> RecentItems => recentItems;
        /// <summary>
        /// With isInitializing set, the saved options are also loaded, then given the controller
        /// and applied on the UI thread after the list is filled.
        /// </summary>
        public virtual void LoadAsync(bool isInitializing = false)
        {
            this.IsBusy = true;
            
            IEnumerable<RecentItem> items = null;
            OptionsViewModel options = null;
            Task.Factory.StartNew(() =>
            {
                items = MruList.GetRecentItems();
                if (isInitializing)
                    options = Platform.LoadOptions();
            }).ContinueWith((task) =>
            {
                // Cleared before the fault check, so IsBusy resets on both the error and the
                // success path.
                IsBusy = false;
                if (task.IsFaulted)
                {
                    var agex = task.Exception;
                    // The task's AggregateException is reported with its own message.
                    controller.Error(agex.Message, agex);
                    return;
                }
                controller.Invoke(() =>
                {
                    recentItems.Clear();
                    foreach (var path in items)
                        recentItems.Add(path);
                    if (options != null)
                    {
                        options.SetController(controller);
                        options.Apply();
                    }
                    // Once the list is filled, the content moves from its initial centred position
                    // to the top.
                    VerticalAlignment = System.Windows.VerticalAlignment.Top;
                });
                
            });
        }
        public virtual ICommand OpenCommand { get; }
        public virtual ICommand NewCommand { get; }
        public virtual ICommand HomeCommand { get; }
        public virtual ICommand TypographicsCommand { get; }
        public virtual ICommand ItemActivateCommand { get; }
    }
}
