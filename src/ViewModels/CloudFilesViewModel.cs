/*
 * Backs the cloud files dialog with a paged, keyword-filtered list of stored files and per-row
 * download and delete actions. Loading and paging follow one flow: Loaded and the Search, Prev and
 * Next commands call Reload. Reload fetches a page on a worker task and applies the page count,
 * summary and items on the dialog's dispatcher. Before each loaded CloudFileInfo is added, it
 * receives the shared download and delete commands, so a row can bind to them and pass itself back
 * as the command parameter. Download and delete make their service calls directly on the UI thread
 * inside the command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneTro.Api.Models;
using LorneTro.Commands;
using LorneTro.Services;
using LorneTro.Views;

namespace LorneTro.ViewModels
{
    class CloudFilesViewModel : BaseViewModel
    {
        private readonly CloudFilesDialog dialog;
        private readonly AppService service;
        private int totals;
        private int page = 1;
        private readonly int pageSize = 20;
        private int pageCount;
        private bool isLoading;
        /// <summary>
        /// Both commands are shared by every row. They are created once in the constructor,
        /// attached to each item in Reload, and not exposed as properties of this view model.
        /// </summary>
        private ICommand downloadCommand, deleteCommand;

        private readonly ObservableCollection<CloudFileInfo> items = new ObservableCollection<CloudFileInfo>();

        public CloudFilesViewModel(CloudFilesDialog dialog)
        {
            this.service = AppService.Instance;
            this.dialog = dialog;

            this.dialog.Loaded += OnLoaded;

            SearchCommand = new RelayCommand(x =>
            {
                // This goes through the Page setter, so a Page binding is notified; Prev and Next
                // change the field directly.
                this.Page = 1;
                this.Reload();
            }, x =>
            {
                return !this.isLoading;
            });
            PrevCommand = new RelayCommand(x =>
            {
                this.page--;
                this.Reload();
            }, x =>
            {
                return !this.isLoading && this.page > 1;
            });
            NextCommand = new RelayCommand(x =>
            {
                this.page++;
                this.Reload();
            }, x =>
            {
                return !this.isLoading && this.page < this.pageCount;
            });
            this.downloadCommand = new RelayCommand(item =>
            {
                // The parameter must be the row's CloudFileInfo. Any other value, including null,
                // makes the command do nothing.
                if (item is CloudFileInfo cloudFile)
                {
                    // The server base comes from the LORNETRO_SERVER_URL environment variable when
                    // it is set, otherwise from the built-in host. It is concatenated with
                    // file_path as-is, with no separator added between them.
                    var fileUrl = (Environment.GetEnvironmentVariable("LORNETRO_SERVER_URL") ?? "http://www.familybook.example") + cloudFile.file_path;
                    var dlg = new Microsoft.Win32.SaveFileDialog()
                    {
                        FileName = cloudFile.file_name,
                        Title = "下载文件..",
                        Filter = "宗谱文件压缩包|*.zip"
                    };
                    // GetValueOrDefault turns a null result, a dialog closed without a choice,
                    // into false, so nothing is downloaded.
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        try
                        {
                            // The download runs synchronously, so the dialog does not respond
                            // until the file is written. Any exception goes to the error box
                            // instead of propagating.
                            this.service.DownloadFile(fileUrl, dlg.FileName, null);
                            MessageBox.Show(this.dialog, "已成功下载文件", "云码宗谱管理系统",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(this.dialog, "下载文件出现异常: " + ex.Message, "云码宗谱管理系统",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            });
            this.deleteCommand = new RelayCommand(item =>
            {
                if (item is CloudFileInfo cloudFile)
                {
                    // Deletion runs only after the user answers Yes; any other answer leaves the
                    // file and the list untouched.
                    if (MessageBox.Show(this.dialog, "确定要删除该文件?", "云码宗谱管理系统",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Reload is reached only when DeleteFile returns without throwing.
                            // Reload runs asynchronously, so the success box can appear before the
                            // refreshed list does.
                            this.service.DeleteFile(cloudFile.id);
                            this.Reload();
                            MessageBox.Show(this.dialog, "操作成功", "云码宗谱管理系统",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(this.dialog, "操作失败: " + ex.Message, "云码宗谱管理系统",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            });
        }

        public string Keyword { get; set; }

        public bool IsLoading
        {
            get { return this.isLoading; }
            set
            {
                if (this.isLoading != value)
                {
                    this.isLoading = value;
                    this.OnPropertyChanged("IsLoading");
                }
            }
        }

        public int PageCount
        {
            get { return this.pageCount; }
            set
            {
                if (this.pageCount != value)
                {
                    this.pageCount = value;
                    this.OnPropertyChanged("PageCount");
                }
            }
        }

        public int Page
        {
            get { return this.page; }
            set
            {
                if (this.page != value)
                {
                    this.page = value;
                    this.OnPropertyChanged("Page");
                }
            }
        }

        private string summary;

        public string Summary
        {
            get { return this.summary; }
            set
            {
                if (this.summary != value)
                {
                    this.summary = value;
                    this.OnPropertyChanged("Summary");
                }
            }
        }

        public ICommand SearchCommand { get; }
        public ICommand PrevCommand { get; }
        public ICommand NextCommand { get; }
        public IEnumerable<CloudFileInfo> Items
        {
            get { return this.items; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Reload();
        }
        private void Reload()
        {
            int count = 0;
            this.IsLoading = true;
            Task.Factory.StartNew(() =>
            {
                var list = this.service.GetFileList(this.Keyword, this.page, this.pageSize, out this.totals);
                // Ceiling division as in the account list: 41 files at 20 per page give 41 / 20 =
                // 2, plus 1 for the remainder of 1, so 3 pages.
                count = this.totals / pageSize;
                if (this.totals % pageSize > 0)
                {
                    count += 1;
                }
                return list;
            }).ContinueWith(t =>
            {
                this.dialog.Dispatcher.Invoke(new Action(() =>
                {
                    this.IsLoading = false;
                    if (t.IsFaulted)
                    {
                        Platform.Error(dialog, t.Exception.Message);
                    }
                    else
                    {
                        this.PageCount = count;
                        this.Summary = string.Format("当前第{0}页,共{1}页", this.page, this.pageCount);
                        // The one collection returned by Items is emptied and refilled so the
                        // view's binding stays attached.
                        this.items.Clear();
                        foreach (var item in t.Result)
                        {
                            item.DeleteCommand = this.deleteCommand;
                            item.DownloadCommand = this.downloadCommand;
                            this.items.Add(item);
                        }
                    }
                }));
            });
        }
    }
}
