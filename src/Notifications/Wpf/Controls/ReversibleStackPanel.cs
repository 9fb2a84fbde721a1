/*
 * A StackPanel that can place its children in reverse order without changing the children
 * collection. Only arrangement is overridden, so measuring is inherited unchanged.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Notifications.Wpf.Controls
{
    public class ReversibleStackPanel : StackPanel
    {
        public static readonly DependencyProperty ReverseOrderProperty = DependencyProperty.Register(
            "ReverseOrder", typeof(bool), typeof(ReversibleStackPanel), new PropertyMetadata(false));

        public bool ReverseOrder { get { return (bool)GetValue(ReverseOrderProperty); } set { SetValue(ReverseOrderProperty, value); } }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double firstAxis = 0d, secondAxis = 0d;

            // Only the enumeration order is reversed; InternalChildren and its indices stay as
            // they are.
            var children = ReverseOrder ? InternalChildren.Cast<UIElement>().Reverse() : InternalChildren.Cast<UIElement>();

            foreach (var child in children)
            {
                Size childSize;

                // Each child gets its desired length along the stacking axis and at least the
                // panel's full cross size. For example, with horizontal children A of width 40 and
                // B of width 60 and reversing on, B is placed at x 0 and A at x 60.
                if (Orientation == Orientation.Horizontal)
                {
                    childSize = new Size(child.DesiredSize.Width,
                        System.Math.Max(arrangeSize.Height, child.DesiredSize.Height));
                    child.Arrange(new Rect(new Point(firstAxis, secondAxis), childSize));
                    firstAxis += childSize.Width;
                }
                else
                {
                    childSize = new Size(System.Math.Max(arrangeSize.Width, child.DesiredSize.Width),
                        child.DesiredSize.Height);
                    child.Arrange(new Rect(new Point(firstAxis, secondAxis), childSize));
                    secondAxis += childSize.Height;
                }
            }

            // The result is the summed length along the stacking axis and the given size across
            // it, so 100 wide in the example.
            return Orientation == Orientation.Horizontal ? new Size(firstAxis, arrangeSize.Height) : new Size(arrangeSize.Width, secondAxis);
        }
    }
}
