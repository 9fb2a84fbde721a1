using System;
using System.Threading;
using System.Windows.Controls;
using LorneTro.Commands;
using LorneTro.Services;
using LorneTro.Views;
using LorneTro.Api.Models;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;

namespace LorneTro.ViewModels
{
    /// <summary>
    /// 付款对话窗口ViewModel
    /// </summary>
    class PaymentViewModel : BaseViewModel
    {
        private readonly PaymentDialog dialog;
        /// <summary>
        /// 总页数
        /// </summary>
        private readonly int pageCount;

        /// <summary>
        /// 单价 
        /// </summary>
        private readonly float unitPrice;

        /// <summary>
        /// 付款金额
        /// </summary>
        private float amount;
        /// <summary>
        /// 服务
        /// </summary>
        private readonly AppService service;
        /// <summary>
        /// 余额
        /// </summary>
        private string _balance;

        /// <summary>
        /// 二维码编码
        /// </summary>
        private string code;

        /// <summary>
        /// 二维码URL
        /// </summary>
        private string qrcodeUrl;
        /// <summary>
        /// VIP提示链接文本
        /// </summary>
        private string vipLinkText;
        /// <summary>
        /// VIP提示链接
        /// </summary>
        private string vipLink;

        /// <summary>
        /// 付款方式
        /// </summary>
        private PaymentMethod method;
        /// <summary>
        /// 付款来源
        /// </summary>
        private PaymentSource source;
        /// <summary>
        /// 支付宝支付二维码
        /// </summary>
        private static QrcodeResult alipayCode;
        /// <summary>
        /// 微信支付二维码
        /// </summary>
        private static QrcodeResult wechatCode;
        /// <summary>
        /// 二维码的付款金额
        /// </summary>
        private static float codeAmount;
        //轮询线程=============
        private bool isRunning = false;
        private Thread thread;

