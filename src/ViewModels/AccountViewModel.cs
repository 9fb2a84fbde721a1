/*
 * Backs the account dialog with a paged list of orders and the account balance. The dialog's
 * Loaded event and the Search, Prev and Next commands each set the page field and call Reload.
 * Reload fetches one order page and the balance on a worker task, then on the dialog's dispatcher
 * updates Balance, PageCount, Summary and the bound items collection. IsLoading stays true for the
 * whole round trip, and the paging commands refuse to run while it is set. The charge command only
 * opens an external page.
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
    class AccountViewModel : BaseViewModel
    {
        private readonly AccountDialog dialog;
        /// <summary>
        /// Total order count returned through the out parameter of the last GetOrders call; it is
        /// written on the worker thread and used only to compute the page count.
        /// </summary>
        private int totals;
        private int page = 1;
        private readonly int pageSize = 20;
        /// <summary>
        /// Page count from the last successful load. NextCommand compares page against it, so
        /// paging forward stays disabled until the first load finishes.
        /// </summary>
        private int pageCount;
        private bool isLoading;
        const string ChargeUrl = "http://www.familybook.example/user/index/index";

        private readonly ObservableCollection<OrderInfo> items = new ObservableCollection<OrderInfo>();

        public AccountViewModel(AccountDialog dialog)
        {
            this.dialog = dialog;

            this.dialog.Loaded += OnLoaded;

            // Search restarts at page 1 so a new keyword is not looked up at a page beyond its own
            // result count.
            SearchCommand = new RelayCommand(x =>
            {
                this.page = 1;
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
            ChargeCommand = new RelayCommand(x =>
            {
                Platform.LaunchUrl(ChargeUrl);
            });
        }

        public ICommand SearchCommand { get; }
        public ICommand PrevCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand ChargeCommand { get; }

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

        private string _balance;

        public string Balance
        {
            get { return this._balance; }
            set
            {
                if (this._balance != value)
                {
                    this._balance = value;
                    this.OnPropertyChanged("Balance");
                }
            }
        }

        public IEnumerable<OrderInfo> Items
        {
            get { return this.items; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Reload();
        }
        private void Reload()
        {
            // Both lambdas capture count and balance. The worker writes them, and the continuation
            // reads them only after the worker has ended.
            int count = 0;
            string balance = null;
            this.IsLoading = true;
            Task.Factory.StartNew(() =>
            {
                var service = AppService.Instance;
                var list = service.GetOrders(this.page, this.pageSize, this.Keyword, out this.totals);
                balance = service.GetBalance();
                // Ceiling division. With 45 orders at 20 per page, 45 / 20 = 2 with remainder 5,
                // so count becomes 3. With 0 orders count is 0, and NextCommand stays disabled
                // because page 1 is not below 0.
                count = this.totals / pageSize;
                if (this.totals % pageSize > 0)
                {
                    count += 1;
                }
                return list;
            }).ContinueWith(t =>
            {
                // The continuation runs off the UI thread, so every property and collection change
                // is sent to the dialog's dispatcher. IsLoading is cleared first so the commands
                // become usable again after both success and failure.
                this.dialog.Dispatcher.Invoke(new Action(() =>
                {
                    this.IsLoading = false;
                    if (t.IsFaulted)
                    {
                        // On failure the previous balance, page count and items stay as they were;
                        // t.Exception is the task's AggregateException.
                        Platform.Error(dialog, t.Exception.Message);
                    }
                    else
                    {
                        this.Balance = balance;
                        this.PageCount = count;
                        this.Summary = string.Format("当前第{0}页,共{1}页", this.page, this.pageCount);
                        // The collection is cleared and refilled rather than replaced, because
                        // Items hands this one instance to the view.
                        this.items.Clear();
                        foreach (var item in t.Result)
                        {
                            this.items.Add(item);
                        }
                    }
                }));
            });
        }
    }
}
