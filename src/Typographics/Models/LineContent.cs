/*
 * Describes a straight line between two points, with a pen thickness, color and dash style, and
 * draws it with WPF. SetElement copies the pen settings from a LineElement. The endpoints come
 * from SetX1 and SetX2, so both kinds of call are needed before Render. Offset shifts both
 * endpoints, which lets the page move the line together with its other contents.
 */
using System;
using System.Windows;
using System.Windows.Media;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class LineContent : Content
    {

        #region Backing members

        protected double thickness;
        protected Color color;
        protected LineDashStyle dashStyle;
        protected Point x1;
        protected Point x2;
        #endregion

        public virtual double Thickness => thickness;

        public virtual LineContent SetThickness(double thickness)
        {
            this.thickness = thickness;
            return this;
        }

        public virtual Color Color => color;

        public virtual LineContent SetColor(Color color)
        {
            this.color = color;
            return this;
        }

        public virtual LineDashStyle DashStyle => dashStyle;

        public virtual LineContent SetDashStyle(LineDashStyle dashStyle)
        {
            this.dashStyle = dashStyle;
            return this;
        }

        public virtual Point X1 => x1;

        public virtual LineContent SetX1(Point x1)
        {
            this.x1 = x1;
            return this;
        }

        public virtual Point X2 => x2;

        public virtual LineContent SetX2(Point x2)
        {
            this.x2 = x2;
            return this;
        }


        /// <summary>
        /// Copies value-type settings out of the element, so later changes to the element do not
        /// reach this line.
        /// </summary>
        public virtual LineContent SetElement(LineElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            thickness = element.Thickness;
            dashStyle = element.DashStyle;
            color = element.Color;

            return this;
        }

        /// <summary>
        /// Builds a new pen on every call from the current fields. Solid, and any value not listed
        /// in the switch, leave the pen with its default solid dash style.
        /// </summary>
        public override void Render(DrawingContext drawingContext)
        {

            var pen = new Pen(new SolidColorBrush(color), thickness);

            switch (DashStyle)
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

            drawingContext.DrawLine(pen, X1, X2);
        }

        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        /// <summary>
        /// The endpoints are offset through the fields rather than the X1 and X2 properties. Point
        /// is a struct, so offsetting a property's returned copy would leave the stored point
        /// unchanged.
        /// </summary>
        public override void Offset(double xOffset, double yOffset)
        {
            x1.Offset(xOffset, yOffset);
            x2.Offset(xOffset, yOffset);
        }

    }
}
