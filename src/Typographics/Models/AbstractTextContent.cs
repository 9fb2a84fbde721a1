/*
 * Builds and draws text content as a column of single-character blocks, all drawn with one brush
 * made from the content's color. Subclasses supply the text, typeface, size, color and the blocks
 * that Render walks through. CreateTextMetrics is a helper they can use to build those blocks
 * downward from a starting point.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents an abstract text content object.
    /// </summary>
    abstract class AbstractTextContent
    {
        protected abstract double FontSize { get; }

        protected abstract Color Color { get; }

        protected abstract IEnumerable<Block> Words { get; }

        public abstract string Text { get; }

        public abstract Typeface Typeface { get; }

        protected virtual TextMetrics CreateTextMetrics(Point location)
        {
            var y = location.Y;

            var text = this.Text;
            var textMetrics = new TextMetrics();

            foreach (var c in text)
            {
                var ft = new FormattedText(c.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.Typeface, this.FontSize, null);

                if (c.IsRotateRequired() == false)
                {
                    var word = new Block(ft, new Point(location.X, y));

                    textMetrics.Add(word);
                    // Upright characters move down by line height plus OverhangAfter, so each step
                    // ends at the bottom of that character's ink.
                    y += ft.Height + ft.OverhangAfter;
                }
                else
                {
                    // A rotated character sits one line height to the right, because the block's
                    // 90-degree turn swings the text back to the left. The next character then
                    // starts one advance width lower.
                    var word = new Block(ft, new Point(location.X + ft.Height, y), true);

                    textMetrics.Add(word);
                    y += ft.Width;
                }
            }

            return textMetrics;
        }

        public virtual void Render(DrawingContext dc)
        {
            var brush = new SolidColorBrush(this.Color);

            foreach (var block in this.Words)
            {
                block.Render(dc, brush);
            }

            brush.Freeze();
        }
    }
}
