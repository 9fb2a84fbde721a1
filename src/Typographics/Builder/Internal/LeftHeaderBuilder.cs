/*
 * Draws the side header strip of a page, a stack of cells along its left or right edge. Init
 * splits the incoming bounds into the strip, which becomes bounds, and the remaining body area,
 * exposed as BodyRect. Build runs the base BorderBuilder build, whose element here is
 * header.Border. BuildColumns then fills each header column from top to bottom with an optional
 * frame or background, top and bottom glyph characters, and text. The header and side must be set
 * before Build, and BodyRect is read after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    /// <summary>
    /// <see cref="Page"/> 左侧或右侧目录栏内容生成器。
    /// </summary>
    internal class LeftHeaderBuilder : BorderBuilder
    {
#pragma warning disable CS1591

        protected HeaderElement header;
        protected Rect bodyRect;
        protected bool isHeaderInLeft;
        protected bool isDirectionVertical;

        protected override BorderElement GetElement()
        {
            return header.Border;
        }

        /// <summary>
        /// Example: bounds X 0, Width 500, Size 40, Margin 10 gives len 50. On the left the strip
        /// spans X 0 to 40 and the body starts at X 50 with Width 450; on the right the strip spans
        /// X 460 to 500 and the body has Width 450. The margin always sits between strip and body.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            HeaderElement g = header;
            double s = g.Size;
            double margin = g.Margin;
            double len = s + margin;

            // 计算目录栏范围
            Rect rectHeader;
            if (isHeaderInLeft)
            {
                rectHeader = new Rect(bounds.X, bounds.Y, s, bounds.Height);
                bounds.X += len;
                bounds.Width -= len;
            }
            else
            {
                rectHeader = new Rect(bounds.Right - s, bounds.Y, s, bounds.Height);
                bounds.Width -= len;
            }
            bodyRect = bounds;
            bounds = rectHeader;
        }

        public virtual Rect BodyRect
        {
            get => bodyRect;
        }

        public virtual LeftHeaderBuilder SetHeader(HeaderElement header)
        {
            this.header = header ?? throw new ArgumentNullException(nameof(header));
            return this;
        }

        public virtual LeftHeaderBuilder SetIsHeaderInLeft(bool isHeaderInLeft)
        {
            this.isHeaderInLeft = isHeaderInLeft;
            return this;
        }

        public virtual LeftHeaderBuilder SetDirectionVertical(bool isDirectionVertical)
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

        protected virtual void BuildColumns()
        {
            HeaderElement h = header;
            Rect rect = bounds;
            var columns = h.Columns;
            // Despite its name, x tracks the vertical position: each column's top is its margin
            // below the previous column's end.
            double x = rect.Top;
            Content cont = null;
            bool left = context.Model.IsLeftOpen;

            foreach (var column in columns)
            {
                if (column.Size <= 0) continue;

                double s = column.Size;
                double margin = column.Margin;
                x += margin;
                // Columns stop once the next top reaches within one margin of the strip bottom,
                // and a column that would cross that limit is shortened. Example: Top 0, Bottom
                // 300, margin 10, size 100 gives tops 10, 120 and 230, with the last cut to height
                // 60.
                if (x >= rect.Bottom - margin) break;
                Rect rect1 = new Rect(rect.X, x, rect.Width, s);

                // 超出目录栏范围...
                if (rect1.Bottom > rect.Bottom - margin)
                {
                    double height = rect.Bottom - rect1.Top - margin;
                    if (height <= 0) break;
                    rect1.Height = height;
                }

                // 取内容
                HeaderContentElement content = column.Content;
                // isAlternative comes from SetIsAlternative; LeftHeaderPageFactory sets it for
                // even page numbers.
                if (isAlternative && column.IsAlternativeEnabled) content = column.AlternativeContent;

                #region 背景及外框

                var border = content.Border;
                if (border.IsEnabled && border.Thickness > 0)   // 画外框
                {
                    // The frame is inset by the column margin on both sides, then by half its
                    // thickness so the stroke lies within the cell; the background shares the
                    // framed rectangle.
                    rect1.Inflate(-margin, 0);
                    double thickness = border.Thickness;
                    double t = thickness / 2;
                    rect1.Inflate(-t, -t);
                    Color? bg = content.Background;
                    var rc = new RectContent().SetBounds(rect1).SetStroke(border.Color).SetThickness(thickness)
                      .SetDashStyle(border.DashStyle);
                    if (content.HasBackground && bg != null)
                    {
                        rc.SetBackground(bg);
                    }
                    cont = rc;
                    contents.Add(cont);
                }
                else if (content.HasBackground)
                {
                    // Without a frame, the background fills the cell with no margin inset.
                    cont = new RectContent()
                        .SetBounds(rect1)
                        .SetBackground(content.Background);
                    contents.Add(cont);
                }

                #endregion

                #region 字头

                var glyph = content.Glyph;
                if (glyph.IsEnabled)
                {
                    if (!glyph.IsTrimStart)
                    {
                        // The upper character is anchored at the top and the cell then starts
                        // below it; the lower character is anchored at the bottom. Height is
                        // reduced only while the cell is taller than the glyph, so the text gets
                        // the space between them. glyph.Index must be a valid position in Glyphs.
                        char c = glyph.Glyphs.ElementAt(glyph.Index).Upper;
                        GlyphContent cont1 = new GlyphContent(rect1, c, glyph.Color, GlyphAnchor.Top);
                        contents.Add(cont1);
                        rect1.Y += cont1.Bounds.Height;
                        if (rect1.Height > cont1.Bounds.Height) rect1.Height -= cont1.Bounds.Height;
                    }
                    if (!glyph.IsTrimEnd)
                    {
                        char c = glyph.Glyphs.ElementAt(glyph.Index).Lower;
                        GlyphContent cont1 = new GlyphContent(rect1, c, glyph.Color, GlyphAnchor.Bottom);
                        contents.Add(cont1);
                        if (rect1.Height > cont1.Bounds.Height) rect1.Height -= cont1.Bounds.Height;
                    }
                }

                #endregion

                string text = content.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    bool dir = isDirectionVertical;
                    // A column's Horizontal or Vertical TextOrientation overrides the builder's
                    // direction; other values keep it. Right-to-left follows IsLeftOpen directly,
                    // not the alternated side.
                    if (content.TextOrientation == TextOrientation.Horizontal) dir = false;
                    else if (content.TextOrientation == TextOrientation.Vertical) dir = true;
                    cont = new MultilineTextContentBuilder()
                        .SetText(text)
                        .SetBounds(rect1)
                        .SetFont(content.Font)
                        .SetAlignment(content.Alignment)
                        .SetLineAlignment(content.LineAlignment)
                        .SetDirectionVertical(dir)
                        .SetRightToLeft(left)
                        .Build();
                    contents.Add(cont);
                }

                x += s;
            }
        }

#pragma warning restore CS1591
    }
}
