/*
 * Lets the user choose, for each child of one genealogy member, which of that member's spouses is
 * the mother, then saves all choices at once. When the dialog loads, Load reads the children and
 * spouses through a database session on a background task and fills Items and Spouses on the
 * dialog's dispatcher. SetMotherCommand and NullMotherCommand change only the currently selected
 * child, in memory. Each spouse entry carries SetMotherCommand so it can be bound per spouse.
 * Execute then takes every child's mother id, writes them through SetMothers in the background,
 * and passes the member back to the controller's Edit. MemberNode must be assigned before the
 * dialog's Loaded event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class ParentshipViewModel : BaseViewModel
    {


        private readonly IShellController controller;
        private readonly Window dialog;
        private bool isBusy = false;
        private readonly ObservableCollection<ChildItem> items = new ObservableCollection<ChildItem>();
        private ChildItem selectedItem;
        public virtual ChildItem SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem == value)
                    return;
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        public ParentshipViewModel(IShellController controller, Window dialog)
        {

            // Load runs on Loaded rather than here, so a MemberNode assigned after construction is
            // available by then.
            dialog.Loaded += HandleDialogLoaded;
            this.controller = controller;
            this.dialog = dialog;
            // Clears both the mother id and the name. Only the name change raises PropertyChanged,
            // so the row refreshes through MotherName, while MotherId is read back later by
            // Execute.
            this.NullMotherCommand = new Command(() => {
                if (selectedItem != null)
                {
                    selectedItem.MotherId = null;
                    selectedItem.MotherName = null;
                }
            }, () => 
            {
                return selectedItem != null;
            });
            // The argument is the MotherItem the command was invoked with. Its Value becomes the
            // child's MotherId and its Name the shown mother name.
            this.SetMotherCommand = new RelayCommand((args) => {
                var mom = args as MotherItem;
                if (selectedItem != null)
                {
                    selectedItem.MotherId = mom.Value;
                    selectedItem.MotherName = mom.Name;
                }
            }, args=>
            {
                return selectedItem != null;
            });
            this.CloseCommand = new Command(() => dialog.Close());
            // Disabled while a load or save is running and while there are no children to save.
            this.ExecuteCommand = new Command(Execute, () => !this.isBusy && items.Count > 0);
        }
        public virtual ObservableCollection<MotherItem> Spouses { get; } = new ObservableCollection<MotherItem>();

        private void HandleDialogLoaded(object sender, RoutedEventArgs e)
        {
            this.Load();
        }

        internal virtual MemberNode MemberNode { get; set; }
        public virtual bool IsSucceded { get; private set; }
        public void Load()
        {
            this.IsBusy = true;
            // Read on the calling thread before the task starts; a null MemberNode throws here.
            int memberId = MemberNode.MemberIndex.Id;
            List<ChildItem> children = new List<ChildItem>();
            IList<Spouse> spouses = null;
            // The session is opened and disposed inside the task, so all database work stays off
            // the UI thread. Results go into locals that the continuation reads.
            Task.Factory.StartNew(() =>
            {
                using (ISession session = controller.GenealogyDb.OpenSession())
                {
                    var list = session.GetChildren(memberId);
                    spouses = session.GetSpouses(memberId);
                    foreach (var item in list)
                    {
                        // A child without a Mother object keeps MotherName null, while MotherId is
                        // still copied as stored.
                        children.Add(new ChildItem
                        {
                            Id = item.Id,
                            PuMing = item.PuMing,
                            MotherId = item.MotherId,
                            MotherName = item.Mother?.PuMing
                        });
                    }
                }
            }).ContinueWith(r =>
            {
                if (r.IsFaulted)
                {
                    controller.Error("操作失败", r.Exception);
                    return;
                }
                // Bound collections are filled only through the dialog's dispatcher, because the
                // continuation runs on a pool thread.
                Action action = () =>
                {
                    children.ForEach(x=>
                    {
                        items.Add(x);
                    });
                    foreach (var spouse in spouses)
                    {
                        // Every spouse item shares this view model's SetMotherCommand, so a
                        // command bound inside a spouse entry assigns that spouse to the selected
                        // child.
                        Spouses.Add(new MotherItem(spouse.PuMing, spouse.Id) { SetMotherCommand = this.SetMotherCommand });
                    }

                    IsSucceded = true;
                    IsBusy = false; 
                };
                dialog.Dispatcher.Invoke(action);
            });
        }




        public virtual ObservableCollection<ChildItem> Items => items;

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

        private void Execute()
        {
            // Repeats the CanExecute test for calls that bypass the command.
            if (this.isBusy || items.Count < 1)
                return;

            // Maps child id to mother id, where null means no mother. It is built on the UI thread
            // before the save starts. Ids must be distinct, because Dictionary.Add throws on a
            // repeated key.
            Dictionary<int, int?> map = new Dictionary<int, int?>();
            foreach (var item in items)
                map.Add(item.Id, item.MotherId);
            IsBusy = true;
            
            Task.Factory.StartNew(() =>
            {
                using (ISession session = controller.GenealogyDb.OpenSession())
                {
                    session.SetMothers(map);
                }
            }).ContinueWith(r =>
            {
                
                if (r.IsFaulted)
                {
                    // IsBusy is reset on the dispatcher before the error is reported, so the
                    // commands become available again.
                    Action ac = () => { IsBusy = false; };
                    dialog.Dispatcher.Invoke(ac);
                    controller.Error("操作失败", r.Exception);
                    return;
                }
                Action action = () =>
                {
                    IsBusy = false;
                    // After a successful save the controller gets the same member node to edit,
                    // and the success message follows.
                    controller.Edit(MemberNode);
                };
                dialog.Dispatcher.Invoke(action);
                controller.Information("操作成功");
            });
        }

        public virtual ICommand NullMotherCommand { get; }
        public virtual ICommand SetMotherCommand { get; }

        public virtual ICommand ExecuteCommand { get; }

        public virtual ICommand CloseCommand { get; }

        public class MotherItem : DictionaryItem<int>
        {
            
            public MotherItem(string name, int value) : base(name, value)
            {
                
            }
            public virtual ICommand SetMotherCommand { get; set; }
        }

        /// <summary>
        /// Row model for one child. Of its properties, only MotherName notifies listeners.
        /// </summary>
        public class ChildItem : INotifyPropertyChanged
        {
            private string motherName;
            public int Id { get; set; }
            public string PuMing { get; set; }
            public int? MotherId { get; set; }
            public virtual string MotherName
            {
                get => motherName;
                set
                {
                    if (motherName == value)
                        return;
                    motherName = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(MotherName)));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
