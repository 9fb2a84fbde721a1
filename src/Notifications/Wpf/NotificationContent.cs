/*
 * Plain data object carrying a notification's title, message and type.
 */
using System;
using System.Windows;

namespace Notifications.Wpf
{
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType Type { get; set; }
    }
}
