/*
 * Main window that loads its XAML and owns a notification manager tied to its own dispatcher,
 * exposed internally for other code.
 */
using Notifications.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorneTro.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        internal readonly NotificationManager notificationManager;

        public MainWindow()
        {
            InitializeComponent();

            notificationManager = new NotificationManager(Dispatcher);
        }
    }
}
