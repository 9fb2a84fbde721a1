/*
 * Backs a statistics dialog that counts members per level for chosen categories. Each option
 * carries a bit value (1, 2, 4, 8, 16). Execute ORs the selected values into a mask, asks the
 * session for per-category counts between StartLevel and EndLevel, and rebuilds the DataGrid's
 * columns and rows on the UI thread. The grid gets one row per level plus a totals row, and one
 * column per returned category, bound to the ResultItem property "col_" plus that category's
 * value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Data;

using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels {
	public class StatViewModel : BaseViewModel {
		private readonly IShellController controller;
		private readonly Window dialog;
		private readonly DataGrid grid;
		private bool isBusy;
		private readonly ObservableCollection<Member> items = new ObservableCollection<Member>();
		private readonly List<CheckableItem<int>> options = new List<CheckableItem<int>>();
		private int startLevel = 1;
		private int endLevel = 10;

		public StatViewModel(IShellController controller, Window dialog, DataGrid grid) {
			options.Add(new CheckableItem<int>("红丁", 1));
			options.Add(new CheckableItem<int>("赞", 2));
			options.Add(new CheckableItem<int>("亡丁", 4));
			options.Add(new CheckableItem<int>("吊坠", 8));
			options.Add(new CheckableItem<int>("头像", 16));
			// Every category starts selected.
			options.ForEach(x => x.IsSelected = true);
			this.controller = controller;
			this.dialog = dialog;
			this.grid = grid;

			ExecuteCommand = new Command(Execute, () => !isBusy);
			CloseCommand = new Command(() => dialog.Close());
		}

		public virtual List<CheckableItem<int>> Options {
			get { return options; }
		}

		public virtual int StartLevel {
			get { return startLevel; }
			set {
				if(startLevel == value) {
					return;
				}
				startLevel = value;
				OnPropertyChanged("StartLevel");
			}
		}

		public virtual int EndLevel {
			get { return endLevel; }
			set {
				if(endLevel == value) {
					return;
				}
				endLevel = value;
				OnPropertyChanged("EndLevel");
			}
		}

		public virtual bool IsSucceded { get; private set; }

		public virtual ObservableCollection<Member> Results {
			get { return items; }
		}

		/// <summary>
		/// For example, selecting 1, 4 and 16 gives 21. With nothing selected the mask is 0.
		/// </summary>
		private int GetOptions() {
			int flags = 0;
			var all = Options.Where(x => x.IsSelected).Select(x => x.Value).ToList();
			if(all.Count > 0) {
				all.ForEach(x => { flags |= x; });
			}
			return flags;
		}

		private void Execute() {
			if(isBusy) {
				return;
			}
			var pOptions = GetOptions();
			// Options are keyed by value so each returned category key can look up its column
			// header.
			var captions = options.ToDictionary(x => x.Value);
			IsBusy = true;
			Task
				.Factory
				.StartNew(() => {
					IEnumerable<KeyValuePair<int, List<StatResultItem>>> list = null;
					using(var session = controller.GenealogyDb.OpenSession()) {
						list = session.GetStatResults(pOptions, startLevel, endLevel);
					}
					Action action = () => {
						// Columns and rows are rebuilt on every run, and rows go straight into
						// grid.Items.
						grid.Items.Clear();
						grid.Columns.Clear();
						DataGridTextColumn column = new DataGridTextColumn();
						column.Binding = new Binding("Level");
						column.MinWidth = 60;
						column.Header = "世序";
						grid.Columns.Add(column);
						var source = new List<ResultItem>();
						// Row index is level - startLevel: with startLevel 3, level 5 lands at
						// index 2. The row added last holds the totals.
						for (int i = startLevel; i <= endLevel; i++) {
							var item = new ResultItem();
							item.Level = i.ToString();
							source.Add(item);
						}
						source.Add(new ResultItem { Level = "合计:" });

						foreach(var pair in list) {
							var cap = captions[pair.Key].Name;
							var prop = "col_" + pair.Key.ToString();
							column = new DataGridTextColumn();
							column.MinWidth = 60;
							column.Binding = new Binding(prop);
							column.Header = cap;
							grid.Columns.Add(column);
							foreach(var item in pair.Value) {
								// item.Key is a level and must lie within StartLevel..EndLevel to
								// map to a row.
								var index = item.Key - startLevel;
								var target = source[index];
								target.SetValue(prop, item.Count);
							}
							// The totals row gets the sum of this category's counts over all
							// levels.
							source[source.Count - 1].SetValue(prop, pair.Value.Sum(x => x.Count));
						}
						foreach(var item in source) {
							grid.Items.Add(item);
						}

						IsSucceded = true;
						IsBusy = false;
					};
					dialog.Dispatcher.Invoke(action);
				})
				.ContinueWith(r => {
					// IsBusy is also cleared here, so a faulted run does not leave the dialog
					// busy.
					IsBusy = false;
					if(r.IsFaulted) {
						controller.Error("操作失败", r.Exception);
					}
				});
		}

		#region props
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
		public virtual ICommand ExecuteCommand { get; private set; }

		public virtual ICommand CloseCommand { get; private set; }
		#endregion

		/// <summary>
		/// Row object for the grid. Its five fixed properties read from a dictionary so the
		/// bindings built from "col_" plus a key resolve. Columns that get no value stay at 0.
		/// </summary>
		private class ResultItem {
			public ResultItem() {
				values.Add("col_1", 0);
				values.Add("col_2", 0);
				values.Add("col_4", 0);
				values.Add("col_8", 0);
				values.Add("col_16", 0);
			}

			public virtual string Level { get; set; }
			public virtual int col_1 { get { return values["col_1"]; } }
			public virtual int col_2 { get { return values["col_2"]; } }
			public virtual int col_4 { get { return values["col_4"]; } }
			public virtual int col_8 { get { return values["col_8"]; } }
			public virtual int col_16 { get { return values["col_16"]; } }

			private readonly Dictionary<string, int> values = new Dictionary<string, int>();

			public virtual void SetValue(string name, int value) {
				values[name] = value;
			}
		}
	}
}
