/*
 * Draws one special glyph from a single fixed typeface against one edge of a rect. The glyph's em
 * size is the rect's width for top and bottom anchors, or its height for left and right anchors.
 * The constructor builds the FormattedText, then narrows the rect to the glyph's ink extent along
 * the axis at right angles to the anchored edge. It shifts that rect so the ink, not the line box,
 * meets the edge. Render draws top and bottom glyphs upright and side glyphs turned a quarter turn
 * counterclockwise, with a color brush attached only while drawing. GetOffset reports how far the
 * ink starts below the top of the line.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents a glyph content object.
    /// </summary>
    public class GlyphContent : Content
    {
        /// <summary>
        /// All instances share this one typeface, both for the FormattedText and for the glyph
        /// outline lookups.
        /// </summary>
        private static readonly Typeface typeface = new Typeface(new FontFamily("宗谱特符"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

        private Rect bounds;
        private char glyph;
        private Color color;
        private GlyphAnchor anchor;
        /// <summary>
        /// Created with a null brush; a color brush is attached only around a draw, and GetOffset
        /// also sets one.
        /// </summary>
        private FormattedText formattedText;

        public GlyphContent(Rect bounds, char glyph, Color color, GlyphAnchor anchor)
        {
            this.bounds = bounds;
            this.glyph = glyph;
            this.color = color;
            this.anchor = anchor;

            // Side glyphs are drawn turned, so Left and Right take their em size from the rect's
            // height and Top and Bottom from its width. Each case builds the FormattedText before
            // calling its SetAnchor method, because those methods measure it.
            switch (anchor)
            {
                case GlyphAnchor.Top:
                    this.formattedText = new FormattedText(this.glyph.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, bounds.Width, null);
                    SetAnchorTop(bounds);
                    break;
                case GlyphAnchor.Bottom:
                    this.formattedText = new FormattedText(this.glyph.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, bounds.Width, null);
                    SetAnchorBottom(bounds);
                    break;
                case GlyphAnchor.Left:
                    this.formattedText = new FormattedText(this.glyph.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, bounds.Height, null);
                    SetAnchorLeft(bounds);
                    break;
                case GlyphAnchor.Right:
                    this.formattedText = new FormattedText(this.glyph.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, bounds.Height, null);
                    SetAnchorRight(bounds);
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the glyph.
        /// </summary>
        public virtual char Glyph
        {
            get { return glyph; }
            set
            {
                glyph = value;
                // Picks the same side as the constructor. Bounds keep the ink adjustment made for
                // the glyph that was set at construction.
                var emSize = (anchor == GlyphAnchor.Top || anchor == GlyphAnchor.Bottom) ? bounds.Width : bounds.Height;
                this.formattedText = new FormattedText(this.glyph.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, emSize, null);
            }
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public virtual Color Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public virtual double Width
        {
            // Width and Height are the FormattedText's advance width and line height, not the ink
            // box held in Bounds.
            get { return this.formattedText.Width; }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public virtual double Height
        {
            get { return this.formattedText.Height; }
        }

        /// <summary>
        /// Gets the anchor.
        /// </summary>
        public virtual GlyphAnchor Anchor
        {
            get
            {
                return anchor;
            }
        }

        public virtual Rect Bounds
        {
            get { return this.bounds; }
        }

        protected virtual void SetAnchorTop(Rect bounds)
        {
            var ft = this.formattedText;
            // Height plus OverhangAfter reaches the bottom of the ink, and subtracting Extent
            // leaves the empty space above the ink. For example, Height 20, OverhangAfter -3 and
            // Extent 14 give d = 3, so Y 100 becomes 97 and the top of the ink sits at 100.
            var d = ft.Height + ft.OverhangAfter - ft.Extent;
            this.bounds = new Rect(bounds.X, bounds.Y - d, bounds.Width, ft.Extent);
        }

        protected virtual void SetAnchorLeft(Rect bounds)
        {
            var ft = this.formattedText;
            var d = ft.Height + ft.OverhangAfter - ft.Extent;
            // The same gap as for Top, taken along X because the glyph is drawn turned. The width
            // becomes the ink extent.
            this.bounds = new Rect(bounds.X - d, bounds.Y, ft.Extent, bounds.Height);
        }

        protected virtual void SetAnchorRight(Rect bounds)
        {
            var ft = this.formattedText;
            // Keeps the right edge and narrows the rect leftward to the ink extent; Right 50 with
            // Extent 14 gives X 36.
            this.bounds = new Rect(bounds.Right - ft.Extent, bounds.Y, ft.Extent, bounds.Height);
        }

        protected virtual void SetAnchorBottom(Rect bounds)
        {
            var ft = this.formattedText;

            // Without subtracting Extent, d runs from the top of the line to the bottom of the
            // ink, so the ink's bottom meets bounds.Bottom. Bottom 200, Height 20 and
            // OverhangAfter -3 give Y 183.
            var d = ft.Height + ft.OverhangAfter;
            this.bounds = new Rect(bounds.X, bounds.Bottom - d, bounds.Width, ft.Extent);
        }

        /// <summary>
        /// This returns the distance from the top of the line box to the top of the glyph outline,
        /// or 0 when the glyph typeface or the glyph is not found. It also leaves a brush set on
        /// the shared FormattedText.
        /// </summary>
        public virtual double GetOffset()
        {
            GlyphTypeface glyphTypeface = null;
            double extraHeight = 0;
            this.formattedText.SetForegroundBrush(new SolidColorBrush(color));

            ushort glyphIndex;
            if (typeface.TryGetGlyphTypeface(out glyphTypeface) && glyphTypeface.CharacterToGlyphMap.TryGetValue(glyph, out glyphIndex))
            {
                // Uses the constructor's em-size rule, so the outline is measured at the drawn
                // size.
                var emSize = (anchor == GlyphAnchor.Top || anchor == GlyphAnchor.Bottom) ? bounds.Width : bounds.Height;
                var outline = glyphTypeface.GetGlyphOutline(glyphIndex, emSize, emSize).Bounds;
                // The outline is measured from the baseline, so its Top is negative above it.
                // Adding Baseline turns that into a distance from the top of the line.
                extraHeight = outline.Top + this.formattedText.Baseline;
            }

            return extraHeight;
        }

        /// <summary>
        /// Renders the content using the specified renderer.
        /// </summary>
        /// <param name="renderer"></param>
        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }

        /// <summary>
        /// Renders the content.
        /// </summary>
        /// <param name="drawingContext"></param>
        public override void Render(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }

            GlyphTypeface glyphTypeface = null;
            double extraHeight = 0;

            // The brush is attached only for this draw and cleared at the end.
            this.formattedText.SetForegroundBrush(new SolidColorBrush(color));

            ushort glyphIndex;
            if (typeface.TryGetGlyphTypeface(out glyphTypeface) && glyphTypeface.CharacterToGlyphMap.TryGetValue(glyph, out glyphIndex))
            {
                var outline = glyphTypeface.GetGlyphOutline(glyphIndex, bounds.Height, bounds.Height).Bounds;
                extraHeight = outline.Top + this.formattedText.Baseline;
            }

            switch (this.anchor)
            {
                case GlyphAnchor.Top:
                    // Top and Bottom glyphs draw upright at the adjusted location, whose Y already
                    // includes the gap worked out by their SetAnchor method.
                    drawingContext.DrawText(this.formattedText, this.Bounds.Location);
                    break;
                case GlyphAnchor.Left:
                    var x = this.bounds.X;
                    // Turning -90 degrees makes the glyph read upward, so the pivot sits one
                    // advance width below the top. The line box then grows to the right from x.
                    drawingContext.PushTransform(new TranslateTransform(x, this.bounds.Y + this.formattedText.Width));
                    drawingContext.PushTransform(new RotateTransform(-90));
                    drawingContext.DrawText(this.formattedText, new Point(0, 0));
                    drawingContext.Pop();
                    drawingContext.Pop();
                    break;
                case GlyphAnchor.Right:
                    // Right applies the same ink correction as Left so the ink lines up
                    // with the right edge that was kept.
                    x = this.bounds.X - (this.formattedText.Height + this.formattedText.OverhangAfter - this.formattedText.Extent);
                    var y = this.bounds.Top;
                    drawingContext.PushTransform(new TranslateTransform(x, y + this.formattedText.Width));
                    drawingContext.PushTransform(new RotateTransform(-90));
                    drawingContext.DrawText(this.formattedText, new Point(0, 0));
                    drawingContext.Pop();
                    drawingContext.Pop();

                    break;
                case GlyphAnchor.Bottom:
                    drawingContext.DrawText(this.formattedText, this.Bounds.Location);
                    break;
            }

            this.formattedText.SetForegroundBrush(null);
        }

        /// <summary>
        /// Offsets the rect of the current glyph content.
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        public override void Offset(double xOffset, double yOffset)
        {
            // Moves only the stored ink rect; the FormattedText and its em size stay the same.
            this.bounds.Offset(xOffset, yOffset);
        }
    }
}
