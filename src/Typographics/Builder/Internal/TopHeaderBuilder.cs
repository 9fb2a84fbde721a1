/*
 * Draws a header strip at one side of the given bounds and fills it with stacked columns of
 * backgrounds, borders, glyphs and text. Init carves the strip off the bounds, keeps the rest as
 * BodyRect and switches bounds to the strip so the base border is drawn around the header. Build
 * lets the base class draw that border first, then BuildColumns appends the columns to the same
 * contents list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Elements;
using System.Windows.Media;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class TopHeaderBuilder : BorderBuilder
    {
        protected HeaderElement header;
        protected Rect bodyRect;
        protected bool isHeaderInLeft;
        protected bool isDirectionVertical;

        protected override BorderElement GetElement() => header.Border;

        /// <summary>
        /// The strip is header.Size wide, taken from the left edge when isHeaderInLeft is set and
        /// from the right edge otherwise; the body loses the size plus the header margin. Example:
        /// bounds at X 0 with width 500, size 40 and margin 10 on the right give a strip from 460
        /// to 500 and a body from 0 to 450.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            var header = this.header;

            var headerSize = header.Size;
            var headerMargin = header.Margin;
            var headerTotalSize = headerSize + headerMargin;

            Rect rect;
            if (isHeaderInLeft)
            {
                rect = new Rect(bounds.X, bounds.Y, headerSize, bounds.Height);
                bounds.X += headerTotalSize;
                bounds.Width -= headerTotalSize;
            }
            else
            {
                rect = new Rect(bounds.Right - headerSize, bounds.Y, headerSize, bounds.Height);
                bounds.Width -= headerTotalSize;
            }

            //shift the body rect
            bodyRect = bounds;
            bounds = rect;
        }

        public virtual Rect BodyRect => bodyRect;

        public virtual TopHeaderBuilder SetHeader(HeaderElement header)
        {
            this.header = header ?? throw new ArgumentNullException("header");
            return this;
        }

        public virtual TopHeaderBuilder SetDirectionVertical(bool isDirectionVertical)
        {
            this.isDirectionVertical = isDirectionVertical;
            return this;
        }

        public override IList<IContent> Build()
        {
            base.Build();

            BuildColumns();

            return contents;
        }

        /// <summary>
        /// Stacks the columns top to bottom inside bounds; x tracks the vertical position. Each
        /// column is preceded by its margin and cut short to leave that margin above the bottom
        /// edge. Example: in bounds 0 to 100, a column with margin 5 and size 30 spans 5 to 35; a
        /// next column with margin 5 and size 70 starts at 40 and is cut to a height of 55 so it
        /// ends at 95.
        /// </summary>
        protected virtual void BuildColumns()
        {
            var header = this.header;
            var rect = bounds;
            var columns = header.Columns;

            var x = rect.Top;
            Content content = null;
            var isLeftOpen = context.Model.IsLeftOpen;
            foreach (var column in columns)
            {
                // Columns with no size take no space at all, not even their margin.
                if (column.Size <= 0) continue;
                var columnSize = column.Size;
                var margin = column.Margin;
                x += margin;
                if (x >= rect.Bottom - margin){ break; }
                var rect2 = new Rect(rect.X, x, rect.Width, columnSize);
                if (rect2.Bottom > rect.Bottom - margin)
                {
                    var height = (rect.Bottom - rect2.Top - margin);
                    if (height <= 0) break;
                    rect2.Height = height;
                }
                var content2 = column.Content;
                if (isAlternative && column.IsAlternativeEnabled)
                {
                    content2 = column.AlternativeContent;
                }
                var border = content2.Border;
                if (border.IsEnabled && border.Thickness > 0)
                {
                    // The border is pulled in sideways by the column margin and all round by half
                    // the stroke thickness so the stroke stays inside the column; a thickness of 2
                    // insets 1 on each side.
                    rect2.Inflate(-margin, 0);
                    var thickness = border.Thickness;
                    var z = thickness / 2;
                    rect2.Inflate(-z, -z);
                    var fillColorColor = content2.Background;
                    var borderContent = new RectContent()
                        .SetBounds(rect2)
                        .SetStroke(border.Color)
                        .SetThickness(thickness)
                        .SetDashStyle(border.DashStyle)
                        ;
                    // A bordered column is filled only when it also has a background; otherwise
                    // only its border is drawn.
                    if (content2.HasBackground && fillColorColor != null)
                    {
                        borderContent.SetBackground(fillColorColor);
                    }
                    content = borderContent;
                    contents.Add(content);
                }
                else if (content2.HasBackground)
                {
                    content = new RectContent()
								.SetBounds(rect2)
								.SetBackground(content2.Background);
                    contents.Add(content);
                }

                var glyphElement = content2.Glyph;
                if (glyphElement.IsEnabled)
                {
                    // The upper glyph sits at the top and the remaining space starts below it; the
                    // height shrinks only when it is larger than the glyph, so it never goes
                    // negative.
                    if (!glyphElement.IsTrimStart)
                    {
                        var descriptor = glyphElement.Glyphs.ElementAt(glyphElement.Index);
                        var c = descriptor.Upper;
                        var glyph = new GlyphContent(rect2, c, glyphElement.Color, GlyphAnchor.Top);
                        contents.Add(glyph);

                        rect2.Y += glyph.Bounds.Height;
                        if (rect2.Height > glyph.Bounds.Height)
                        {
                            rect2.Height -= glyph.Bounds.Height;
                        }
                    }

                    // The lower glyph is anchored at the bottom of what is left, so only the
                    // height shrinks.
                    if (!glyphElement.IsTrimEnd)
                    {
                        var descriptor = glyphElement.Glyphs.ElementAt(glyphElement.Index);
                        var c = descriptor.Lower;
                        var glyph = new GlyphContent(rect2, c, glyphElement.Color, GlyphAnchor.Bottom);
                        contents.Add(glyph);

                        if (rect2.Height > glyph.Bounds.Height)
                        {
                            rect2.Height -= glyph.Bounds.Height;
                        }
                    }
                }

                var text = content2.Text;
                if (!string.IsNullOrEmpty(text))
                {

                    // An explicit orientation on the column overrides the builder's direction, and
                    // right-to-left follows the model's IsLeftOpen.
                    var isColumnVertical = isDirectionVertical;
                    if (content2.TextOrientation == TextOrientation.Horizontal)
                    {
                        isColumnVertical = false;
                    }
                    else if (content2.TextOrientation == TextOrientation.Vertical)
                    {
                        isColumnVertical = true;
                    }
                    content = new MultilineTextContentBuilder()
						.SetText(text)
						.SetBounds(rect2)
						.SetFont(content2.Font)
						.SetAlignment(content2.Alignment)
						.SetLineAlignment(content2.LineAlignment)
						.SetDirectionVertical(isColumnVertical)
						.SetRightToLeft(isLeftOpen)
						.Build();

                    contents.Add(content);
                }
                // Advances by the full column size, even when the column was cut short or shrunk
                // by glyphs.
                x += columnSize;
            }
        }

    }
}
