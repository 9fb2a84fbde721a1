/*
 * Lays a string out at the origin, either as one horizontal block or as a vertical column of
 * per-character blocks, and records the resulting width and height. Create is the only path that
 * sets the text, size and orientation. Add only appends a block and leaves those values unchanged.
 * Render draws every block with a brush supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents the metrics of the text.
    /// </summary>
    public class TextMetrics
    {
        private readonly List<Block> items = new List<Block>();
        private string text;
        private double width;
        private double height;
        private bool isVertical;

        /// <summary>
        /// Gets the text content.
        /// </summary>
        public virtual string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Creates a text metrics using the specified values, such as text, typeface, etc.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="typeface"></param>
        /// <param name="fontSize"></param>
        /// <param name="isVertical"></param>
        /// <returns></returns>
        public static TextMetrics Create(string text, Typeface typeface, double fontSize, bool isVertical = false)
        {
            if (typeface == null)
            {
                throw new ArgumentNullException("typeface");
            }

            var location = new Point(0, 0);
            var y = location.Y;

            var textContent = text;
            var textMetrics = new TextMetrics();

            // The text is checked after the typeface, so when both are null the typeface is the
            // one reported.
            textMetrics.text = text ?? throw new ArgumentNullException("text");
            textMetrics.isVertical = isVertical;

            if (isVertical)
            {
                // Whitespace gets no block and moves down half a line: font size 20 with
                // LineSpacing 1.2 gives a step of 12.
                var space = fontSize * typeface.FontFamily.LineSpacing / 2;

                foreach (var c in textContent)
                {
                    if (char.IsWhiteSpace(c))
                    {
                        y += space;
                        continue;
                    }

                    var ft = new FormattedText(c.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, null);

                    if (c.IsRotateRequired() == false)
                    {
                        var word = new Block(ft, new Point(location.X, y));

                        textMetrics.Add(word);
                        // Upright characters move down by their line height; AbstractTextContent
                        // instead moves to the bottom of the ink.
                        y += ft.Height;
                    }
                    else
                    {
                        // Rotated characters sit one line height to the right of the column start,
                        // because the 90-degree turn swings them left. They move down by their
                        // width including trailing whitespace.
                        var word = new Block(ft, new Point(location.X + ft.Height, y), true);

                        textMetrics.Add(word);
                        y += ft.WidthIncludingTrailingWhitespace;
                    }
                }

                // A vertical column is reported as one font size wide and as tall as the summed
                // steps, so empty text has height 0.
                textMetrics.width = fontSize;
                textMetrics.height = y;
            }
            else
            {
                // Horizontal text is a single block for the whole string at the origin, sized by
                // its full advance width and its line height.
                var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, null);
                textMetrics.Add(new Block(ft, new Point(0, 0)));

                textMetrics.width = ft.WidthIncludingTrailingWhitespace;
                textMetrics.height = ft.Height;
            }

            return textMetrics;
        }

        internal void Render(DrawingContext dc, Brush brush)
        {
            // Blocks are drawn in the order they were added, all with the same brush.
            foreach (var item in this.items)
            {
                item.Render(dc, brush);
            }
        }

        public virtual void Add(Block word)
        {
            this.items.Add(word);
        }

        public virtual bool IsVertical
        {
            get { return this.isVertical; }
        }

        public virtual double Width
        {
            get { return this.width; }
        }

        public virtual double Height
        {
            get { return this.height; }
        }
    }
}
