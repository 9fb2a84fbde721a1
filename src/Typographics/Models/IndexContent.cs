/*
 * Holds a numbered index mark inside a rectangle and draws it with WPF text. The mark is an
 * optional glyph from its IndexElement followed by the number. Setters return the instance, so a
 * mark is configured by chaining. SetElement must run before Render, GetLocation or Glyph, since
 * each of them reads the element. Render(DrawingContext) and GetLocation share one placement rule:
 * centered across the bounds width, or at the bounds corner when alignment is near.
 */
using System;
using System.Windows;
using System.Windows.Media;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class IndexContent : Content
    {


        #region Backing fields

        protected Rect bounds;
        protected IndexElement element;
        protected int? number;
        protected bool isVertical;
        #endregion


        /// <summary>
        /// Sits outside the backing-fields region but is set the same way, through
        /// SetAlignmentNear; false means the text is centered.
        /// </summary>
        bool isAlignmentNear;

        public virtual IndexContent SetElement(IndexElement element)
        {
            this.element = element ?? throw new ArgumentNullException(nameof(element));
            return this;
        }

        public virtual bool IsAlignmentNear
        {
            get { return isAlignmentNear; }
        }

        public virtual Rect Bounds => bounds;
        public virtual IndexElement Element { get => element; }

        public virtual IndexContent SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual bool IsVertical => isVertical;

        public virtual IndexContent SetVertical(bool isVertical)
        {
            this.isVertical = isVertical;
            return this;
        }

        public virtual int? Number => number;

        public virtual IndexContent SetNumber(int number)
        {
            this.number = number;
            return this;
        }

        public virtual IndexContent SetAlignmentNear(bool isAlignmentNear)
        {
            this.isAlignmentNear = isAlignmentNear;

            return this;
        }

        public virtual char? Glyph
        {
            get
            {
                return element.Glyph;
            }
        }

        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        /// <summary>
        /// Builds the text from the element's typeface, font size and foreground. When number is
        /// null its ToString gives an empty string, so only the glyph, if there is one, remains.
        /// </summary>
        protected virtual FormattedText CreateFormattedText()
        {
            var e = this.element;
            var typeface = e.GetTypeface();
            var brush = new SolidColorBrush(e.Foreground);
            string text = this.number.ToString();

            if (element.Glyph.HasValue)
            {
                text = element.Glyph.ToString() + text;
            }

            return new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                e.FontSize,
                brush);
        }


        /// <summary>
        /// Mirrors the placement in Render without drawing anything. For example, bounds X 10,
        /// bounds width 40 and text width 12 give X 10 + (40 - 12) / 2 = 24, with Y left at the
        /// bounds top.
        /// </summary>
        public virtual Point GetLocation()
        {
            FormattedText textElement = CreateFormattedText();

            if (!isAlignmentNear)
            {
                return new Point(
                    bounds.X + (bounds.Width - textElement.Width) / 2,
                    bounds.Y);
            }
            else
            {
                return bounds.Location;
            }
        }

        public override void Render(DrawingContext drawingContext)
        {
            // A mark without a number draws nothing, even if the element has a glyph.
            if (!number.HasValue)
            {
                return;
            }

            // Nothing is drawn on this path for a vertical mark.
            if (!isVertical)
            {
                var textElement = CreateFormattedText();

                if (!isAlignmentNear)
                {
                    var x = bounds.X + (bounds.Width - textElement.Width) / 2;
                    drawingContext.DrawText(
                        textElement,
                        new Point(x, bounds.Y));
                }
                else
                {
                    drawingContext.DrawText(
                        textElement,
                        bounds.Location);
                }
            }

        }

        /// <summary>
        /// Bounds is a struct field, so Offset moves the stored rectangle in place.
        /// </summary>
        public override void Offset(double xOffset, double yOffset)
        {
            bounds.Offset(xOffset, yOffset);
        }

    }
}
