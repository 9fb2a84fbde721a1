/*
 * Shows notification content in a named area, with optional expiry plus click and close callbacks.
 */
using System;

namespace Notifications.Wpf
{
    public interface INotificationManager
    {
        void Show(
            object content,
            string areaName = "",
            TimeSpan? expirationTime = null,
            Action onClick = default,
            Action onClose = default);
    }
}
