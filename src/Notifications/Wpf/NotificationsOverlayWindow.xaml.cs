/*
 * Code-behind for the overlay window that NotificationManager sizes to the work area; the
 * constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Notifications.Wpf
{
    /// <summary>
    /// Interaction logic for NotificationsOverlayWindow.xaml
    /// </summary>
    public partial class NotificationsOverlayWindow : Window
    {
        public NotificationsOverlayWindow()
        {
            InitializeComponent();
        }
    }
}
