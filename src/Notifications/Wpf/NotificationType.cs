/*
 * Severity levels for notifications, with fixed numeric values from zero to three.
 */
namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Information = 0,
        Success = 1,
        Warning = 2,
        Error = 3
    }
}
