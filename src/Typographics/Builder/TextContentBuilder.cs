/*
 * Measures a string with TextMetrics and turns it into a TextContent placed inside a bounding
 * rectangle. Each setter stores one field and returns the builder so calls can be chained, and
 * Build reads all the fields at once. For vertical text, alignment places the text along the
 * column (y) and lineAlignment places the column across the bounds (x); for horizontal text
 * alignment sets x and lineAlignment sets y. indent and lineSpacing have no setters here and
 * change the result only when indent is positive or lineSpacing is above 1.
 */
using System;
using System.Windows;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder
{
    internal class TextContentBuilder
    {
        /// <summary>
        /// Build requires text and font; bounds defaults to an empty rectangle at 0,0, and the
        /// flags default to horizontal and left-to-right.
        /// </summary>
        protected string text;
        protected FontElement font;
        protected Rect bounds;
        protected bool isVertical;
        protected bool isRightToLeft;

        /// <summary>
        /// indent is in font-size units; lineSpacing is a multiple of the font size, and values of
        /// 1 or less switch off the line-slot centring.
        /// </summary>
        protected double indent;
        protected double lineSpacing;
        protected ContentAlignment alignment;
        protected ContentAlignment lineAlignment;

        public virtual TextContentBuilder SetText(string text)
        {
            this.text = text;
            return this;
        }

        public virtual TextContentBuilder SetAlignment(ContentAlignment alignment)
        {
            this.alignment = alignment;
            return this;
        }

        public virtual TextContentBuilder SetLineAlignment(ContentAlignment lineAlignment)
        {
            this.lineAlignment = lineAlignment;
            return this;
        }

        public virtual TextContentBuilder SetFont(FontElement font)
        {
            this.font = font;
            return this;
        }

        public virtual TextContentBuilder SetVertical(bool isVertical)
        {
            this.isVertical = isVertical;
            return this;
        }

        public virtual TextContentBuilder SetRightToLeft(bool isRightToLeft)
        {
            this.isRightToLeft = isRightToLeft;
            return this;
        }

        public virtual TextContentBuilder SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        /// <summary>
        /// Throws when text or font is missing. Starting from the top-left of the bounds, two
        /// independent switches shift x and y, and then the location and measured metrics are
        /// stored; the text is neither clipped nor scaled to the bounds.
        /// </summary>
        public virtual TextContent Build()
        {
            if (this.text == null)
            {
                throw new Exception("The text was not initialized.");
            }
            if (this.font == null)
            {
                throw new Exception("The font was not initialized.");
            }
            double x = this.bounds.X;
            double y = this.bounds.Y;
            var face = this.font.GetTypeface();
            double pointSize = this.font.FontSize;
            TextMetrics textMetrics = TextMetrics.Create(
                this.text, face, pointSize, this.isVertical);
            double margin = 0;

            if (this.isVertical)
            {
                // Along the column, Near starts at the top plus the indent, scaled by font size
                // and the family's line spacing. Center centres the measured height, and Far ends
                // at the bottom minus the same indent.
                switch (this.alignment)
                {

                    case ContentAlignment.Near:
                        if (this.indent > 0)
                        {
                            y += this.indent * this.font.FontSize * face.FontFamily.LineSpacing;
                        }

                        break;


                    case ContentAlignment.Center:
                        y += (this.bounds.Height - textMetrics.Height) / 2.0;
                        break;

                    case ContentAlignment.Far:
                        y = this.bounds.Bottom - textMetrics.Height;                        
                        if (this.indent > 0)
                        {
                            y -= this.indent * this.font.FontSize * face.FontFamily.LineSpacing;
                        }
                        break;

                }
                // Across the columns, Near keeps the left edge, or puts the column against the
                // right edge for right-to-left. When lineSpacing is above 1, the column is centred
                // in a slot lineSpacing times the font size wide. Example: size 20, lineSpacing
                // 1.5 and width 20 give a margin of 5, so right-to-left x = right - 25. Far
                // mirrors this.
                switch (this.lineAlignment)
                {

                    case ContentAlignment.Near:
                        if (this.isRightToLeft)
                        {
                            x = this.bounds.Right - textMetrics.Width;
                        }
                        if (this.lineSpacing > 1)
                        {
                            margin = (this.lineSpacing * this.font.FontSize - textMetrics.Width) / 2.0;
                            if (this.isRightToLeft)
                            {
                                x -= margin;
                            }
                            else
                            {
                                x += margin;
                            }
                        }
                        break;


                    case ContentAlignment.Center:
                        x += (this.bounds.Width - textMetrics.Width) / 2.0;
                        break;

                    case ContentAlignment.Far:
                        if (this.lineSpacing > 1)
                        {
                            margin = (this.lineSpacing * this.font.FontSize - textMetrics.Width) / 2.0;
                        }
                        if (this.isRightToLeft)
                        {
                            x += margin;
                            break;
                        }
                        x = this.bounds.Right - textMetrics.Width - margin;
                        break;
                }
            }
            else
            {
                // Along a horizontal line, Near adds indent times font size to the left edge,
                // Center centres the width, and Far ends at the right edge minus the indent.
                switch (this.alignment)
                {

                    case ContentAlignment.Near:
                        if (this.indent > 0)
                        {
                            x += this.indent * this.font.FontSize;
                        }

                        break;

                    case ContentAlignment.Center:
                        x += (this.bounds.Width - textMetrics.Width) / 2.0;
                        break;


                    case ContentAlignment.Far:
                        x = this.bounds.Right - textMetrics.Width;
                        if (this.indent > 0)
                        {
                            x -= this.indent * this.font.FontSize;
                        }

                        break;


                }

                // Vertically, when lineSpacing is above 1, Near and Far are centred within a slot
                // of lineSpacing times the font's line height. Example: size 20, family spacing
                // 1.2, lineSpacing 2 and measured height 24 give (48 - 24) / 2 = 12 below the top.
                switch (this.lineAlignment)
                {

                    case ContentAlignment.Near:
                        if (this.lineSpacing > 1)
                        {
                            y += (this.lineSpacing * face.FontFamily.LineSpacing * this.font.FontSize - textMetrics.Height) / 2.0;
                        }
                        break;

                    case ContentAlignment.Center:
                        y += (this.bounds.Height - textMetrics.Height) / 2.0;
                        break;


                    case ContentAlignment.Far:
                        y = this.bounds.Bottom - textMetrics.Height;
                        if (this.lineSpacing > 1)
                        {
                            y -= (this.lineSpacing * face.FontFamily.LineSpacing * this.font.FontSize - textMetrics.Height) / 2.0;
                        }
                        break;

                }
            }            
            TextContent content = new TextContent();
            content.SetFont(this.font);
            content.SetLocation(new Point(x, y));
            content.SetTextMetrics(textMetrics);
            return content;
        }
    }
}
