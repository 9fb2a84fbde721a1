/*
 * Finds the nearest visual ancestor of type T by walking up the tree, or returns null once the
 * root is passed without a match.
 */
using System.Windows;
using System.Windows.Media;

namespace Notifications.Wpf.Utils
{
    internal class VisualTreeHelperExtensions
    {
        public static T GetParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
            {
                return null;
            }

            if (parent is T)
            {
                return (T)parent;
            }

            // The starting element itself is never tested; only its ancestors are.
            return GetParent<T>(parent);
        }
    }
}
