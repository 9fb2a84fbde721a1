/*
 * Stacks notification cards in one corner of the area, and each card has its own timer. Position
 * is read only in the Loaded handler and has no change callback, so the constructor's bottom-right
 * placement holds until then. Show builds a card; a click or a timer tick both lead to one close
 * routine that stops the timer and removes the card.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf.Controls
{
    /// <summary>
    /// A named place where notifications appear. It registers itself with NotificationManager
    /// when loaded, and each notification stays until it is clicked or its expiration time passes.
    /// </summary>
    public class NotificationArea : ContentControl
    {
        /// <summary>
        /// BottomRight matches the alignment the constructor sets before Loaded.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(NotificationPosition), typeof(NotificationArea), new PropertyMetadata(NotificationPosition.BottomRight));

        public NotificationPosition Position { get { return (NotificationPosition)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }

        private readonly ReversibleStackPanel items = new ReversibleStackPanel();

        public NotificationArea()
        {
            items.VerticalAlignment = VerticalAlignment.Bottom;
            items.HorizontalAlignment = HorizontalAlignment.Right;
            Content = items;
            Loaded += (sender, e) =>
            {
                // TopLeft makes top and left both true. BottomRight makes both false, so items
                // align bottom-right with ReverseOrder set.
                bool top = Position == NotificationPosition.TopLeft || Position == NotificationPosition.TopRight;
                bool left = Position == NotificationPosition.TopLeft || Position == NotificationPosition.BottomLeft;
                items.VerticalAlignment = top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                items.HorizontalAlignment = left ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                items.ReverseOrder = !top;
                NotificationManager.AddArea(this);
            };
        }

        public void Show(object content, TimeSpan expirationTime, Action onClick, Action onClose)
        {
            // Content that is not a NotificationContent is shown through a ContentPresenter, and
            // its null type picks the default brush.
            var notification = content as NotificationContent;
            var body = new StackPanel { Margin = new Thickness(12, 8, 12, 8) };
            if (notification != null)
            {
                body.Children.Add(new TextBlock { Text = notification.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
                body.Children.Add(new TextBlock { Text = notification.Message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White });
            }
            else
            {
                body.Children.Add(new ContentPresenter { Content = content });
            }
            var item = new Border
            {
                Width = 320,
                Margin = new Thickness(8),
                Background = BrushOf(notification?.Type),
                Child = body,
                Cursor = Cursors.Hand
            };

            // The timer uses the calling thread's dispatcher, and DispatcherTimer rejects a
            // negative expirationTime.
            var timer = new DispatcherTimer { Interval = expirationTime };
            Action close = () =>
            {
                timer.Stop();
                // The Contains check lets close act only once. Whichever of click or tick comes
                // second finds the card gone and raises no second onClose.
                if (items.Children.Contains(item))
                {
                    items.Children.Remove(item);
                    onClose?.Invoke();
                }
            };
            item.MouseLeftButtonUp += (sender, e) =>
            {
                // onClick runs before removal, so a click gives onClick and then onClose.
                onClick?.Invoke();
                close();
            };
            timer.Tick += (sender, e) => close();
            items.Children.Add(item);
            // The timer starts only after the card is added, so a tick cannot come before it is in
            // the panel.
            timer.Start();
        }

        /// <summary>
        /// Switches on the nullable type; null and any unlisted value take the default case.
        /// </summary>
        static Brush BrushOf(NotificationType? type)
        {
            switch (type)
            {
                case NotificationType.Success: return new SolidColorBrush(Color.FromRgb(0x2E, 0x7D, 0x32));
                case NotificationType.Warning: return new SolidColorBrush(Color.FromRgb(0xEF, 0x6C, 0x00));
                case NotificationType.Error: return new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28));
                default: return new SolidColorBrush(Color.FromRgb(0x15, 0x65, 0xC0));
            }
        }
    }
}
