/*
 * Sets a chosen generation level on one member and can push parent level plus one down through all
 * of that member's descendants. Execute writes the change through a database session on a
 * background task. Its continuation then goes back to the dialog's dispatcher to update the cached
 * MemberIndex, reset the tree node and close the dialog. The isBusy flag is shared by the Execute
 * guard, ExecuteCommand's CanExecute and the Closing handler, so a running repair can't be started
 * twice and closing it needs confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;

namespace LorneTro.ViewModels
{
    public class RepairLevelViewModel : BaseViewModel
    {
        private readonly IShellController controller;
        private readonly Window dialog;
        private bool isBusy;

	public RepairLevelViewModel(IShellController controller, Window dialog)
        {
            // The handler only reads isBusy and controller when the event fires, so subscribing
            // before the fields are assigned is harmless.
            dialog.Closing += new CancelEventHandler(this.HandleDialogClosing);
            this.controller = controller;
            this.dialog = dialog;
            this.ExecuteCommand = new Command(new Action(this.Execute), () => !this.isBusy);
            this.CloseCommand = new Command(() => this.dialog.Close(), null);
        }

        private void HandleDialogClosing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled only while busy and only when the user declines the question;
            // an idle dialog closes without asking.
            if (this.isBusy && !this.controller.AskQuestion("世序修复执行中, 确定要关闭?"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Both this and Title go through Node.MemberIndex, so Node must be set before any binding
        /// reads them or they throw NullReferenceException.
        /// </summary>
        public virtual string PuMing => this.Node.MemberIndex.PuMing;

	internal virtual MemberNode Node { get; set; }

	public virtual string Title => this.MemberIndex.PuMing + " - 修复世序";

	/// <summary>
	/// Depth-first walk setting each child to its parent's Level plus one. For example, a member
	/// set to 5 gives children 6 and grandchildren 7. Recursion depth equals the depth of the
	/// subtree.
	/// </summary>
	protected virtual void RepairChildren(Member parent)
        {
            List<Member> children = parent.Children;
            if (children.Count > 0)
            {
                foreach (Member child in children)
                {
                    child.Level = parent.Level + 1;
                    this.RepairChildren(child);
                }
            }
        }

        private void Execute()
        {
            // Repeats the CanExecute rule for callers that invoke Execute without checking the
            // command.
            if (this.isBusy)
			{
				return;
			}

			this.IsBusy = true;

			Task.Factory.StartNew((Action)(() =>
			{
				using (ISession session = controller.GenealogyDb.OpenSession())
				{
					// Loads the stored member by the index's Id and works on that entity, not on
					// the cached MemberIndex.
					Member member = session.GetMember(MemberIndex.Id);
					member.Level = this.level;
					if (this.isRecursive)
					{
						this.RepairChildren(member);
					}
					// Flush runs inside the using block so the changes are written before the
					// session is disposed.
					session.Flush();
				}
			})).ContinueWith((Action<Task>)(r =>
			{
				// On failure only IsBusy is reset, so the dialog stays open and can be retried.
				if (r.IsFaulted)
				{
					this.controller.Error("操作失败", r.Exception);
					dialog.Dispatcher.Invoke((Action)(() => this.IsBusy = false));
				}
				else
				{
					// The cached index is updated by hand because the tree reads MemberIndex, not
					// the session entity. The node state is reset only when descendants changed
					// too.
					Action action = (Action)(() =>
					{
						MemberIndex.Level = this.level;
						MemberIndex.Invalidate();
						if (this.isRecursive)
						{
							controller.Tree.ResetNodeState(this.Node);
						}

						this.IsBusy = false;
						dialog.Close();
					});

					dialog.Dispatcher.Invoke(action);

					// Dispatcher.Invoke is synchronous, so this message follows the dialog close.
					this.controller.Information("操作成功");
				}
			}));
		}

        public virtual MemberIndex MemberIndex => Node.MemberIndex;

		public virtual bool IsBusy
		{
			get { return this.isBusy; }
			set
			{
				if (this.isBusy == value)
				{
					return;
				}

				this.isBusy = value;
				this.OnPropertyChanged("IsBusy");
			}
		}

		private int level;
		public virtual int Level
		{
			get { return this.level; }
			set
			{
				if (this.level == value)
				{
					return;
				}

				this.level = value;
				this.OnPropertyChanged("Level");
			}
		}

		private bool isRecursive;
		public virtual bool IsRecursive
		{
			get { return this.isRecursive; }
			set
			{
				if (this.isRecursive == value)
				{
					return;
				}

				this.isRecursive = value;
				this.OnPropertyChanged("IsRecursive");
			}
		}

		public virtual ICommand ExecuteCommand { get; }

		public virtual ICommand CloseCommand { get; }

	}
}
