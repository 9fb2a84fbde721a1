/*
 * Backs a member search dialog with paging and bulk text replacement. The Status, PuMing, Name and
 * FatherName filters feed a LINQ query that LoadResults runs on a background task, 50 rows per
 * page. Execute also renders the same filters as a SQL fragment in queryPart. Replace reuses that
 * fragment, so it does nothing until a search has run, and it refreshes the search after a
 * successful replace. The paging commands change Page and rerun Execute, and IsBusy keeps runs
 * from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels {
	public class SearchViewModel : BaseViewModel {
		private readonly IShellController controller;
		private readonly Window dialog;
		private bool isBusy;
		private string puMing;
		private string fatherName;
		private string name;
		private readonly ObservableCollection<Member> items = new ObservableCollection<Member>();
		private int page = 1;
		private int pageCount = 0;
		private int itemCount = 0;

		public SearchViewModel(IShellController controller, Window dialog) {
			dialog.FontFamily = Platform.GetFontFamily(dialog.FontFamily);
			// -1 means no status filter and matches the placeholder entry put first in
			// StatusSource. Execute and LoadResults filter only when status >= 0.
			status = -1;
			List<DictionaryItem<int>> statusItems = new List<DictionaryItem<int>>();
			statusItems.Add(new DictionaryItem<int>("请选择", -1));
			foreach(DictionaryItem<int> x in Consts.GetStatuses()) {
				statusItems.Add(new DictionaryItem<int>(x.Name, x.Value));
			}
			StatusSource = statusItems;

			// The values 0, 1 and 2 select the case in Replace: Description, Appendix or PuMing.
			var scopeItems = new List<DictionaryItem<int>>();
			scopeItems.Add(new DictionaryItem<int>("成员与配偶简介", 0));
			scopeItems.Add(new DictionaryItem<int>("成员与配偶后注", 1));
			scopeItems.Add(new DictionaryItem<int>("谱名", 2));
			ScopeSource = scopeItems;
			dialog.Closing += HandleDialogClosing;
			this.controller = controller;
			this.dialog = dialog;

			// Replace is enabled only in replace mode, with a non-null keyword and no run in
			// progress.
			ReplaceCommand = new Command(Replace, () => !isBusy && isReplaceEnabled && keyword != null);
			// Replace mode can be switched on only after a search has filled Results.
			ToggleReplaceCommand = new Command(
				() => IsReplaceEnabled = true,
				() => items.Count > 0 && !isReplaceEnabled
			);
			ReturnCommand = new Command(
				() => IsReplaceEnabled = false,
				() => isReplaceEnabled
			);

			PreviousPageCommand = new Command(
				() => {
					// The inner checks repeat the CanExecute conditions, so a direct call still
					// stays within 1..pageCount.
					if(page > 1) {
						Page--;
						Execute();
					}
				},
				() => page > 1
			);
			NextPageCommand = new Command(
				() => {
					if(page < pageCount) {
						Page++;
						Execute();
					}
				},
				() => page < pageCount
			);

			ItemActivateCommand = new Command(
				() => {
					// A SelectedIndex outside the list, such as -1 when nothing is selected, is
					// ignored. The tree lookup is started and not awaited.
					if(SelectedIndex >= 0 && SelectedIndex < items.Count) {
						var sel = items[SelectedIndex];
						this.controller.Tree.FindAndSelectAsync(sel.Id);
					}
				},
				null
			);
			ExecuteCommand = new Command(
				() => {
					// A new search starts from page 1. While busy, Page is left alone and Execute
					// returns at once.
					if(!isBusy) {
						Page = 1;
					}
					Execute();
				},
				() => !isBusy
			);
			CloseCommand = new Command(() => dialog.Close());
		}

		internal virtual int? ParentId { get; set; }

		public virtual string PuMing {
			get { return puMing; }
			set {
				if(puMing == value) {
					return;
				}
				puMing = value;
				OnPropertyChanged("PuMing");
			}
		}

		private string keyword;
		public virtual string Keyword {
			get { return keyword; }
			set {
				if(keyword == value) {
					return;
				}
				keyword = value;
				OnPropertyChanged("Keyword");
			}
		}

		private string content;
		public virtual string Content {
			get { return content; }
			set {
				if(content == value) {
					return;
				}
				content = value;
				OnPropertyChanged("Content");
			}
		}

		public virtual string Name {
			get { return name; }
			set {
				if(name == value) {
					return;
				}
				name = value;
				OnPropertyChanged("Name");
			}
		}

		public virtual string FatherName {
			get { return fatherName; }
			set {
				if(fatherName == value) {
					return;
				}
				fatherName = value;
				OnPropertyChanged("FatherName");
			}
		}

		private int scope;
		public virtual int Scope {
			get { return scope; }
			set {
				if(scope == value) {
					return;
				}
				scope = value;
				OnPropertyChanged("Scope");
			}
		}
		public virtual IEnumerable<DictionaryItem<int>> ScopeSource {
			get;
			private set;
		}

		public virtual int PageCount {
			get { return pageCount; }
			set {
				if(pageCount == value) {
					return;
				}
				pageCount = value;
				OnPropertyChanged("PageCount");
			}
		}

		public virtual bool IsSucceded { get; private set; }

		public virtual ObservableCollection<Member> Results {
			get { return items; }
		}

		private void HandleDialogClosing(object sender, CancelEventArgs e) {
			if(isBusy && !controller.AskQuestion("世序修复执行中, 确定要关闭?")) {
				e.Cancel = true;
			}
		}

		private int status;
		public int Status {
			get { return status; }
			set {
				if(status == value) {
					return;
				}
				status = value;
				OnPropertyChanged("Status");
			}
		}
		public IEnumerable<DictionaryItem<int>> StatusSource { get; private set; }

		private StringBuilder queryPart;

		private bool isReplaceEnabled;
		public virtual bool IsReplaceEnabled {
			get { return isReplaceEnabled; }
			set {
				if(isReplaceEnabled == value) {
					return;
				}
				isReplaceEnabled = value;
				OnPropertyChanged("IsReplaceEnabled");
			}
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil. Null stays null.
		/// </summary>
		private static string EscapeSql(string value) {
			return value == null ? null : value.Replace("'", "''");
		}

		private void Replace() {
			// queryPart is null until Execute has run once, so Replace needs a prior search.
			if(isBusy || queryPart == null) {
				return;
			}
			if(!controller.AskQuestion("确定要执行替换操作")) {
				return;
			}
			IsBusy = true;
			int count = 0;
			string sql = null,sqlSpouse = null;
			string key = EscapeSql(keyword), text = EscapeSql(content);
			switch(scope) {
				case 0:
					// The first statement updates members matching the filter. The second updates
					// spouse rows (IsMember=0) whose OwnerId is a matching member. Only rows whose
					// field contains the keyword are touched.
					sql = "update [Person] set [Description]=replace([Description], '" + key + "', '" + text + "') where [Description] like '%" + key + "%' and [Id] in (select a.[Id] from [Person] a where a.[IsMember]=1" + queryPart.ToString() + ")";
					sqlSpouse = "update [Person] set [Description]=replace([Description], '" + key + "', '" + text + "') where [IsMember]=0 and [Description] like '%" + key + "%' and [OwnerId] in (select [Id] from [Person] a where a.[IsMember]=1" + queryPart.ToString() + ")";
					break;
				case 1:
					sql = "update [Person] set [Appendix]=replace([Appendix], '" + key + "', '" + text + "') where [Appendix] like '%" + key + "%' and [Id] in (select a.[Id] from [Person] a where a.[IsMember]=1" + queryPart.ToString() + ")";
					sqlSpouse = "update [Person] set [Appendix]=replace([Appendix], '" + key + "', '" + text + "') where [Appendix] like '%" + key + "%' and [OwnerId] in (select a.[Id] from [Person] a where a.[IsMember]=1" + queryPart.ToString() + ")";
					break;
				// Scope 2 touches members only. sqlSpouse stays null, so the second statement is
				// skipped.
				case 2:
					sql = "update [Person] set [PuMing]=replace([PuMing], '" + key + "', '" + text + "') where [PuMing] like '%" + key + "%' and [Id] in (select a.[Id] from [Person] a where a.[IsMember]=1" + queryPart.ToString() + ")";
					break;
			}
			Task
				.Factory
				.StartNew(() => {
					using(var session = controller.GenealogyDb.OpenSession()) {
						// Both statements run in one transaction committed after the second. count
						// is the sum of affected rows.
						var ut = session.BeginTransaction();
						count = session.ExecuteSqlCommand(sql);
						if(sqlSpouse != null) {
							count += session.ExecuteSqlCommand(sqlSpouse);
						}
						ut.Commit();
					}
				})
				.ContinueWith(r => {
					// Invoke is synchronous, so IsBusy is already false when Execute is called
					// below. Otherwise its busy guard would skip the refresh.
					dialog.Dispatcher.Invoke(new Action(() => {
						IsBusy = false;
					}));
					if(r.IsFaulted) {
						controller.Error("操作失败", r.Exception);
					} else {
						if(count > 0) {
							controller.Information(string.Format("已成功替换{0}条记录", count));
						} else {
							controller.Information("没有替换任何记录");
						}
						// Reloads the current page so Results show the replaced text.
						Execute();
					}
				});
		}

		private void Execute() {
			if(isBusy) {
				return;
			}
			// Joins the active filters with " and " and prefixes the whole string with " and "
			// when it is non-empty. For example, status 2 and name Li give " and a.[Status] = 2
			// and a.[Name] like '%Li%'". With no filters the fragment is empty, and Replace's
			// subquery matches every member.
			var sb = new StringBuilder();
			if(status >= 0) {
				sb.AppendFormat("a.[Status] = {0}", status);
			}
			if(!string.IsNullOrEmpty(puMing)) {
				if(sb.Length > 0) {
					sb.Append(" and ");
				}
				sb.AppendFormat("a.[PuMing] like '%{0}%'", EscapeSql(puMing));
			}
			if(!string.IsNullOrEmpty(name)) {
				if(sb.Length > 0) {
					sb.Append(" and ");
				}
				sb.AppendFormat("a.[Name] like '%{0}%'", EscapeSql(name));
			}
			if(!string.IsNullOrEmpty(fatherName)) {
				if(sb.Length >0) {
					sb.Append(" and ");
				}
				// Matches a member whose parent row is a member with PuMing containing the given
				// text.
				sb.Append("exists(select 0 from [Person] where [IsMember]=1 and [Id]=a.[ParentId] and [PuMing] like '%" + EscapeSql(fatherName) + "%')");
			}
			if(sb.Length > 0) {
				sb.Insert(0, " and ");
			}
			// Replace uses the filters from the last Execute, not the current field values.
			queryPart = sb;

			IsBusy = true;
			Task
				.Factory
				.StartNew(LoadResults)
				.ContinueWith(r => {
					if(r.IsFaulted) {
						controller.Error("操作失败", r.Exception);
					}
					// IsBusy is cleared here on both outcomes. On success LoadResults has already
					// cleared it.
					dialog.Dispatcher
							.Invoke(new Action(() => {
								IsBusy = false;
							}));
				});
		}

		public virtual int SelectedIndex { get; set; }

		#region props
		public virtual int ItemCount {
			get { return itemCount; }
			set {
				if(itemCount == value) {
					return;
				}
				itemCount = value;
				OnPropertyChanged("ItemCount");
			}
		}

		public virtual int Page {
			get { return page; }
			set {
				if(page == value) {
					return;
				}
				page = value;
				OnPropertyChanged("Page");
			}
		}

		public virtual bool IsBusy {
			get { return isBusy; }
			set {
				if(isBusy == value) {
					return;
				}
				isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}
		#endregion

		#region commands
		public virtual ICommand ReplaceCommand { get; private set; }

		public virtual ICommand ReturnCommand { get; private set; }

		public virtual ICommand ToggleReplaceCommand { get; private set; }

		public virtual ICommand PreviousPageCommand { get; private set; }

		public virtual ICommand NextPageCommand { get; private set; }

		public virtual ICommand ItemActivateCommand { get; private set; }

		public virtual ICommand ExecuteCommand { get; private set; }
		public virtual ICommand CloseCommand { get; private set; }
		#endregion

		/// <summary>
		/// Runs on a background thread and reads the filter fields directly, so the query uses
		/// their values at that moment.
		/// </summary>
		private void LoadResults() {
			int totalItems = 0;
			var results = new List<Member>();
			using(var session = controller.GenealogyDb.OpenSession()) {
				var query = session.Query<LorneTro.Models.Member>();
				if(status >= 0) {
					query = query.Where(x => x.Status == status);
				}
				if(!string.IsNullOrEmpty(PuMing)) {
					query = query.Where(x => x.PuMing.Contains(puMing));
				}
				if(!string.IsNullOrEmpty(name)) {
					query = query.Where(x => x.Name.Contains(name));
				}
				if(!string.IsNullOrEmpty(fatherName)) {
					query = query.Where(x => x.Parent.PuMing.Contains(fatherName));
				}
				// The total is counted before paging so PageCount covers all matches.
				totalItems = query.Count();
				// Page size is 50, newest Id first. For example, page 3 skips 100 rows and takes
				// 50.
				int start = (page - 1) * 50;
				query.OrderByDescending(x => x.Id)
						.Skip(start)
						.Take(50)
						.Select(x=> new{
							Member = x,
							FatherName = x.Parent.PuMing,
						})
						.ToList()
						.ForEach(x=> {
							x.Member.FatherName = x.FatherName;
							results.Add(x.Member);
						});
			}
			Action action = () => {
				ItemCount = totalItems;
				// Rounds up: 120 rows give 2 + 1 = 3 pages, and 0 rows give 0 pages, which leaves
				// NextPage disabled.
				PageCount = totalItems / 50 + (totalItems % 50 > 0 ? 1 : 0);
				// Results is bound to the UI, so it is cleared and refilled inside the dispatcher
				// action.
				items.Clear();
				results.ForEach(x => {
					items.Add(x);
				});

				IsSucceded = true;
				IsBusy = false;
			};
			dialog.Dispatcher.Invoke(action);
		}
	}
}
