/*
 * Lets the user filter family members by level, name and father's name, view them fifteen to a
 * page in a grid, edit each row's HangNo and HangName, and save those edits. Search and paging
 * commands call Execute, which sets IsBusy and runs LoadResults on a worker task. LoadResults
 * queries one page and replaces Results through the dialog's dispatcher. Finishing a cell edit
 * queues RenumberBelow, which numbers the following rows in sequence. While isBusy is set, new
 * loads are refused, ExecuteCommand is disabled and closing the dialog asks for confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class HangEditViewModel : BaseViewModel
    {
        /// <summary>
        /// Rows per page, used both for the Skip offset and for computing PageCount.
        /// </summary>
        private static readonly int PageSize = 15;

        private readonly IShellController controller;
        private readonly Window dialog;
        private readonly DataGrid grid;
        /// <summary>
        /// Holds only the rows of the current page and is the collection the grid binds to through
        /// Results.
        /// </summary>
        private readonly ObservableCollection<MemberRow> items = new ObservableCollection<MemberRow>();

        private bool isBusy;
        private string puMing;
        private int pageCount;
        private int itemCount;
        private int? level;
        private string father;
        /// <summary>
        /// Pages are numbered from 1, so page 1 gives a Skip offset of zero.
        /// </summary>
        private int page = 1;

        public HangEditViewModel(IShellController controller, Window dialog, DataGrid grid)
        {
            dialog.FontFamily = Platform.GetFontFamily(dialog.FontFamily);
            // These handlers tie renumbering and the close prompt to this grid and window.
            grid.CellEditEnding += HandleCellEditEnding;
            dialog.Closing += HandleDialogClosing;

            this.controller = controller;
            this.dialog = dialog;
            this.grid = grid;

            // The paging commands move one page and reload, and their can-execute checks keep Page
            // between 1 and PageCount.
            PreviousPageCommand = new Command(() => {
                if (page > 1) {
                    Page--;
                    Execute();
                }
            }, () => page > 1);

            NextPageCommand = new Command(() => {
                if (page < pageCount) {
                    Page++;
                    Execute();
                }
            }, () => page < pageCount);

            // Opens the selected member in the tree by its Id, and ignores an index outside the
            // current page.
            ItemActivateCommand = new Command(() => {
                if (SelectedIndex >= 0 && SelectedIndex < items.Count) {
                    var row = items[SelectedIndex];
                    this.controller.Tree.FindAndSelectAsync(row.Id);
                }
            }, null);

            // A new search restarts at page 1; if a load is already running, Execute returns
            // without doing anything.
            ExecuteCommand = new Command(() => {
                if (!isBusy) {
                    Page = 1;
                }
                Execute();
            }, () => !isBusy);
            CloseCommand = new Command(() => dialog.Close(), null);

            // Moves the selected row up by removing it and reinserting it one slot earlier; the
            // can-execute check keeps index at 1 or more, so index - 1 is a valid position.
            UpCommand = new Command(() => {
                var index = SelectedIndex;
                var movedItem = items[SelectedIndex];
                items.Remove(movedItem);
                items.Insert(index - 1, movedItem);
                SelectedIndex = index - 1;
                this.grid.Focus();
            }, () => SelectedIndex > 0);

            // Mirrors UpCommand. SelectRowByIndex also selects the moved row in the grid itself.
            DownCommand = new Command(() => {
                var index = SelectedIndex;
                var movedItem = items[SelectedIndex];
                items.Remove(movedItem);
                items.Insert(index + 1, movedItem);
                SelectedIndex = index + 1;
                GridUtility.SelectRowByIndex(this.grid, SelectedIndex);
                this.grid.Focus();
            }, () => SelectedIndex >= 0 && SelectedIndex < items.Count - 1);

            // Save is enabled only when the current page has rows.
            SaveCommand = new Command(SaveChanges, () => items.Count > 0);
        }

        /// <summary>
        /// Writes HangNo and HangName for every row on the current page with parameterised updates
        /// inside one transaction. If any update throws, Commit is never reached. The error is
        /// shown to the user, not rethrown.
        /// </summary>
        private void SaveChanges()
        {
            try {
                using (new WaitCursor()) {
                    using (var session = controller.GenealogyDb.OpenSession()) {
                        var tx = session.BeginTransaction();
                        foreach (var item in items) {
                            var sql = "update [Person] set [HangNo]=?, [HangName]=? where [Id]=?";
                            session.ExecuteSqlCommand(sql, new object[] { item.HangNo, item.HangName, item.Id });
                        }
                        session.Flush();
                        tx.Commit();
                    }
                }
                controller.Information("保存成功");
            }
            catch (Exception e) {
                controller.Error("保存失败", e);
            }
        }

        private void HandleCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Runs when the edit ends, before the edited value is committed, so the renumbering
            // is queued to run after the commit.
            var index = e.Row.GetIndex();
            dialog.Dispatcher.BeginInvoke(new Action(() => RenumberBelow(index)));
        }

        private void RenumberBelow(int index)
        {
            if (index < 0 || index >= items.Count) {
                return;
            }
            // HangNo is nullable; a null value at the edited row stops the renumbering.
            var begin = items[index].HangNo;
            // Nothing changes when the edited row is the last on the page; for example, if row 2
            // now holds 5, rows 3 and 4 become 6 and 7.
            if (begin is int && items.Count > index + 1) {
                var offset = (int)begin;
                for (var i = index + 1; i < items.Count; i++) {
                    // The pre-increment gives the first following row begin + 1.
                    items[i].HangNo = ++offset;
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. A null level or an empty puMing or father leaves that filter
        /// out, so with no filters every member is paged.
        /// </summary>
        private void LoadResults()
        {
            var totalItems = 0;
            List<MemberRow> results = null;
            using (var session = controller.GenealogyDb.OpenSession()) {
                var query = session.Query<Member>();

                if (level != null) {
                    query = query.Where(x => x.Level == level);
                }

                if (!string.IsNullOrEmpty(puMing)) {
                    query = query.Where(x => x.PuMing == puMing);
                }

                if(!string.IsNullOrEmpty(father)) {
                    // The father filter matches on the parent's PuMing, not the member's own.
                    query = query.Where(x => x.Parent.PuMing == father);
                }

                // For example, page 3 skips 30 rows and takes rows 31 to 45.
                var offset = (page - 1) * PageSize;
                // Sorting by parent and then ordinal keeps siblings together and gives Skip and
                // Take a fixed order.
                query = query.OrderBy(x => new { x.ParentId, x.Ordinal });
                results = query.Skip(offset).Take(PageSize).Select(x => new MemberRow {
                    Member = x,
                    ChildCount = x.Parent.Children.Count,
                    Father = x.Parent.PuMing
                }).ToList();
                // Counting the filtered query before paging gives the total number of matches,
                // which PageCount needs.
                totalItems = query.Count();
            }

            Action action = () => {
                ItemCount = totalItems;
                // This rounds up: 31 items give 2 + 1 = 3 pages. With 0 items there are 0 pages,
                // so NextPageCommand stays disabled.
                PageCount = (totalItems / PageSize) + ((totalItems % PageSize) > 0 ? 1 : 0);
                items.Clear();
                results.ForEach(x => items.Add(x));
                IsSucceded = true;
                IsBusy = false;
            };
            // Invoke makes the worker wait while the bound collection and properties are changed
            // on the UI thread.
            dialog.Dispatcher.Invoke(action);
        }

        private void HandleDialogClosing(object sender, CancelEventArgs e)
        {
            // Closing during a load asks for confirmation, and declining cancels the close.
            if (isBusy && !controller.AskQuestion("世序修复执行中, 确定要关闭?")) {
                e.Cancel = true;
            }
        }

        private void Execute()
        {
            if (isBusy) {
                return;
            }

            IsBusy = true;
            // The continuation reports any fault and then clears IsBusy on the UI thread, so a
            // failed load does not leave the dialog busy.
            Task.Factory.StartNew(() => LoadResults()).ContinueWith(r => {
                if (r.IsFaulted) {
                    controller.Error("操作失败", r.Exception);
                }
                controller.Invoke(() => IsBusy = false);
            });
        }

        public virtual int SelectedIndex { get; set; }

        public virtual bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Like the setters below, this raises PropertyChanged only when the value actually
                // changes.
                if (isBusy == value) {
                    return;
                }
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public virtual string PuMing
        {
            get { return puMing; }
            set
            {
                if (puMing == value) {
                    return;
                }
                puMing = value;
                OnPropertyChanged("PuMing");
            }
        }

        public virtual int? Level
        {
            get { return level; }
            set
            {
                if (level == value) {
                    return;
                }
                level = value;
                OnPropertyChanged("Level");
            }
        }

        public virtual string Father
        {
            get { return father; }
            set
            {
                if (father == value) {
                    return;
                }
                father = value;
                OnPropertyChanged("Father");
            }
        }

        public virtual int PageCount
        {
            get { return pageCount; }
            set
            {
                if (pageCount == value) {
                    return;
                }
                pageCount = value;
                OnPropertyChanged("PageCount");
            }
        }

        public virtual int ItemCount
        {
            get { return itemCount; }
            set
            {
                if (itemCount == value) {
                    return;
                }
                itemCount = value;
                OnPropertyChanged("ItemCount");
            }
        }

        /// <summary>
        /// Set to true after a successful load and never reset in this class.
        /// </summary>
        public virtual bool IsSucceded { get; private set; }

        public virtual int Page
        {
            get { return page; }
            set
            {
                if (page == value) {
                    return;
                }
                page = value;
                OnPropertyChanged("Page");
            }
        }

        public virtual ICommand UpCommand { get; }
        public virtual ICommand DownCommand { get; }

        public virtual ICommand PreviousPageCommand { get; }
        public virtual ICommand NextPageCommand { get; }
        public virtual ICommand ItemActivateCommand { get; }

        public virtual ICommand ExecuteCommand { get; }
        public virtual ICommand CloseCommand { get; }
        public virtual ICommand SaveCommand { get; }

        public virtual ObservableCollection<MemberRow> Results
        {
            get { return items; }
        }
    }

    /// <summary>
    /// Wraps a Member for display in the grid. Most properties read through to the Member, and
    /// HangNo and HangName write through, so grid edits reach the values that SaveChanges stores.
    /// </summary>
    public class MemberRow : BaseViewModel
    {
        internal Member Member { get; set; }
        internal virtual string Father { get; set; }
        internal int ChildCount { get; set; }

        public virtual int Id
        {
            get { return Member.Id; }
        }

        /// <summary>
        /// Returns null when the father is unknown. Otherwise it builds father name + suffix +
        /// gender word. An only child takes a fixed suffix, ordinal 1 takes another, and other
        /// ordinals go through StringUtility.FromNumeric; the only-child check comes first.
        /// </summary>
        public virtual string FatherName
        {
            get
            {
                if (string.IsNullOrEmpty(Father)) {
                    return default(string);
                }

                string suffix;
                if (ChildCount == 1) {
                    suffix = "之";
                }
                else if (Ordinal == 1) {
                    suffix = "长";
                }
                else {
                    suffix = StringUtility.FromNumeric(Ordinal);
                }

                // A null Gender is compared as the enum's default value.
                if (Member.Gender.GetValueOrDefault() == Gender.Female) {
                    return Father + suffix + "女";
                }
                return Father + suffix + "子";
            }
        }

        public virtual string Status
        {
            // Member.Status is used as a position in the status list, and the name of that entry
            // is shown.
            get { return Consts.GetStatuses().ElementAt(Member.Status)?.Name; }
        }

        public virtual string PuMing
        {
            get { return Member.PuMing; }
        }

        public virtual int Level
        {
            get { return Member.Level; }
        }

        public virtual int Ordinal
        {
            get { return Member.Ordinal; }
        }

        public virtual string Village
        {
            get { return Member.Village; }
        }

        /// <summary>
        /// Formats the stored birth date as a solar or lunar date according to BirthDateFmt. It
        /// returns null when no format is set and the raw stored string for any other format.
        /// </summary>
        public virtual string BirthDate
        {
            get
            {
                if (Member.BirthDateFmt == null) {
                    return null;
                }
                switch (Member.BirthDateFmt) {
                case DateFormat.Solar:
                    var solar = new SolarDate();
                    solar.SetValue(Member.BirthDate);
                    return solar.GetFormattedValue();
                case DateFormat.Lunar:
                    var lunar = new LunarDate();
                    lunar.SetValue(Member.BirthDate);
                    return lunar.GetFormattedValue();
                default:
                    break;
                }
                return Member.BirthDate;
            }
        }

        public virtual int? HangNo
        {
            get { return Member.HangNo; }
            set
            {
                // The equality check suppresses notifications when RenumberBelow assigns an
                // unchanged number.
                if (Member.HangNo == value)
                    return;
                Member.HangNo = value;
                OnPropertyChanged("HangNo");
            }
        }

        public virtual string HangName
        {
            get { return Member.HangName; }
            set
            {
                if (Member.HangName == value)
                    return;
                Member.HangName = value;
                OnPropertyChanged("HangName");
            }
        }
    }
}
