/*
 * Reports progress of a long task to a waiting dialog and lets the user cancel it. Setting
 * Progress or TaskName stores the value and raises PropertyChanged inside controller.Invoke.
 * CreateSubTask adds children to SubTasks the same way. A SubTask keeps its own name and progress,
 * reads the cancellation flag from its parent, and removes itself from the parent's list when
 * disposed. Disposing the monitor hides the dialog, and CancelCommand sets the flag and cancels
 * the shared token source.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Views;

namespace LorneTro.ViewModels
{
    /// <summary>
    /// 进度监视
    /// </summary>
    internal class ProgressMonitor : BaseViewModel, IProgressMonitor, IDisposable
    {
        //底层
        private readonly IShellController controller;
        //对话窗
        private readonly AsyncWaitingDialog dialog;
        /// <summary>
        /// 取消令牌源
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// 是否允许取消
        /// </summary>
        private readonly bool allowCancel;
        /// <summary>
        /// 进度
        /// </summary>
        private double progress;
        /// <summary>
        /// 主任务名称
        /// </summary>
        private string taskName;
        //是否正在显示对话
        private bool showingDialog;
        /// <summary>
        /// 是否已经取消
        /// </summary>
        private bool isCancelled;
        //分任务==========
        private ObservableCollection<IProgressMonitor> subTasks = new ObservableCollection<IProgressMonitor>();

        public ProgressMonitor(IShellController controller, AsyncWaitingDialog dialog, CancellationTokenSource cancellationTokenSource, bool allowCancel)
        {
            this.controller = controller;
            this.dialog = dialog;
            this.cancellationTokenSource = cancellationTokenSource;
            this.allowCancel = allowCancel;
            // The command can run only when allowCancel was true and the token is not yet
            // cancelled, so a second cancel is refused. It sets isCancelled, which IsCancelled
            // reads here and in each SubTask, and cancels the token source passed in.
            CancelCommand = new Command(() =>
            {
                this.isCancelled = true;
                this.cancellationTokenSource.Cancel();
            }, () => this.allowCancel && !this.cancellationTokenSource.IsCancellationRequested);
        }
        /// <summary>
        /// 是否已经取消
        /// </summary>
        public bool IsCancelled => isCancelled;

        /// <summary>
        /// 子任务列表
        /// </summary>
        public virtual ObservableCollection<IProgressMonitor> SubTasks => subTasks;

        /// <summary>
        /// 进度
        /// </summary>
        public double Progress
        {
            get => progress;
            set
            {
                // An equal value returns early, so repeated reports of the same progress raise no
                // notification. The field is written before the notice, so handlers read the new
                // value.
                if (progress == value)
                {
                    return;
                }

                progress = value;
                controller.Invoke(() => OnPropertyChanged(nameof(Progress)));
            }
        }

        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName
        {
            get => taskName;
            set
            {
                if (taskName == value)
                {
                    return;
                }

                taskName = value;
                controller.Invoke(() => OnPropertyChanged(nameof(TaskName)));
            }
        }

        /// <summary>
        /// 当前是否正在显示对话框
        /// </summary>
        public bool ShowingDialog
        {
            get => showingDialog;
            set
            {
                if (showingDialog == value)
                {
                    return;
                }

                showingDialog = value;
                // Unlike Progress and TaskName, this raises PropertyChanged directly on the
                // calling thread, without controller.Invoke.
                OnPropertyChanged(nameof(ShowingDialog));
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        public virtual ICommand CancelCommand { get; }

        /// <summary>
        /// workAmount is not used. Each call creates a SubTask linked to this monitor, appends it
        /// to SubTasks inside controller.Invoke, and returns it at once.
        /// </summary>
        public IProgressMonitor CreateSubTask(double workAmount)
        {
            var subTask = new SubTask(this);
            controller.Invoke(() => subTasks.Add(subTask));
            return subTask;
        }

        /// <summary>
        /// 已经完成任务
        /// </summary>
        public void Dispose()
        {
            // Only hides the dialog; the token source and the sub task list are left as they are.
            controller.Invoke(dialog.Hide);
        }

        /// <summary>
        /// 子进度
        /// </summary>
        private class SubTask : BaseViewModel, IProgressMonitor, IDisposable
        {
            /// <summary>
            /// The parent supplies the controller used for notifications, the shared cancellation
            /// flag, and the list this sub task removes itself from.
            /// </summary>
            private readonly ProgressMonitor parent;
            private string taskName;
            private double progress;

            /// <inheritdoc />
            public SubTask(ProgressMonitor parent)
            {
                this.parent = parent;
            }
            /// <summary>
            /// 是否已经取消
            /// </summary>
            public bool IsCancelled => parent.isCancelled;

            /// <summary>
            /// 进度
            /// </summary>
            public double Progress
            {
                get => progress;
                set
                {
                    if (progress == value)
                    {
                        return;
                    }

                    progress = value;
                    parent.controller.Invoke(() => OnPropertyChanged(nameof(Progress)));
                }
            }

            /// <summary>
            /// 任务名
            /// </summary>
            public string TaskName
            {
                get => taskName;
                set
                {
                    if (taskName == value)
                    {
                        return;
                    }

                    taskName = value;
                    parent.controller.Invoke(() => OnPropertyChanged(nameof(TaskName)));
                }
            }

            /// <summary>
            /// 当前是否正在显示对话框
            /// </summary>
            public bool ShowingDialog
            {
                // ShowingDialog and CreateSubTask throw NotSupportedException on a sub task, so
                // only the top-level monitor tracks the dialog or creates sub tasks.
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public IProgressMonitor CreateSubTask(double workAmount)
            {
                throw new NotSupportedException();
            }

            public void Dispose()
            {
                // Removal runs inside the parent's controller.Invoke, like the add in
                // CreateSubTask. A second Dispose finds nothing to remove, and the list stays
                // unchanged.
                parent.controller.Invoke(() => parent.subTasks.Remove(this));
            }
        }
    }
}
