/*
 * Hosts a single arbitrary Visual, set as XAML content through Child, inside the element tree. The
 * setter registers it as a visual child, and the overrides report it as the only child.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;

namespace LorneTro.Controls
{
    [ContentProperty("Child")]
    public class VisualWrapper : FrameworkElement
    {
        private Visual _child;
        public Visual Child
        {
            get { return _child; }
            set
            {
                // The old visual is detached before the new one is attached, so a replaced child
                // does not stay parented here.
                if (_child != null)
                {
                    RemoveVisualChild(_child);
                }
                ;
                _child = value;
                if (_child != null)
                {
                    AddVisualChild(_child);
                }
                ;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (_child != null && index == 0)
            {
                return _child;
            }
            ;
            throw new ArgumentOutOfRangeException("index");
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        protected override int VisualChildrenCount
        {
            get { return _child != null ? 1 : 0; }
        }
    }
}
