/*
 * Code-behind for the shell page; it keeps a rotating promotional link and a contact line in its
 * view model fresh from the service. On Loaded it takes the ShellViewModel from DataContext, sets
 * a default contact text, refreshes it once, and fetches up to two links on a worker task. The
 * link timer starts only when at least one link arrives. Both timers raise Elapsed on thread-pool
 * threads, so each handler changes the view model through the page's Dispatcher. Unloaded closes
 * both timers.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using LorneTro.ViewModels;
using LorneTro.Api.Models;
using LorneTro.Services;
using System.Threading.Tasks;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using System.Collections.Generic;
using LorneTro.Controls;
using Timer = System.Timers.Timer;

namespace LorneTro.Views
{
    /// <summary>
    /// ShellView.xaml 的交互逻辑
    /// </summary>
    public partial class ShellView : Page
    {
        /// <summary>
        /// linkTimer rotates the promotional link every 3 seconds; contactInfoTimer refreshes the
        /// contact line every 30 seconds.
        /// </summary>
        private Timer linkTimer, contactInfoTimer;
        /// <summary>
        /// Index into model.Links of the link currently shown. It is -1 until links are loaded and
        /// is set to 0 when they arrive.
        /// </summary>
        private int activeIndex = -1;
        private ShellViewModel model;

        public ShellView()
        {
            InitializeComponent();
            this.Loaded += ShellView_Loaded;

            // The timers are created stopped. Loaded starts the contact timer through
            // UpdateContactInfo and starts the link timer only when links arrive.
            this.linkTimer = new Timer(3000);
            this.linkTimer.Stop();
            this.linkTimer.Elapsed += HandleLinkTimerElapsed;
            this.Unloaded += ShellView_Unloaded;

            this.contactInfoTimer = new Timer(30000);
            this.contactInfoTimer.Stop();
            this.contactInfoTimer.Elapsed += HandleContactInfoTimerElapsed;
        }

        private void ShellView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.linkTimer.Close();
            this.contactInfoTimer.Close();
        }
        
        private void HandleLinkTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // With two links, one tick moves the index from 0 to 1 and the next wraps it from 1
            // back to 0.
            if (this.model.Links.Count > 0)
            {
                activeIndex++;
                if (activeIndex >= model.Links.Count)
                {
                    activeIndex = 0;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    model.ActiveLink = this.model.Links[activeIndex];
                }));
            }
        }

        private void HandleContactInfoTimerElapsed(object sender, ElapsedEventArgs e)
        {
            UpdateContactInfo();
        }

        private void UpdateContactInfo()
        {
            LinkInfo linkInfo;
            try
            {
                // The timer is disabled during the fetch so a slow call cannot overlap the next
                // tick. The finally block re-enables it even after the catch returns, so an error
                // skips just one refresh.
                this.contactInfoTimer.Enabled = false;
                linkInfo = AppService.Instance.GetLinkInfo(34);
                if (linkInfo != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        model.ContactInfo = linkInfo.Text;
                    }));
                }
            }
            catch
            {
                return;
            }
            finally
            {
                this.contactInfoTimer.Enabled = true;
            }
        }

        private void ShellView_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext is taken as a ShellViewModel. Both timer handlers use this field, so it
            // must be set before either timer starts.
            model = (this.DataContext as ShellViewModel);

            model.ContactInfo = "微信教学群：13900000000";
            // This first call runs on the UI thread and blocks it until GetLinkInfo returns; it
            // also starts contactInfoTimer through its finally block.
            this.UpdateContactInfo();

            // 更新链接
            Task.Factory.StartNew(() =>
            {
                List<LinkInfo> list = new List<LinkInfo>();
                // Null results are skipped, so the list holds zero, one or two links, in the order
                // fetched.
                LinkInfo linkInfo = AppService.Instance.GetLinkInfo(28);
                if (linkInfo != null)
                {
                    list.Add(linkInfo);
                }
                linkInfo = AppService.Instance.GetLinkInfo(29);
                if (linkInfo != null)
                {
                    list.Add(linkInfo);
                }
                return list;
            }).ContinueWith(task =>
            {
                // If the fetch faulted, the link list and the link timer are left untouched.
                if (!task.IsFaulted)
                {
                    var list = task.Result;
                    Dispatcher.Invoke(new Action(() =>
                    {
                        model.Links.Clear();
                        foreach (LinkInfo linkInfo in list)
                        {
                            model.Links.Add(linkInfo);
                        }
                        if (list.Count > 0)
                        {
                            activeIndex = 0;
                            model.ActiveLink = model.Links[activeIndex];

                            this.linkTimer.Start();
                        }
                    }));
                }
            });
        }
    }
}
