/*
 * Builds the drawable pieces of a generation heading: the formatted level text, an optional level
 * name, and an optional single or double rounded box or plain background behind them. Build lays
 * everything out at the text's measured place within the bounds and grows a region that covers
 * every piece. ApplyAlignment then shifts all pieces together so that region sits at the near,
 * center or far end of the bounds along the writing direction. The setters return the builder for
 * chaining. SetElement and SetContext must be called before Build, which reads the element's
 * formats and the context's level names.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class LevelBuilder : ILevelBuilder
    {
        /// <summary>
        /// The level number being rendered. Build shadows this name with a local that holds the
        /// element instead.
        /// </summary>
        protected int level;

        protected LevelElement element;

        /// <summary>
        /// The area the heading is measured in and aligned within.
        /// </summary>
        protected Rect bounds;

        protected List<IContent> contents;

        protected bool isDirectionVertical;

        protected DocumentBuilderContext context;

        /// <summary>
        /// The region of all pieces after ApplyAlignment has shifted them; it is set only at the
        /// end of Build.
        /// </summary>
        protected Rect contentRegion;

        /// <summary>
        /// The level number is formatted with the element's format, followed by an optional
        /// bracketed secondary number, and the element's prefix and suffix are then put around the
        /// whole.
        /// </summary>
        protected virtual string GetFormattedLevel()
        {
            var l = element;
            var text = Helper.FormatLevel(level, l.Format);
            var number = level;
            var sec = l.Secondary;
            // The secondary number counts from First starting at level Start. With Start 5 and
            // First 1, level 7 gives 1 + (7 - 5) = 3, written as "(3)" with the secondary prefix
            // and suffix inside the brackets. Levels below Start, or a standalone secondary, get
            // no bracket.
            if (sec.IsEnabled && !sec.IsStandalone && sec.Start <= number)
            {
                var num = sec.First + (number - sec.Start);
                var s = num.ToString();
                if (!string.IsNullOrEmpty(sec.Prefix))
                {
                    s = sec.Prefix + s;
                }

                if (!string.IsNullOrEmpty(sec.Suffix))
                {
                    s += sec.Suffix;
                }

                text = text + "(" + s + ")";
            }

            // The prefix is added either when it is non-empty and the condition is Always, or when
            // the condition is BeforeTen and the number is at most 10. So level 10 still gets it
            // and level 11 does not.
            if ((!string.IsNullOrEmpty(l.Prefix) && l.PrefixCondition == LevelPrefixCondition.Always
                || l.PrefixCondition == LevelPrefixCondition.BeforeTen && number <= 10))
            {
                text = l.Prefix + text;
            }

            if (!string.IsNullOrEmpty(l.Suffix))
            {
                text += l.Suffix;
            }

            return text;
        }

        public virtual IEnumerable<IContent> Build()
        {
            var level = element;
            // A fresh list on each call, so repeated Build calls do not pile up pieces.
            this.contents = new List<IContent>();
            var r = bounds;
            var number = this.level;
            var text = GetFormattedLevel();
            // The text is measured and placed within the bounds; textLocation keeps this measured
            // spot for the heading text.
            var textRegion = TextRenderer.GetBounds(text, r, level.Font, isDirectionVertical);
            var textLocation = textRegion.Location;
            TextContent sector = null;
            var name = level.Name;
            string levelName = null;
            // The context gives the level name as a single character, so a name is added only when
            // one exists for this level.
            var nameChar = context.GetLevelName(this.level);
            if (nameChar.HasValue)
            {
                levelName = nameChar.ToString();
            }

            var nameSize = Size.Empty;
            // Rect is a struct, so region is an independent copy that can grow without changing
            // textRegion.
            var region = textRegion;
            if (name.IsEnabled && !string.IsNullOrEmpty(levelName))
            {
                if (!string.IsNullOrEmpty(name.Suffix))
                {
                    levelName += name.Suffix;
                }

                sector = new TextContent()
                    .SetText(levelName)
                    .SetVertical(isDirectionVertical)
                    .SetFont(name.Font);
                nameSize = TextRenderer.Measure(levelName, name.Font, isDirectionVertical);
                // Union places the name just past the end of the text, half a line away and
                // centered across it. textRegion then grows to include the name, so the box
                // encloses both.
                if (name.Position == LevelNamePosition.Union)
                {
                    var indent = 0d;
                    var typeface = name.Font.GetTypeface();
                    var x = 0d;
                    if (isDirectionVertical)
                    {
                        indent = typeface.FontFamily.LineSpacing * name.Font.FontSize / 2;
                        // Vertical example: a column 20 wide and a name 14 wide give x = 3, which
                        // centers the name over the column.
                        x = (textRegion.Width - nameSize.Width) / 2;
                        sector.SetLocation(new Point(textRegion.Left + x, textRegion.Bottom + indent));
                    }
                    else
                    {
                        indent = name.Font.FontSize / 2;
                        x = (textRegion.Height - nameSize.Height) / 2;
                        sector.SetLocation(new Point(textRegion.Right + indent, textRegion.Top + x));
                    }

                    var nr = new Rect(sector.Location, nameSize);
                    textRegion.Union(nr);
                    region.Union(nr);
                }
            }

            var box = textRegion;
            Nullable<System.Windows.Media.Color> background = null;
            var b = level.Box;
            if (b.HasBackground)
            {
                background = b.Background;
            }

            // The box starts as the text region grown by the margin on every side, whatever the
            // style, so a background-only box also gets the margin.
            box = Rect.Inflate(textRegion, b.Margin, b.Margin);
            var border = b.Border;
            var delta = border.Thickness / 2; // 边框中线对齐内矩形
            if (b.Style != LevelBoxStyle.None)
            {
                // 层级边框
                box.Inflate(delta, delta);
                // The box was grown by half the stroke, so the stroke's inner edge lies exactly at
                // the margin. With margin 4 and thickness 2, the stroke center sits 5 outside the
                // text and its edges at 4 and 6.
                IContent content = new RoundedRectContent()
                    .SetRadius(b.Radius)
                    .SetBounds(box)
                    .SetThickness(border.Thickness)
                    .SetStroke(border.Color)
                    .SetDashStyle(border.DashStyle)
                    .SetBackground(background);
                this.contents.Add(content);

                // The box now reaches the outer edge of the inner stroke, which is where the outer
                // border's padding is measured from.
                box.Inflate(delta, delta);
                if (b.Style == LevelBoxStyle.DoubleRoundedRect)
                {
                    // 外边框，Padding 从内边框的外边沿计算
                    // 边框中线对齐盒子
                    var outter = b.Outter;
                    var outterDelta = outter.Thickness / 2;
                    // The box goes out by padding plus half the outer thickness to reach the outer
                    // stroke's center line, so the outer stroke's inner edge sits exactly Padding
                    // away.
                    var outterPadding = b.Padding + outterDelta;
                    box = Rect.Inflate(box, outterPadding, outterPadding);
                    content = new RoundedRectContent()
                        .SetRadius(b.Radius)
                        .SetBounds(box)
                        .SetThickness(outter.Thickness)
                        .SetStroke(outter.Color)
                        .SetDashStyle(outter.DashStyle);
                    this.contents.Add(content);

                    // The other half of the outer thickness brings the box to the outer stroke's
                    // outside edge.
                    box = Rect.Inflate(box, outterDelta, outterDelta);
                }

                // The region covers the box including its full stroke width, so alignment uses the
                // true extent.
                region.Union(box);
            }
            else if (background.HasValue)
            {
                // 背影
                IContent content = new RoundedRectContent()
                    .SetRadius(b.Radius)
                    .SetBounds(box)
                    .SetBackground(background);
                // Without a border, the background fills the margin-grown box and gets no stroke
                // inflation.
                this.contents.Add(content);
                region.Union(box);
            }

            // 字称
            if (sector != null && name.Position != LevelNamePosition.Union)
            {
                // The other positions place the name outside the finished box, centered across it,
                // with a gap of 0.2 of the name's own size. For example, a name 20 wide starts 24
                // to the left of a Left box; Right and Bottom start 0.2 of the name's size past
                // the far edge.
                var s = nameSize;
                switch (name.Position)
                {
                    case LevelNamePosition.Left:
                        {
                            sector.SetLocation(new Point(
                                box.Left - s.Width * 1.2,
                                box.Top + (box.Height - s.Height) / 2));
                            break;
                        }

                    case LevelNamePosition.Right:
                        {
                            sector.SetLocation(new Point(
                                box.Right + s.Width * 0.2,
                                box.Top + (box.Height - s.Height) / 2));
                            break;
                        }

                    case LevelNamePosition.Top:
                        {
                            var x = (box.Width - s.Width) / 2;
                            sector.SetLocation(new Point(
                                box.Left + x,
                                box.Top - s.Height * 1.2));

                            break;
                        }

                    case LevelNamePosition.Bottom:
                        {
                            var x = (box.Width - s.Width) / 2;
                            sector.SetLocation(new Point(
                                box.Left + x,
                                box.Bottom + s.Height * 0.2));
                            box = Rect.Union(box, sector.Bounds);
                            break;
                        }
                }

                // The region grows by the name's rectangle at its final place.
                region.Union(new Rect(sector.Location, s));
            }

            // The heading text is placed at its measured location, before any Absolute name was
            // merged into textRegion.
            var textContent = new TextContent()
                .SetText(text)
                .SetFont(level.Font)
                .SetLocation(textLocation)
                .SetVertical(isDirectionVertical);
            // Pieces are listed boxes first, then the text, then the name.
            this.contents.Add(textContent);

            if (sector != null)
            {
                this.contents.Add(sector);
            }

            // Alignment runs only after every piece is in the list, because it shifts them all by
            // one shared offset.
            this.ApplyAlignment(contents, region);
            return contents;
        }

        /// <summary>
        /// Works out one offset that moves region into bounds along the writing direction only.
        /// Vertical headings move in y and horizontal ones in x, and the other coordinate stays as
        /// measured.
        /// </summary>
        protected virtual void ApplyAlignment(IEnumerable<IContent> contents, Rect region)
        {
            var lx = 0d;
            var ly = 0d;
            var l = element;
            if (isDirectionVertical)
            {
                switch (l.Alignment)
                {
                    case ContentAlignment.Near:
                        {
                            // Near aligns the region's top with the top of the bounds, then pushes
                            // it down by Indent lines, each line being font size times line
                            // spacing.
                            ly = bounds.Y - region.Y;
                            if (l.Indent > 0)
                            {
                                ly += l.Indent * l.Font.FontSize * l.Font.GetTypeface().FontFamily.LineSpacing;
                            }
                        }

                        break;
                    case ContentAlignment.Center:
                        // Example: bounds at Y 0 with height 100 and a region at Y 20 with height
                        // 30 give 0 - 20 + 35 = 15, so the region moves to Y 35 through 65.
                        ly = bounds.Y - region.Y + (bounds.Height - region.Height) / 2;
                        break;
                    case ContentAlignment.Far:
                        // Far aligns the bottoms; no indent is applied in the vertical direction.
                        ly = bounds.Bottom - region.Bottom;
                        break;
                }
            }
            else
            {
                switch (l.Alignment)
                {
                    case ContentAlignment.Near:
                        {
                            // Example: bounds X 100, region X 130, Indent 2 and font size 12 give
                            // -30 + 24 = -6.
                            lx = bounds.X - region.X;
                            if (l.Indent > 0)
                            {
                                lx += l.Indent * l.Font.FontSize;
                            }
                        }

                        break;
                    case ContentAlignment.Center:
                        lx = bounds.X - region.X + (bounds.Width - region.Width) / 2;
                        break;
                    case ContentAlignment.Far:
                        // Horizontal Far aligns the right edges and then pulls back by the indent
                        // in font-size units.
                        lx = bounds.Right - region.Right;
                        if (l.Indent > 0)
                        {
                            lx -= l.Font.FontSize * l.Indent;
                        }

                        break;
                }
            }

            foreach (var content in contents)
            {
                content.Offset(lx, ly);
            }

            // The region gets the same shift, so contentRegion matches the pieces' new place.
            region.Offset(lx, ly);
            contentRegion = region;
        }

        public ILevelBuilder SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual ILevelBuilder SetDirectionVertical(bool isDirectionVertical)
        {
            this.isDirectionVertical = isDirectionVertical;
            return this;
        }

        public ILevelBuilder SetElement(LevelElement element)
        {
            // A null element is refused here instead of failing later inside Build.
            this.element = element ?? throw new ArgumentNullException("element");
            return this;
        }

        public ILevelBuilder SetLevel(int level)
        {
            this.level = level;
            return this;
        }

        public ILevelBuilder SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }
    }
}
