/*
 * Backs a dialog that reorders sibling members. Up and Down move the selected entry within Items,
 * and Index follows the moved entry. Execute writes the list order back to the database as
 * ordinals. The write runs on a background task that opens a session, updates the children of
 * ParentId and flushes, then closes the dialog on the UI thread. IsBusy blocks a second run, and
 * the Closing handler asks for confirmation while a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;

namespace LorneTro.ViewModels {
	public class RearrangeViewModel : BaseViewModel {
		private readonly IShellController controller;
		private readonly Window dialog;
		private bool isBusy;
		private readonly ObservableCollection<MemberIndex> items = new ObservableCollection<MemberIndex>();
		private int index;

		public RearrangeViewModel(IShellController controller, Window dialog) {
			dialog.FontFamily = Platform.GetFontFamily(dialog.FontFamily);
			dialog.Closing += HandleDialogClosing;
			this.controller = controller;
			this.dialog = dialog;

			UpCommand = new Command(
				() => {
					// Index is saved before the removal, then the entry is reinserted one slot
					// higher. For example, the entry at 3 moves to 2, and Index is set to 2 so the
					// selection stays on it.
					var saved = index;
					var data = items[index];
					items.Remove(data);
					// UpCommand is enabled only when index > 0, so saved - 1 is never negative.
					items.Insert(saved -1, data);
					Index = saved - 1;
				},
				() => index > 0
			);
			// Down is enabled only for index 0..Count-2. After the removal shrinks the list, saved
			// + 1 is at most Count - 1, which is still a valid insert position.
			DownCommand = new Command(
				() => {
					var saved = index;
					var data = items[index];
					items.Remove(data);
					items.Insert(saved + 1, data);
					Index = saved + 1;
				},
				() => index >= 0 && index < items.Count - 1
			);

			ExecuteCommand = new Command(Execute, () => !isBusy);
			CloseCommand = new Command(() => dialog.Close());
		}

		#region non UI properties
		internal virtual int? ParentId { get; set; }
		#endregion

		#region props
		public virtual int Index {
			get { return index; }
			set {
				if(index == value) {
					return;
				}
				index = value;
				OnPropertyChanged("Index");
			}
		}

		public virtual bool IsSucceded { get; private set; }

		public virtual ObservableCollection<MemberIndex> Items {
			get { return items; }
		}
		#endregion

		private void HandleDialogClosing(object sender, CancelEventArgs e) {
			// Closing is cancelled only when a run is in progress and the user declines the
			// question.
			if(isBusy && !controller.AskQuestion("世序修复执行中, 确定要关闭?")) {
				e.Cancel = true;
			}
		}

		private void Execute() {
			// Does nothing while a run is in progress or when there is nothing to order.
			if(isBusy || items.Count < 1) {
				return;
			}
			IsBusy = true;
			Task
				.Factory
				.StartNew(() => {
					using(var session = controller.GenealogyDb.OpenSession()) {
						// The session's children of ParentId are keyed by Id. Items not found
						// among them are skipped, and children absent from Items keep their
						// current Ordinal.
						var source = session.GetChildren(ParentId).ToDictionary(x => x.Id);
						Member target = null;
						for(int i = 0; i < items.Count; i++) {
							var data = items[i];
							if(source.TryGetValue(data.Id, out target)) {
								// Ordinals are 1-based: the first row gets 1, the second gets 2,
								// and so on.
								target.Ordinal = i + 1;
							}
						}
						session.Flush();
					}

					// IsSucceded is set before Close, so code that reads it after the dialog
					// closes sees true.
					Action action = () => {
						IsSucceded = true;
						IsBusy = false;
						dialog.Close();
					};
					// Invoke runs the action on the dialog's UI thread, because the property
					// notifications and Close touch bound UI.
					dialog.Dispatcher.Invoke(action);
				})
				.ContinueWith(r => {
					// A faulted task is reported through controller.Error, and a completed one
					// through an information message.
					if(r.IsFaulted) {
						controller.Error("操作失败", r.Exception);
					} else {
						controller.Information("操作成功");
					}
				});
		}

		#region commands
		public virtual ICommand UpCommand { get; private set; }

		public virtual ICommand DownCommand { get; private set; }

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

		public virtual ICommand ExecuteCommand { get; private set; }
		public virtual ICommand CloseCommand { get; private set; }
		#endregion
	}
}
