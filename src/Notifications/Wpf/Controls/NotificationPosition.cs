/*
 * Screen corners where a notification can be placed.
 */
namespace Notifications.Wpf.Controls
{
    public enum NotificationPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
