/*
 * Builds a TextContent that stretches its text to fill the bounds along the reading direction.
 * Position follows the base builder's lineAlignment rules, but alignment along the line is not
 * read. Instead, indent always shifts the start, and a scale factor takes the place of near,
 * center or far placement. Text and font must be set before Build.
 */
using System;
using System.Windows;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder
{
    internal class StretchedTextContentBuilder : TextContentBuilder
    {
        public override TextContent Build()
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

            // For vertical text, indent moves the start down by font size times the family's line
            // spacing. lineAlignment then places the column across the bounds, centring it within
            // a line slot when lineSpacing is above 1. Example: lineSpacing 1.5, size 20 and
            // column width 20 give a margin of (30 - 20) / 2 = 5.
            if (this.isVertical)
            {
                if (this.indent > 0)
                {
                    y += this.indent * this.font.FontSize * face.FontFamily.LineSpacing;
                }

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
                // For horizontal text, indent moves the start right in font-size units, and
                // lineAlignment places the line vertically.
                if (this.indent > 0)
                {
                    x += this.indent * this.font.FontSize;
                }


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

            var scaleX = 1.0;
            var scaleY = 1.0;

            // Only the reading-direction axis is scaled: the bounds length minus any positive
            // indent, divided by the measured length. Example: height 200, indent 0 and text
            // height 100 give scaleY 2; text longer than the bounds gives a factor below 1.
            if (this.isVertical)
            {
                scaleY = (this.bounds.Height - Math.Max(this.indent, 0)) / textMetrics.Height;
            }
            else
            {
                scaleX = (this.bounds.Width - Math.Max(this.indent, 0)) / textMetrics.Width;
            }

            // The unscaled metrics are stored together with the scale factors.
            StretchedTextContent content = new StretchedTextContent();
            content.SetFont(this.font);
            content.SetLocation(new Point(x, y));
            content.SetTextMetrics(textMetrics);
            content.SetScaleX(scaleX);
            content.SetScaleY(scaleY);
            return content;
        }
    }
}
