using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents an text content with specified scale.
    /// </summary>
    public class StretchedTextContent : TextContent
    {
        /// <summary>
        /// Initializes an instance of StretchedTextContent.
        /// </summary>
        public StretchedTextContent()
        {
        }

        /// <summary>
        /// Gets the scale x.
        /// </summary>
        public virtual double ScaleX
        {
            get { return this.scaleX; }
        }
 
        /// <summary>
        /// Gets the scale y.
        /// </summary>
        public virtual double ScaleY
        {
            get { return this.scaleY; }
        }

        /// <summary>
        /// Sets the scaleX.
        /// </summary>
        /// <param name="scaleX"></param>
        /// <returns></returns>
        public virtual StretchedTextContent SetScaleX(double scaleX)
        {
            this.scaleX = scaleX;
            return this;
        }

        /// <summary>
        /// Sets the scaleY.
        /// </summary>
        /// <param name="scaleY"></param>
        /// <returns></returns>
        public virtual StretchedTextContent SetScaleY(double scaleY)
        {
            this.scaleY = scaleY;
            return this;
        }

        /// <summary>
        /// Renders the content using the specified graphics.
        /// </summary>
        /// <param name="drawingContext"></param>
        public override void Render(DrawingContext drawingContext)
        {
            // Translate first and then scale, so Location is not scaled but the laid-out text from
            // origin (0,0) is. For example, ScaleX 0.5 halves glyph widths and leaves the start
            // point where it is.
            if (this.TextMetrics == null)
            {
                base.Render(drawingContext);
                return;
            }

            drawingContext.PushTransform(new TranslateTransform(this.Location.X, this.Location.Y));
            drawingContext.PushTransform(new ScaleTransform(this.scaleX, this.scaleY));

            var brush = new SolidColorBrush(this.Font.Foreground);

            this.TextMetrics.Render(drawingContext, brush);
            brush.Freeze();

            drawingContext.Pop();
            drawingContext.Pop();
        }

        /// <summary>
        /// Renders the current content using the specified renderer.
        /// </summary>
        /// <param name="renderer"></param>
        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        /// <summary>
        /// Offsets the text content.
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        public override void Offset(double xOffset, double yOffset)
        {
            // Location returns a copy of the Point struct, so the base moves the stored field.
            base.Offset(xOffset, yOffset);
        }

        /// <summary>
        /// Both scales default to 1, which draws the text unstretched.
        /// </summary>
        protected double scaleX = 1;
        protected double scaleY = 1;
    }
}
