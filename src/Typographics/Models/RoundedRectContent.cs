/*
 * Draws a rectangle with rounded corners. It reuses the fill, stroke and thickness settings of
 * RectContent and adds one corner radius, used for both X and Y.
 */
using System.Windows;
using System.Windows.Media;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class RoundedRectContent : RectContent
    {
        protected double radius;

        public virtual double Radius { get => radius; }


        public virtual RoundedRectContent SetRadius(double radius)
        {
            this.radius = radius;
            return this;
        }


        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        public override void Render(DrawingContext drawingContext)
        {
            Pen pen = null;
            // Follows the same pen rule as RectContent, but applies no dash style, so the outline
            // is solid whatever DashStyle holds.
            if (Thickness > 0)
            {
                if (Stroke != null)
                {
                    pen = new Pen(new SolidColorBrush(Stroke.Value), Thickness);
                }
            }

            Brush brush = null;

            if (Background != null)
            {
                brush = new SolidColorBrush(Background.Value);
            }

            // A radius of 0 gives square corners.
            drawingContext.DrawRoundedRectangle(
                brush,
                pen,
                Bounds,
                Radius, Radius);
        }
    }
}