        /// <summary>
        /// Amount starts at pageCount * unitPrice because Source starts as HighQuality; for example
        /// 50 pages at 0.4 gives 20. Method starts at its default value, so no QR code is fetched
        /// and no polling starts until Method or Source changes.
        /// </summary>
        public PaymentViewModel(PaymentDialog dialog, int pageCount, float unitPrice)
        {
            this.dialog = dialog;
            dialog.Closed += Dialog_Closed;
            this.pageCount = pageCount;
            this.unitPrice = unitPrice;
            service = AppService.Instance;
            source = PaymentSource.HighQuality;
            amount = pageCount * unitPrice;
            _balance = service.GetBalance();
            AlipayCommand = new RelayCommand(Alipay);
            //拉取微信支付二维码
            WechatCommand = new RelayCommand(DoWechat);

            // Enabled only for balance payment when the amount does not exceed the balance.
            // Balance is parsed with float.Parse, so a balance string that does not parse makes
            // the CanExecute check throw.
            PayCommand = new RelayCommand(_ =>
            {
                try
                {
                    service.PayWithBalance(amount);
                    // The dialog only closes with DialogResult true after PayWithBalance returns
                    // without throwing. Any exception keeps the dialog open and shows its message.
                    CompletePay();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(dialog, "上传文件出现异常: " + ex.Message,
                "云码宗谱管理系统", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }, _ => method == PaymentMethod.Balance && amount <= float.Parse(Balance));
            CancelCommand = new RelayCommand(_ =>
            {
                dialog.DialogResult = false;
                dialog.Close();

            });
            VipLinkCommand = new RelayCommand(_ =>
            {
                if (!string.IsNullOrEmpty(vipLink))
                {
                    Platform.LaunchUrl(vipLink);

                }
            });

        }

        /// <summary>
        /// 关闭对话框时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dialog_Closed(object sender, EventArgs e)
        {
            StopPollThread();
        }


        /// <summary>
        /// 付款VIP提示链接文本
        /// </summary>
        public string VipLinkText
        {
            get => vipLinkText;
            set
            {
                if (vipLinkText == value)
                {
                    return;
                }

                vipLinkText = value;
                OnPropertyChanged(nameof(VipLinkText));
            }
        }
        /// <summary>
        /// 付款VIP提示链接
        /// </summary>
        public string VipLink
        {
            get => vipLink;
            set
            {
                if (vipLink == value)
                {
                    return;
                }

                vipLink = value;
                OnPropertyChanged(nameof(VipLink));
            }
        }
        /// <summary>
        /// VIP提示链接点击命令
        /// </summary>
        public ICommand VipLinkCommand { get; }

        /// <summary>
        /// 付款来源
        /// </summary>
        public PaymentSource Source
        {
            get => source;
            set
            {
                if (source == value)
                {
                    return;
                }

                // The amount is set before UpdatePaymentUI so that any newly requested QR code is
                // priced at the new amount. Copy is a flat 20 no matter how many pages there are.
                source = value;
                OnPropertyChanged(nameof(Source));
                switch (value)
                {
                    case PaymentSource.HighQuality:
                        Amount = pageCount * unitPrice;
                        break;
                    case PaymentSource.Copy:
                        Amount = 20;
                        break;
                }

                UpdatePaymentUI();
            }
        }

        /// <summary>
        /// Any running poll is stopped first so that an order for the old method or amount cannot
        /// complete this dialog. Switching to Balance, or to another amount, clears the shared
        /// cached codes, so the next QR request fetches a new one.
        /// </summary>
        private void UpdatePaymentUI()
        {
            StopPollThread();
            if (codeAmount != amount)
            {
                wechatCode = null;
                alipayCode = null;
                codeAmount = amount;
            }
            switch (method)
            {
                case PaymentMethod.Balance:
                    Balance = service.GetBalance();
                    // These caches are static and shared by every dialog instance.
                    wechatCode = null;
                    alipayCode = null;
                    QrcodeUrl = null;
                    code = null;
                    break;
                case PaymentMethod.Alipay:
                    Alipay(null);
                    break;
                case PaymentMethod.WeChat:
                    DoWechat(null);
                    break;
            }
        }

        public PaymentMethod Method
        {
            get => method;
            set
            {
                if (method == value)
                {
                    return;
                }

                method = value;
                OnPropertyChanged(nameof(Method));
                UpdatePaymentUI();
            }
        }

        /// <summary>
        /// 完成付款
        /// </summary>
        private void CompletePay()
        {
            alipayCode = null;
            wechatCode = null;
            QrcodeUrl = null;
            this.code = null;
            dialog.DialogResult = true;
            dialog.Close();
        }

        /// <summary>
        /// 轮询
        /// </summary>
        private void Poll()
        {
            // Polls every 5 seconds until a query reports the order paid, the method changes to
            // Balance, or isRunning is cleared. The sleep comes before the first query, so the
            // earliest check is after 5 seconds. A poller whose thread is no longer the current
            // poll thread was stopped: it ends before completing anything, and leaves the flag to
            // the poller after it.
            while (isRunning && method != PaymentMethod.Balance)
            {
                Thread.Sleep(5000);
                bool payed = false;
                try
                {
                    if (method == PaymentMethod.Alipay)
                    {
                        payed = service.QueryAlipayOrder(code);
                    }
                    else if (method == PaymentMethod.WeChat)
                    {
                        payed = service.QueryWechatOrder(code);
                    }
                    else
                    {
                        break;
                    }

                }
                catch (Exception)
                {

                   
                }
                if (thread != Thread.CurrentThread)
                    return;
                if (payed)
                {
                    var dispatcher = dialog.Dispatcher;

                    // CompletePay touches the dialog, so it must run on the UI thread. Polling
                    // stops without completing if that dispatcher is shutting down.
                    if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                    {
                        break;
                    }

                    dispatcher.Invoke(new Action(CompletePay));

                    break;
                }

            }
            isRunning = false;
        }

        /// <summary>
        /// Stops the poll cooperatively: once thread no longer names it, Poll ends after its
        /// current sleep or query. isRunning is cleared so RunPollingThread can start a new thread.
        /// </summary>
        private void StopPollThread()
        {
            thread = null;
            isRunning = false;
        }

        private void RunPollingThread()
        {
            // At most one poll thread runs at a time. A second call while polling is in progress
            // only relies on the new code having been stored in the code field.
            if (isRunning)
            {
                return;
            }
            isRunning = true;
            var t = new Thread(Poll);
            thread = t;
            t.Start();
        }

        /// <summary>
        /// 付款金额
        /// </summary>
        public float Amount
        {
            get => amount;
            set
            {
                if (amount == value)
                {
                    return;
                }

                amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// 二维码地址
        /// </summary>
        public string QrcodeUrl
        {
            get => qrcodeUrl;
            set
            {
                if (qrcodeUrl == value)
                {
                    return;
                }

                qrcodeUrl = value;
                OnPropertyChanged(nameof(QrcodeUrl));
            }
        }

	    /// <summary>
		/// 余额
		/// </summary>
        public string Balance
        {
            get => _balance;
            set
            {
                if (_balance == value)
                {
                    return;
                }

                _balance = value;
                OnPropertyChanged(nameof(Balance));
            }
        }
		/// <summary>
        /// 微信支付
        /// </summary>
        public virtual ICommand WechatCommand { get; }

        /// <summary>
        /// 支付宝支付
        /// </summary>
        public virtual ICommand AlipayCommand { get; }
        /// <summary>
        /// 余额支付
        /// </summary>
        public virtual ICommand PayCommand { get; }
        /// <summary>
        /// 取消
        /// </summary>
        public virtual ICommand CancelCommand { get; }


        private void DoWechat(object args)
        {
            // A cached code is reused until UpdatePaymentUI or CompletePay clears it.
            if (wechatCode == null)
            {
                wechatCode = service.GetWechatQrcode(amount);
            }

            QrcodeUrl = wechatCode.img;
            code = wechatCode.code;
            RunPollingThread();
        }

        private void Alipay(object args)
        {
            if (alipayCode == null)
            {
                alipayCode = service.GetAlipayQrcode(amount);
            }

            QrcodeUrl = alipayCode.img;
            code = alipayCode.code;
            RunPollingThread();
        }

    }
}
