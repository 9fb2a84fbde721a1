/*
 * Draws a numeric index marker at a rect relative to its owner, either upright or turned 90
 * degrees, with the element's glyph placed before the number when it has one. Callers configure it
 * through chained Set methods, each returning the same instance. SetElement supplies the font,
 * color, anchor and glyph that the other members read. GetBounds and Render build the same string
 * and ask TextRenderer for its box, so the measured position and the drawn position match.
 * Rendering can also be handed to an IContentRenderer.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Gets the anchorable content.
    /// </summary>
    public class AnchorableIndexContent : Content
    {
        protected Rect relativeRect;
        protected IndexElement element;
        protected int? number;
        protected bool isVertical;

        /// <summary>
        /// Sets anchorable index.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public virtual AnchorableIndexContent SetElement(IndexElement element)
        {
            // Rejects null, and returns this instance so the other Set calls can follow in the
            // same chain.
            this.element = element ?? throw new ArgumentNullException("element");
            return this;
        }

        /// <summary>
        /// Gets the anchor.
        /// </summary>
        public virtual ContentAnchor Anchor
        {
            // Anchor, Glyph, GetBounds and Render all read element, so SetElement must be called
            // before any of them.
            get { return this.element.Anchor; }
        }

        public virtual Rect RelativeRect
        {
            get { return this.relativeRect; }
        }

        public virtual IndexElement Element
        {
            get { return this.element; }
        }

        public virtual AnchorableIndexContent SetRelativeRect(Rect rect)
        {
            this.relativeRect = rect;
            return this;
        }

        public virtual bool IsVertical
        {
            get { return this.isVertical; }
        }

        public virtual AnchorableIndexContent SetVertical(bool isVertical)
        {
            this.isVertical = isVertical;
            return this;
        }

        public virtual int? Number
        {
            get { return this.number; }
        }

        /// <summary>
        /// Number stays null until this is called, and Render draws nothing while it is null.
        /// </summary>
        public virtual AnchorableIndexContent SetNumber(int number)
        {
            this.number = number;
            return this;
        }

        public virtual char? Glyph
        {
            get => this.element.Glyph;
        }

        public virtual Size Size { get; internal set; }

        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        public virtual Rect GetBounds()
        {
            // With no number the text is empty, since a null int? formats as an empty string. A
            // glyph, when set, goes in front, so glyph '*' and number 12 give "*12".
            var text = this.number.ToString();

            if (this.element.Glyph.HasValue)
            {
                text = this.element.Glyph.ToString() + text;
            }

            var element = this.element;

            // Passes the same text, rect, element, anchor and orientation that Render passes, so
            // the reported bounds match where the text is drawn.
            return TextRenderer.GetBounds(text, this.relativeRect, element, this.element.Anchor, this.isVertical);
        }

        public override void Render(DrawingContext drawingContext)
        {
            if (this.number.HasValue == false)
            {
                return;
            }

            var text = this.number.ToString();

            if (this.element.Glyph.HasValue)
            {
                text = this.element.Glyph.ToString() + text;
            }

            var element = this.element;

            // The bounds decide where the text lands: vertical text pivots at their top-right
            // corner, and horizontal text starts at their top-left corner.
            var bounds = TextRenderer.GetBounds(text, this.relativeRect, element, element.Anchor, this.isVertical);
            var brush = new SolidColorBrush(element.Foreground);

            var fontFamily = FontUtility.LorneTroFont;
            var fontStyle = element.IsItalic ? FontStyles.Italic : FontStyles.Normal;
            var fontWeight = element.IsBold ? FontWeights.Bold : FontWeights.Normal;


            var typeface = new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal);
            var formattedText = new FormattedText(this.element.Glyph.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, element.FontSize, brush);

            if (this.isVertical)
            {
                // Vertical markers use the element's own font family, while horizontal ones use
                // the LorneTro font.
                typeface = new Typeface(new FontFamily(element.FontFamily), fontStyle, fontWeight, FontStretches.Normal);
                formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, element.FontSize, brush);

                // Moving to the right edge and then turning 90 degrees makes the text read
                // downward, with its line box reaching back left toward bounds.X.
                drawingContext.PushTransform(new TranslateTransform(bounds.X + bounds.Width, bounds.Y));
                drawingContext.PushTransform(new RotateTransform(90));
                drawingContext.DrawText(formattedText, new Point(0, 0));
                drawingContext.Pop();
                drawingContext.Pop();
            }
            else
            {
                typeface = new Typeface(FontUtility.LorneTroFont, fontStyle, fontWeight, FontStretches.Normal);
                formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, element.FontSize, brush);
                drawingContext.DrawText(formattedText, bounds.Location);
            }
        }

        public override void Offset(double xOffset, double yOffset)
        {
            // Only the relative rect moves; Size and the element stay as they are.
            this.relativeRect.Offset(xOffset, yOffset);
        }
    }
}
