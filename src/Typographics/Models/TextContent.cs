/*
 * A positioned piece of text ready to draw: text, font, location, size and orientation, set
 * through fluent Set methods that return the same instance for chaining. Size, and usually text
 * and orientation, come from a TextMetrics passed to SetTextMetrics. When metrics are present
 * Render draws them, and otherwise it uses TextRenderer with the raw text, font and location. A
 * font must be set before rendering or reading FontFamily, FontSize or Forground, since these read
 * the font field without a null check.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Models;

namespace LorneTro.Typographics.Models
{
    public class TextContent : Content
    {
        private TextMetrics textMetrics;
        private string text;
        private Point location;
        private FontElement font;
        private bool isVertical;
        private Size size;

        public virtual TextMetrics TextMetrics
        {
            get { return textMetrics; }
        }

        /// <summary>
        /// Null clears the metrics but keeps the text, orientation and size copied earlier, while
        /// non-null overwrites all three from the metrics.
        /// </summary>
        public virtual TextContent SetTextMetrics(TextMetrics textMetrics)
        {
            this.textMetrics = textMetrics;
            if ( textMetrics != null )
            {
                this.text = textMetrics.Text;
                this.isVertical = textMetrics.IsVertical;
                // Size is set only here, so without metrics Bounds has zero width and height.
                this.size = new Size(textMetrics.Width, textMetrics.Height);
            }

            return this;
        }

        /// <summary>
        /// When metrics are set, Render draws from them, so text set here afterwards does not
        /// appear in the drawing, and the size is not recalculated.
        /// </summary>
        public virtual TextContent SetText(string text)
        {
            if ( text == null )
                throw new ArgumentNullException("message", "text");

            this.text = text;

            return this;
        }

        public virtual Point Location
        {
            get { return location; }
        }

        public virtual Size Size
        {
            get { return size; }
        }

        public virtual bool IsVertical
        {
            get { return isVertical; }
        }

        public virtual FontElement Font
        {
            get { return font; }
        }

        public virtual TextContent SetFont(FontElement font)
        {
            this.font = font ?? throw new ArgumentNullException("font");

            return this;
        }

        public virtual TextContent SetLocation(Point location)
        {
            this.location = location;

            return this;
        }

        public virtual TextContent SetVertical(bool isVertical)
        {
            this.isVertical = isVertical;

            return this;
        }

        public virtual Rect Bounds
        {
            get { return new Rect(location, size); }
        }

        public virtual string FontFamily
        {
            get { return font.FontFamily; }
        }

        public virtual double FontSize
        {
            get { return font.FontSize; }
        }

        public virtual Color Forground
        {
            get { return font.Foreground; }
        }

        public virtual string Text
        {
            get { return text; }
        }

        public override void Render(DrawingContext dc)
        {
            if ( textMetrics != null )
            {
                var brush = new SolidColorBrush(font.Foreground);
                // The location is applied as a transform pushed before the metrics draw and popped
                // right after, so later drawing on dc is not shifted.
                dc.PushTransform(new TranslateTransform(location.X, location.Y));
                textMetrics.Render(dc, brush);
                dc.Pop();
                brush.Freeze();
            }
            else
            {
                TextRenderer.Render(dc, text, font, location, isVertical);
            }
        }

        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        public override void Offset(double xOffset, double yOffset)
        {
            // location is a Point struct field, so Offset changes it in place; calling it through
            // the Location property would change only a copy.
            location.Offset(xOffset, yOffset);
        }
    }
}
