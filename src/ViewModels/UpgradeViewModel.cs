/*
 * Converts an old-format genealogy file into a new one. The user picks a source and a destination,
 * and Execute then runs GenealogyDb.UpgradeFrom on a background task into a temp file before
 * moving it onto the destination. The class is the IProgressMonitor for that upgrade: TaskName
 * writes go to Status, and IsCancelled reads the shared CancellationTokenSource that CancelCommand
 * triggers. isBusy disables the file and close commands while a run is active, enables
 * CancelCommand and blocks closing the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Services;
using LorneTro.Utils;
using Microsoft.Win32;

namespace LorneTro.ViewModels
{
	public class UpgradeViewModel : BaseViewModel, IProgressMonitor, IDisposable
    {

        private readonly Window window;
        private bool isBusy;
        private string sourceFileName;
        private string destFileName;
        private CancellationTokenSource cancellationTokenSource;
        private string status;
        /// <summary>
        /// Cached delegate for Dispatcher.Invoke so Status is always set on the window's thread.
        /// </summary>
        private Action<string> updateStatus;

        public UpgradeViewModel(Window window)
        {
            this.window = window;
            this.updateStatus = new Action<string>(this.SetStatus);
            this.window.Closing += new CancelEventHandler(this.HandleWindowClosing);
            this.OpenSourceFileCommand = new Command(() =>
			{
				var dialog = new OpenFileDialog
				{
					Title = "打开旧版宗谱文件..",
					Filter = "宗谱文件|*.zpx"
				};

				if (dialog.ShowDialog(window) == true)
				{
					this.SourceFileName = dialog.FileName;
				}
			}, () => !this.isBusy);

			this.SaveDestFileCommand = new Command(() =>
			{
				var dialog = new SaveFileDialog
				{
					Title = "保存新版宗谱文件..",
					Filter = "宗谱文件|*.zpx"
				};

				if (dialog.ShowDialog(window) == true)
				{
					this.DestFileName = dialog.FileName;
				}
			}, () => !this.isBusy);

			this.CloseCommand = new Command(this.window.Close, () => !this.isBusy);
			// Enabled only when idle and after both a source and a destination have been chosen.
			this.ExecuteCommand = new Command(this.Execute, () => !this.isBusy && this.sourceFileName != null && this.destFileName != null);

			this.CancelCommand = new Command(() =>
			{
				// Only requests cancellation. The work sees it through
				// IProgressMonitor.IsCancelled, or is skipped if the token fires before the task
				// starts.
				if (this.cancellationTokenSource != null && !this.cancellationTokenSource.IsCancellationRequested)
				{
					this.cancellationTokenSource.Cancel();
				}
			}, () => this.isBusy);
        }

        private void HandleWindowClosing(object sender, CancelEventArgs e)
        {
            if (this.isBusy)
            {
                e.Cancel = true;
                MessageBox.Show(this.window, "升级进行中, 请取消后再关闭", "云码宗谱管理系统", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Execute()
        {
            if (this.sourceFileName == null || this.destFileName == null)
                return;
            this.IsBusy = true;
            // A fresh source is made for each run, and the continuation disposes it and sets it
            // back to null.
            this.cancellationTokenSource = new CancellationTokenSource();
            // Set only after the move succeeds. It lets the continuation tell success apart from a
            // run that ended without fault, such as a task cancelled before it started.
            bool isCompleted = false;
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(3000);
                // GetTempFileName creates an empty file. The upgrade writes there so the
                // destination is replaced only after a full upgrade.
                var tempTarget = Path.GetTempFileName();
                // The empty using block disposes whatever UpgradeFrom returns right away, before
                // the file is moved.
                using (GenealogyDb.UpgradeFrom(tempTarget, this.sourceFileName, this))
                {
                }
                // Passing true overwrites an existing destination file.
                File.Move(tempTarget, this.destFileName, true);
                isCompleted = true;
            }, this.cancellationTokenSource.Token).ContinueWith(task =>
            {
                // The check order is fault, then completion, then cancellation. task.Exception is
                // an AggregateException, so its own Message is shown.
                if (task.IsFaulted)
                {
                    this.window.Dispatcher.Invoke(this.updateStatus, "升级失败: " + task.Exception.Message);
                }
                else if (isCompleted)
                {
                    this.window.Dispatcher.Invoke(this.updateStatus, "升级成功完成");
                }
                else
                {
                    this.window.Dispatcher.Invoke(this.updateStatus, "已取消");
                }
                // Resetting IsBusy on the dispatcher re-enables the file and close commands.
                Action action = () => this.IsBusy = false;
                this.window.Dispatcher.Invoke(action);
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Dispose();
                    this.cancellationTokenSource = null;
                }
            });
        }

        public virtual bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                if (this.isBusy == value)
                    return;
                this.isBusy = value;
                this.OnPropertyChanged(nameof(IsBusy));
            }
        }

        public virtual string SourceFileName
        {
            get
            {
                return this.sourceFileName;
            }
            set
            {
                if (object.Equals(this.sourceFileName, value))
                    return;
                this.sourceFileName = value;
                this.OnPropertyChanged(nameof(SourceFileName));
            }
        }

        public virtual string Status
        {
            get
            {
                return this.status;
            }
            set
            {
                if (object.Equals(this.status, value))
                    return;
                this.status = value;
                this.OnPropertyChanged(nameof(Status));
            }
        }

        public virtual string DestFileName
        {
            get
            {
                return this.destFileName;
            }
            set
            {
                if (object.Equals(this.destFileName, value))
                    return;
                this.destFileName = value;
                this.OnPropertyChanged(nameof(DestFileName));
            }
        }

        public virtual ICommand OpenSourceFileCommand { get; }

        public virtual ICommand SaveDestFileCommand { get; }

        public virtual ICommand ExecuteCommand { get; }


        public virtual ICommand CancelCommand { get; }

        public virtual ICommand CloseCommand { get; }

        private void SetStatus(string value)
        {
            this.Status = value;
        }

        /// <summary>
        /// Reports false when no run is active, because the source is null then.
        /// </summary>
        bool IProgressMonitor.IsCancelled
        {
            get
            {
                if (this.cancellationTokenSource == null)
                    return false;
                return this.cancellationTokenSource.IsCancellationRequested;
            }
        }

        double IProgressMonitor.Progress
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The setter uses the synchronous Invoke, so the upgrade thread waits until Status has
        /// been updated.
        /// </summary>
        string IProgressMonitor.TaskName
        {
            get
            {
                return this.status;
            }
            set
            {
                this.window.Dispatcher.Invoke(this.updateStatus, value);
            }
        }

        bool IProgressMonitor.ShowingDialog
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        IProgressMonitor IProgressMonitor.CreateSubTask(double workAmount)
        {
            throw new NotImplementedException();
        }

        void IDisposable.Dispose()
        {
        }
    }
}
