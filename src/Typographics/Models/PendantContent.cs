/*
 * Draws a single ornamental glyph in a fixed library font, with its own color and size. SetElement
 * picks the glyph and builds a FormattedText once. AlignTopCenter uses that text's metrics to
 * place the glyph, and Render draws it. Calling AlignTopCenter or Render before SetElement throws.
 */
using System;
using System.Windows;
using System.Windows.Media;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Models
{
    public class PendantContent : Content
    {

        #region Backing members
        static readonly Typeface typeface;

        Rect bounds;
        char glyph;
        Color color;

        double size;

        FormattedText fomattedText;
        #endregion

        static PendantContent()
        {
            typeface = new Typeface(FontUtility.LorneTroFont,
                            FontStyles.Normal,
                            FontWeights.Normal,
                            FontStretches.Normal);
        }

        public virtual double Size => size;

        public virtual PendantContent SetElement(PendantElement element, char? glyph = null)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            // An explicit glyph wins. Otherwise the element's Glyph must have a value, because
            // Nullable.Value throws InvalidOperationException when it has none.
            this.glyph = glyph ?? element.Glyph.Value;

            this.size = element.Size;

            this.color = element.Color;

            // Created without a brush; Render attaches the color only for the duration of each
            // draw.
            this.fomattedText = new FormattedText(this.glyph.ToString(),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        size, null);

            return this;
        }

        public virtual PendantContent AlignTopCenter(Rect rect)
        {
            var fomattedText = this.fomattedText;

            if (fomattedText == null)
            {
                throw new Exception("The element is not initialized.");
            }

            // Gives the distance from the layout top down to the top of the ink: line height plus
            // the bottom overhang is the ink bottom, and subtracting the extent gives the ink top.
            // With Height 20, OverhangAfter -4 and Extent 12, y is 4, so the ink top lands on
            // rect.Top.
            var y = fomattedText.Height + fomattedText.OverhangAfter - fomattedText.Extent;

            var width = fomattedText.Width;
            var offsetX = (rect.Width - width) / 2;

            // Centers the glyph horizontally: rect width 50 and text width 10 put the left edge 20
            // in. The height is the ink extent, not the line height.
            bounds = new Rect(rect.Left + offsetX, rect.Top - y, width, fomattedText.Extent);

            return this;
        }

        public override void Offset(double xOffset, double yOffset)
        {
            bounds.Offset(xOffset, yOffset);
        }

        public virtual char Glyph => glyph;

        public virtual Color Color => color;

        public virtual Rect Bounds => bounds;


        public override void Render(DrawingContext drawingContext)
        {

            if (drawingContext == null)
            {
                throw new ArgumentNullException(nameof(drawingContext));
            }

            var fomattedText = this.fomattedText;

            if (fomattedText == null)
            {
                throw new Exception("The element is not initialized.");
            }

            var brush = new SolidColorBrush(color);
            fomattedText.SetForegroundBrush(brush);

            drawingContext.DrawText(fomattedText, bounds.Location);

            brush.Freeze();
            fomattedText.SetForegroundBrush(null);
        }

        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

    }
}
