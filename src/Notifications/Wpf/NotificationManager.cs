/*
 * Sends notification requests to registered NotificationArea instances, matched by name. The area
 * list and the overlay window are static, so every manager instance shares them. Show first moves
 * itself onto the dispatcher. It then gives the expiry a default and creates the overlay window
 * when needed. Finally it forwards the request to each matching area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Notifications.Wpf.Controls;

namespace Notifications.Wpf
{
    public class NotificationManager : INotificationManager
    {
        private static readonly List<NotificationArea> Areas = new List<NotificationArea>();
        private static NotificationsOverlayWindow _window = null;
        private readonly Dispatcher _dispatcher;

        public NotificationManager(Dispatcher dispatcher = null)
        {
            // Prefers an explicit dispatcher, then the application's, then the dispatcher of the
            // constructing thread.
            dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

            _dispatcher = dispatcher;
        }

        public void Show(
            object content,
            string areaName = "",
            TimeSpan? expirationTime = null,
            Action onClick = null,
            Action onClose = null)
        {
            // Called from another thread, the request is queued asynchronously with the same
            // arguments; the repeated call then passes this check.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(content, areaName, expirationTime, onClick, onClose);
                }));

                return;
            }

            // Any request without an expiry lasts five seconds.
            if (!expirationTime.HasValue)
            {
                expirationTime = TimeSpan.FromSeconds(5);
            }

            // The overlay window is created once, and only on a request for the empty area name.
            // It is sized to the work area, which excludes the taskbar.
            if (areaName == string.Empty && _window == null)
            {
                var workArea = SystemParameters.WorkArea;

                _window = new NotificationsOverlayWindow
                {
                    Left = workArea.Left,
                    Top = workArea.Top,
                    Width = workArea.Width,
                    Height = workArea.Height
                };

                _window.Show();
            }

            // An area registered twice shows the request twice. If no area matches the name,
            // nothing appears and no error is raised.
            var areas = Areas.Where(a => a.Name == areaName);

            foreach (var area in areas)
            {
                area.Show(
                    content,
                    expirationTime.Value,
                    onClick,
                    onClose);
            }
        }

        internal static void AddArea(NotificationArea area)
        {
            Areas.Add(area);
        }
    }
}
