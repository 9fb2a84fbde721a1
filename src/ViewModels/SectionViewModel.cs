/*
 * Holds one editable, ordered list of SettingsItem<T> with a selected index, and provides append,
 * remove and move commands for a DataGrid. Each command takes the grid as its parameter so that
 * keyboard focus can return to it after the change.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class SectionViewModel<T> : BaseViewModel
    {
        private readonly ObservableCollection<SettingsItem<T>> items = new ObservableCollection<SettingsItem<T>>();
        private int selectedIndex;

        /// <summary>
        /// When set, the factory builds each appended item and receives this section, so it can
        /// look at the existing items.
        /// </summary>
        public virtual Func<SectionViewModel<T>, SettingsItem<T>> ItemFactory { get; set; }

        public SectionViewModel()
        {
            // Only custom items can be removed, and only when the selection lies inside the list.
            RemoveCommand = new RelayCommand(args => {
                items.RemoveAt(selectedIndex);
                (args as DataGrid)?.Focus();
            }, args => selectedIndex >= 0 && selectedIndex < items.Count && items[selectedIndex].IsCustom);
            AppendCommand = new RelayCommand(args => {
                if (ItemFactory != null) {
                    items.Add(ItemFactory(this));
                }
                else {
                    items.Add(new SettingsItem<T>());
                }
                // The appended item becomes the selection.
                SelectedIndex = items.Count - 1;
                (args as DataGrid)?.Focus();
            }, null);
            // The move commands do nothing unless the parameter is a DataGrid. Otherwise they
            // remove the selected item and reinsert it one slot up or down, and the can-execute
            // checks keep both positions inside the list.
            UpCommand = new RelayCommand(args => {
                var cell = args as DataGrid;
                if (cell == null) {
                    return;
                }
                var index = SelectedIndex;
                var movedItem = items[SelectedIndex];
                items.Remove(movedItem);
                items.Insert(index - 1, movedItem);
                SelectedIndex = index - 1;
                cell.Focus();
            }, args => SelectedIndex > 0);
            DownCommand = new RelayCommand(args => {
                var cell = args as DataGrid;
                if (cell == null) {
                    return;
                }
                var index = SelectedIndex;
                var movedItem = items[SelectedIndex];
                items.Remove(movedItem);
                items.Insert(index + 1, movedItem);
                SelectedIndex = index + 1;
                cell.Focus();
            }, args => SelectedIndex >= 0 && SelectedIndex < items.Count - 1);
        }

        /// <summary>
        /// Starts at 0 and raises PropertyChanged only when the value changes.
        /// </summary>
        public virtual int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value) {
                    return;
                }
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public virtual ICommand UpCommand { get; }
        public virtual ICommand DownCommand { get; }
        public virtual ICommand AppendCommand { get; }
        public virtual ICommand RemoveCommand { get; }

        public virtual ObservableCollection<SettingsItem<T>> Items { get { return items; } }
    }
}
