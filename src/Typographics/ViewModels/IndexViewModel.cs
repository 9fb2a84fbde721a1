/*
 * View model for the page that lists stored typographic layouts and edits one of them. Items holds
 * one ItemViewModel per stored record. Once the list view loads, its default collection view
 * groups, sorts and filters them by Keyword. Activate loads the selected record in a background
 * action and publishes an EditViewModel as EditingItem, and the save, export, preview and ruler
 * commands act on that EditingItem. Each repository call runs inside its own using block over
 * Platform.OpenSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Win32;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Views;
using LorneTro.Utils;
using LorneTro.ViewModels;

namespace LorneTro.Typographics.ViewModels
{
    public class IndexViewModel : BaseViewModel
    {
        /// <summary>
        /// Same bundled preview database path that EditViewModel uses, opened when no genealogy
        /// database is open.
        /// </summary>
        static readonly string previewDbPath;

        static IndexViewModel()
        {
            previewDbPath = Path.Combine(Platform.StartupPath, @"Data\preview.db");
        }

        readonly IShellController controller;
        /// <summary>
        /// List from the index page; its default collection view is configured in
        /// HandleListViewLoaded.
        /// </summary>
        readonly ListView listView;
        ItemViewModel selectedItem;
        EditViewModel editingItem;
        /// <summary>
        /// Null until the list view has loaded. Keyword refreshes it directly, while Save checks it
        /// for null first.
        /// </summary>
        ICollectionView collectionView;
        string keyword;

        public virtual string Keyword
        {
            get { return keyword; }
            // A new keyword re-runs the collection view filter, so the list narrows at once.
            set
            {
                if (keyword == value)
                    return;

                keyword = value;
                OnPropertyChanged("Keyword");
                collectionView.Refresh();
            }
        }

        public virtual ItemViewModel SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem == value)
                    return;

                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public virtual EditViewModel EditingItem
        {
            get { return editingItem; }
            set
            {
                if (this.editingItem == value)
                    return;

                this.editingItem = value;
                OnPropertyChanged("EditingItem");
            }
        }

        protected virtual void Create()
        {
            // Any failure, whether in loading categories or in the dialog, is reported through
            // controller.Error instead of being thrown.
            try
            {
                var dialog = new CreateDialog();
                IEnumerable<string> categories = null;
                using (var settings = Platform.OpenSettings())
                {
                    categories = settings.Typographics.GetCategories();
                }
                var viewModel = new CreateViewModel(controller, dialog, categories);
                dialog.DataContext = viewModel;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.Owner = controller.Window;

                // Only a confirmed dialog adds the new record. It is then selected, and the view
                // is refreshed so it is regrouped and resorted.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    var item = new ItemViewModel(viewModel.Result);
                    Items.Add(item);
                    SelectedItem = item;
                    collectionView.Refresh();
                }
            }
            catch (Exception e)
            {
                controller.Error("创建版式出现异常", e);
            }
        }

        protected virtual void Import()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "导入版式";
            dialog.Filter = "版式文件|*.zpt";

            // Cancelling the file dialog returns without touching the list.
            if (!dialog.ShowDialog(controller.Window).GetValueOrDefault())
            {
                return;
            }

            var filePath = dialog.FileName;
            try
            {
                var doc = XDocument.Load(filePath);

                // The file must be XML whose root element's local name is Typographic; anything
                // else is reported and skipped. Malformed XML throws and lands in the catch below.
                if (!doc.Root.Name.LocalName.Equals("Typographic"))
                {
                    controller.Error("不是有效的版式文件", null);
                    return;
                }

                var model = TypographicElement.Parse(doc);
                IEnumerable<string> categories = null;
                using (var settings = Platform.OpenSettings())
                {
                    categories = settings.Typographics.GetCategories();
                }
                var win = new CreateDialog();
                // Unlike Create, this dialog is given the parsed model, with the categories set
                // through CategorySource.
                var viewModel = new CreateViewModel(controller, win, model);
                viewModel.CategorySource = categories;
                viewModel.Name = Path.GetFileNameWithoutExtension(filePath); // default name is the file's
                win.DataContext = viewModel;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Owner = controller.Window;

                if (win.ShowDialog().GetValueOrDefault())
                {
                    var item = new ItemViewModel(viewModel.Result);
                    Items.Add(item);
                    SelectedItem = item;
                    collectionView.Refresh();
                }
            }
            catch (Exception e)
            {
                controller.Error("导入版式出现异常", e);
            }
        }

        protected virtual void Export()
        {
            // Export needs an open layout; the file name defaults to that layout's Name.
            if (editingItem == null)
                return;

            var dialog = new SaveFileDialog();
            dialog.Title = "导出版式";
            dialog.Filter = "版式文件|*.zpt";
            dialog.FileName = editingItem.Name;

            if (dialog.ShowDialog(controller.Window).GetValueOrDefault())
            {
                try
                {
                    // File.Create replaces any existing file at that path.
                    using (var stream = File.Create(dialog.FileName))
                    {
                        editingItem.Model.Save(stream);
                    }
                    controller.Information("版式导出成功");
                }
                catch (Exception e)
                {
                    controller.Error("导出版式出现异常", e);
                }
            }
        }

        protected virtual GenealogyDb GetPreviewDb()
        {
            return GenealogyDb.FromFile(previewDbPath);
        }

        protected virtual void Activate()
        {
            if (selectedItem == null)
                return;

            // EditingItem is cleared first, so every command that needs it is disabled while the
            // new layout loads.
            EditingItem = null;
            // The tree selection is read before the background action starts. The closure below
            // reads selectedItem again when the action runs.
            var selectedNode = controller.Tree.SelectedNode;
            controller.BeginAction(monitor =>
            {
                Typographic item = null;
                IEnumerable<string> categories = null;
                IList<Member> ancestors = null;
                IEnumerable<SettingsItem<string>> props = null;
                using (var settings = Platform.OpenSettings())
                {
                    var repo = settings.Typographics;
                    item = repo.Find(selectedItem.Id);
                    categories = repo.GetCategories();
                }

                var preview = false;
                var db = controller.GenealogyDb;
                // Same database choice as EditViewModel.CreateDocument: the preview database is
                // opened only when none is open and is disposed here, and the controller's
                // database is left open.
                if (db == null)
                {
                    db = GetPreviewDb();
                    preview = true;
                }
                using (var session = db.OpenSession())
                {
                    // A selected tree node limits the start set to that one member; otherwise
                    // every member returned by GetAncestors is offered.
                    if (selectedNode != null)
                    {
                        var member = session.GetMember(selectedNode.MemberIndex.Id);
                        ancestors = new[] { member };
                    }
                    else
                    {
                        ancestors = session.GetAncestors();
                    }
                    props = session.GetProperties();
                }
                if (preview)
                {
                    db.Dispose();
                }

                // The EditViewModel is created through controller.Invoke, as the list additions in
                // LoadAsync are. The first start member becomes the default Ancestor when there is
                // one.
                controller.Invoke(() =>
                {
                    var vm = new EditViewModel(controller, item, props, false);
                    vm.CategorySource = categories;
                    vm.Options.Ancestors = ancestors;
                    if (ancestors != null && ancestors.Count > 0)
                    {
                        vm.Options.Ancestor = ancestors[0];
                    }
                    EditingItem = vm;
                });
            }, "加载版式 " + selectedItem.Name);
        }

        protected virtual void Remove()
        {
            if (selectedItem == null)
                return;

            // The user must confirm before the record is deleted from the repository.
            if (!controller.AskQuestion("确定要删除改版式?"))
                return;

            try
            {
                using (var settings = Platform.OpenSettings())
                {
                    var repo = settings.Typographics;
                    repo.Delete(selectedItem.Item);
                }
                // The list entry is removed, and the selection and editor cleared, only after the
                // repository delete succeeds.
                Items.Remove(selectedItem);
                SelectedItem = null;
                EditingItem = null;
                collectionView.Refresh();
            }
            catch (Exception e)
            {
                controller.Error("删除失败", e);
            }
        }

        protected virtual void Save()
        {
            try
            {
                // editingItem is not checked here; SaveCommand is enabled only while it is set.
                // GetUpdateSource writes the edited Model into the record before the repository
                // update.
                var model = editingItem.GetUpdateSource();
                var bytes = editingItem.Model.ToBytes();
                using (var settings = Platform.OpenSettings())
                {
                    var repo = settings.Typographics;
                    repo.Update(model);
                }

                var item = selectedItem;
                if (item != null)
                {
                    // The selected list entry is handed the saved record through Invalidate, then
                    // the view is refreshed to regroup and resort.
                    item.Invalidate(model);
                }
                if (collectionView != null)
                {
                    collectionView.Refresh();
                }
                controller.Information("版式信息已成功保存");
            }
            catch (Exception e)
            {
                controller.Error("保存失败:", e);
            }
        }

        public IndexViewModel(IShellController controller, Views.Index indexPage)
        {
            indexPage.FontFamily = Platform.GetFontFamily(indexPage.FontFamily);
            this.Items = new ObservableCollection<ItemViewModel>();
            this.controller = controller;
            this.listView = indexPage.listView;
            // The collection view is set up on Loaded, once the list view has its ItemsSource.
            this.listView.Loaded += HandleListViewLoaded;
            // Each command pairs an action with a CanExecute test. The ruler, export, save,
            // preview and save-as commands are enabled only while EditingItem is set.
            this.ToggleRulerCommand = new Command(() =>
            {
                if (editingItem != null)
                {
                    editingItem.ShowRuler = !editingItem.ShowRuler;
                }
            }, () => editingItem != null);
            this.RemoveCommand = new Command(Remove, () => selectedItem != null);
            this.ItemActivateCommand = new Command(Activate, () => Items.Count > 0);
            this.CreateCommand = new Command(Create);
            this.HomeCommand = new Command(controller.Home);
            this.ImportCommand = new Command(Import);
            this.ExportCommand = new Command(Export, () => editingItem != null);
            this.SaveCommand = new Command(Save, () => editingItem != null);
            this.ReloadCommand = new Command(LoadAsync);
            this.PreviewCommand = new Command(Preview, () => editingItem != null);
            // Save-as also needs a built Document and a non-null Platform.User, and its failures
            // are reported through controller.Error.
            this.SaveAsCommand = new Command(() => 
            {
                try
                {
                    if (editingItem != null)
                    {
                        editingItem.SaveAs();
                    }
                }
                catch (Exception e)
                {
                    this.controller.Error("另存文档失败", e);
                }
            }, () => editingItem != null && editingItem.Document != null && Platform.User != null);
        }

        protected virtual void Preview()
        {
            if (editingItem == null)
                return;
            editingItem.Preview();
        }

        private void HandleListViewLoaded(object sender, RoutedEventArgs e)
        {
            collectionView = CollectionViewSource.GetDefaultView(listView.ItemsSource);
            // Entries are grouped by Category and, within each group, shown newest Created first.
            collectionView.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            collectionView.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Descending));
            // An empty keyword shows every entry. Otherwise only entries whose Name contains the
            // keyword as a case-sensitive substring are shown, so an entry with a null Name is
            // hidden.
            collectionView.Filter = item =>
            {
                if (string.IsNullOrEmpty(keyword))
                    return true;

                var model = item as ItemViewModel;
                return model.Name != null && model.Name.Contains(keyword);
            };
        }

        public virtual ICommand ToggleRulerCommand { get; }

        public virtual ICommand SaveCommand { get; }

        public virtual ICommand ReloadCommand { get; }

        public virtual ICommand ItemActivateCommand { get; }

        public virtual ICommand ImportCommand { get; }

        public virtual ICommand ExportCommand { get; }

        public virtual ICommand CreateCommand { get; }

        public virtual ICommand RemoveCommand { get; }

        public virtual ICommand HomeCommand { get; }

        public virtual ICommand PreviewCommand { get; }

        public virtual ICommand SaveAsCommand { get; }

        public virtual ObservableCollection<ItemViewModel> Items { get; }

        public virtual void LoadAsync()
        {
            // State is cleared synchronously, before the background load starts, so the list stays
            // empty while records are read.
            SelectedItem = null;
            EditingItem = null;
            Items.Clear();
            controller.BeginAction(monitor =>
            {
                IList<Typographic> items;
                using (var settings = Platform.OpenSettings())
                {
                    var repo = settings.Typographics;
                    items = repo.Get();
                }
                // Records read in the background are added to Items through controller.Invoke.
                controller.Invoke(() =>
                {
                    foreach (var item in items)
                    {
                        Items.Add(new ItemViewModel(item));
                    }
                });
            }, "加载版式列表");
        }
    }
}
