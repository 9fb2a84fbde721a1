/*
 * Holds a block of already positioned text lines in one font and draws each line at its own X and
 * Y. In vertical mode a line goes through TextRenderer; in horizontal mode it becomes a WPF
 * FormattedText. Lines are appended through AddLines. SetFont must run before Render, because the
 * brush and typeface come from the font. Bounds and Offset walk the same line list, so the box
 * follows the lines whenever they are moved.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class MultilineTextContent : Content
    {


        #region Backing members

        protected FontElement font;
        protected List<TextLine> lines = new List<TextLine>();
        protected bool isDirectionVertical;

        #endregion

        public virtual FontElement Font { get => font; }

        /// <summary>
        /// Computed on every read as the union of each line's rectangle. With no lines it stays
        /// Rect.Empty; a union with Empty yields the other rectangle.
        /// </summary>
        public virtual Rect Bounds
        {
            get
            {
                var rect = Rect.Empty;
                foreach (var line in lines)
                {
                    rect.Union(new Rect(line.X, line.Y, line.Width, line.Height));
                }
                return rect;
            }
        }

        public override void Offset(double xOffset, double yOffset)
        {
            foreach (var line in lines)
            {
                line.Offset(xOffset, yOffset);
            }
        }

        /// <summary>
        /// Appends rather than replaces, so calling it twice keeps both sets of lines, in order.
        /// </summary>
        public virtual MultilineTextContent AddLines(IEnumerable<TextLine> lines)
        {
            if (lines == null) throw new ArgumentNullException(nameof(lines));

            this.lines.AddRange(lines);
            return this;
        }

        public virtual MultilineTextContent SetDirectionVertical(bool isDirectionVertical)
        {
            this.isDirectionVertical = isDirectionVertical;
            return this;
        }

        public virtual MultilineTextContent SetFont(FontElement font)
        {
            this.font = font??throw new ArgumentNullException(nameof(font));

            return this;
        }

        public virtual bool IsDirectionVertical => isDirectionVertical;

        public virtual IEnumerable<TextLine> TextLines => lines;

        public override void Render(DrawingContext drawingContext)
        {

            if (drawingContext == null) throw new ArgumentNullException(nameof(drawingContext));

            var brush = new SolidColorBrush(font.Foreground);

            var typeface = font.GetTypeface();

            foreach (var line in lines)
            {
                // The direction flag applies to every line. Vertical lines go to TextRenderer with
                // its last argument true and do not use the brush or typeface made above.
                if (isDirectionVertical)
                {
                    TextRenderer.Render(drawingContext, line.Text, font, new Point(line.X, line.Y), true);
                }
                else 
                {
                    var textElement = new FormattedText(
                    line.Text,
                        System.Globalization.CultureInfo.CurrentUICulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        font.FontSize,
                        brush
                    );

                    drawingContext.DrawText(
                        textElement,
                        new Point(line.X, line.Y));
                    
                }
            }

            brush.Freeze();
        }

        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }
    }
}
