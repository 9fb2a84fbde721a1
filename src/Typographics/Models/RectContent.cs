/*
 * Draws a rectangle with an optional solid fill and an optional outline, whose thickness, color
 * and dash style are set separately. Every setting is a chained setter, and Render reads the
 * settings only when drawing, so they can change at any time before a render. RoundedRectContent
 * derives from this class and reuses these fields.
 */
using System.Windows;
using System.Windows.Media;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class RectContent : Content
    {



        #region Backing members

        protected Rect bounds;

        /// <summary>
        /// Null means no fill; the background brush is created only when a color is set.
        /// </summary>
        protected Color? background;

        protected Color? stroke;
        /// <summary>
        /// The outline is drawn only when this is above zero and a stroke color is set; zero or a
        /// negative value disables it.
        /// </summary>
        protected double thickness;
        protected LineDashStyle dashStyle;

        #endregion

        public virtual RectContent SetStroke(Color stroke)
        {
            this.stroke = stroke;
            return this;
        }

        public virtual RectContent SetThickness(double thickness)
        {
            this.thickness = thickness;
            return this;
        }

        public virtual RectContent SetDashStyle(LineDashStyle dashStyle)
        {
            this.dashStyle = dashStyle;
            return this;
        }

        public virtual RectContent SetBackground(Color? background)
        {
            this.background = background;
            return this;
        }

        public virtual RectContent SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual double Thickness { get => thickness; }

        public virtual Color? Stroke => stroke;

        public virtual Color? Background => background;

        public virtual Rect Bounds => bounds;
        public virtual LineDashStyle DashStyle => dashStyle;

        public override void Render(DrawingContext drawingContext)
        {
            Pen pen = null;
            // A pen needs both conditions. For example, Thickness 1 with no Stroke, or a Stroke
            // with Thickness 0, leaves pen null, and DrawRectangle then draws no outline.
            if (Thickness > 0)
            {
                if (Stroke != null)
                {
                    pen = new Pen(new SolidColorBrush(Stroke.Value), Thickness);

                    // Solid and any unlisted value keep the pen's default solid line.
                    switch (dashStyle)
                    {
                        case LineDashStyle.Solid:
                            break;
                        case LineDashStyle.Dash:
                            pen.DashStyle = DashStyles.Dash;
                            break;
                        case LineDashStyle.DashDot:
                            pen.DashStyle = DashStyles.DashDot;
                            break;
                        case LineDashStyle.DashDotDot:
                            pen.DashStyle = DashStyles.DashDotDot;
                            break;
                        case LineDashStyle.Dot:
                            pen.DashStyle = DashStyles.Dot;
                            break;
                    }

                }
            }

            Brush brush = null;

            if (Background != null)
            {
                brush = new SolidColorBrush(Background.Value);
            }

            // With both brush and pen null nothing visible is drawn, but the call is still made.
            drawingContext.DrawRectangle(
                brush,
                pen,
                Bounds);
        }


        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        public override void Offset(double xOffset, double yOffset)
        {
            bounds.Offset(xOffset, yOffset);
        }

    }
}
