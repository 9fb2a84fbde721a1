/*
 * Wraps one FormattedText placed at a point and draws it either upright or turned 90 degrees
 * clockwise about that point. The brush is passed in at render time, so TextMetrics and the text
 * content classes can share one brush across many blocks.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents a block.
    /// </summary>
    public class Block
    {
        private readonly FormattedText formattedText;

        internal Block(FormattedText formattedText, Point location, bool isRotated = false)
        {
            this.formattedText = formattedText;
            this.Location = location;
            this.IsRotated = isRotated;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public virtual string Text
        {
            get { return this.formattedText.Text; }
        }

        public Point Location { get; }

        public bool IsRotated { get;  }

        internal void Render(DrawingContext dc, Brush brush)
        {
            // The brush is set only for this draw and cleared afterwards, so the FormattedText
            // keeps no color between calls.
            this.formattedText.SetForegroundBrush(brush);

            if (this.IsRotated == false)
            {
                dc.DrawText(this.formattedText, this.Location);
            }
            else
            {
                // For a rotated block, Location is the pivot: the text runs downward from it and
                // its line box reaches to the left.
                dc.PushTransform(new TranslateTransform(this.Location.X, this.Location.Y));
                dc.PushTransform(new RotateTransform(90));
                dc.DrawText(this.formattedText, new Point(0, 0));
                dc.Pop();
                dc.Pop();
            }

            this.formattedText.SetForegroundBrush(null);
        }
    }
}
