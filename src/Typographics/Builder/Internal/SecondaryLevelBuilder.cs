/*
 * Builds the pieces of a level's secondary numbering: the text, an optional name, and an optional
 * single or double rounded box or plain background, all shifted together into the bounds. It
 * follows the same box and name layout as the main level builder, with four differences. It wraps
 * the number in the secondary prefix and suffix, looks up names by mapping the secondary number
 * back to a level, applies an indent on both near and far alignment, and positions outside names
 * only in vertical direction. The alignment defaults to the element's own and can be overridden
 * afterwards. The shifted region is exposed through ContentRegion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class SecondaryLevelBuilder : ILevelBuilder
    {
        private int level;

        private LevelElement element;

        private Rect bounds;

        private List<IContent> contents;

        private bool isDirectionVertical;

        private DocumentBuilderContext context;

        /// <summary>
        /// The region covering every piece after the alignment shift, set at the end of each Build.
        /// </summary>
        internal Rect ContentRegion { get; set; }

        /// <summary>
        /// SetElement sets this from element.Alignment, so SetAlignment only takes effect when it
        /// is called after SetElement.
        /// </summary>
        private ContentAlignment alignment;

        /// <summary>
        /// The indent in layout units from the last Build; it stays zero until a Build runs with a
        /// positive element indent.
        /// </summary>
        public virtual double Indent => indent;

        private double indent;

        /// <summary>
        /// Only the secondary prefix and suffix wrap the formatted number; the main level's prefix,
        /// suffix and brackets are not used here.
        /// </summary>
        protected virtual string GetFormattedLevel()
        {
            var sec = element.Secondary;
            var text = Helper.FormatLevel(this.level, element.Format);
            if (!string.IsNullOrEmpty(sec.Prefix))
            {
                text = sec.Prefix + text;
            }

            if (!string.IsNullOrEmpty(sec.Suffix))
            {
                text += sec.Suffix;
            }

            return text;
        }

        public IEnumerable<IContent> Build()
        {
            var main = element;
            this.contents = new List<IContent>();
            var r = bounds;
            var number = level;
            var text = GetFormattedLevel();
            // Measured once. textLocation keeps the text in place while textRegion and region
            // later grow around the name and box.
            var textRegion = TextRenderer.GetBounds(text, r, main.Font, isDirectionVertical);
            var textLocation = textRegion.Location;

            // A zero or negative element indent leaves the field as it was (zero on a fresh
            // builder), so a reused builder keeps its previous indent.
            if (main.Indent > 0)
            {
                if (isDirectionVertical)
                {
                    // In vertical direction the indent is counted in lines: Indent 1 at font size
                    // 12 with line spacing 1.25 gives 15. Horizontal direction uses the font size
                    // alone and would give 12.
                    this.indent = main.Indent * main.Font.FontSize * main.Font.GetTypeface().FontFamily.LineSpacing;
                }
                else
                {
                    this.indent = main.Indent * main.Font.FontSize;
                }
            }

            TextContent sector = null;
            var name = main.Name;
            string levelName = null;
            // Converts this secondary number back to the level it stands for. With First 1 and
            // Start 5, secondary 3 looks up the name of level 3 - 1 + 5 = 7.
            var nameChar = this.context.GetSecondaryLevelName(level - main.Secondary.First + main.Secondary.Start);
            if (nameChar.HasValue)
                levelName = nameChar.ToString();
            var nameSize = Size.Empty;
            // Rect is a struct, so region is an independent copy that grows separately from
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
                // Union puts the name half a line past the end of the text and centers it across
                // the text. Both textRegion and region take the name in, so the box encloses it.
                if (name.Position == LevelNamePosition.Union)
                {
                    var indent = 0d;
                    var typeface = name.Font.GetTypeface();
                    var x = 0d;
                    if (isDirectionVertical)
                    {
                        indent = typeface.FontFamily.LineSpacing * name.Font.FontSize / 2;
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
            var b = main.Box;
            if (b.HasBackground)
            {
                background = b.Background;
            }

            // The margin applies whatever the style, so a background-only box is also the
            // margin-grown text.
            box = Rect.Inflate(textRegion, b.Margin, b.Margin);

            var border = b.Border;
            var delta = border.Thickness / 2;   // 边框中线对齐内矩形
            if (b.Style != LevelBoxStyle.None)
            {
                // 层级边框
                box.Inflate(delta, delta);
                // The box was grown by half the stroke so the stroke's inner edge lies at the
                // margin. For example, margin 3 and thickness 4 put the stroke center 5 out, and
                // after drawing the box edge sits 7 out.
                IContent content = new RoundedRectContent()
                    .SetRadius(b.Radius)
                    .SetBounds(box)
                    .SetThickness(border.Thickness)
                    .SetStroke(border.Color)
                    .SetDashStyle(border.DashStyle)
                    .SetBackground(background);
                this.contents.Add(content);

                box.Inflate(delta, delta);
                if (b.Style == LevelBoxStyle.DoubleRoundedRect)
                {
                    // 外边框，Padding 从内边框的外边沿计算
                    var outter = b.Outter;
                    var outterDelta = outter.Thickness / 2;
                    var outterPadding = b.Padding + outterDelta;   // 边框中线对齐盒子
                    // The outer border's inner edge sits Padding beyond the inner border's outer
                    // edge. The box goes to the outer stroke's center here and to its outside edge
                    // after drawing.
                    box = Rect.Inflate(box, outterPadding, outterPadding);
                    content = new RoundedRectContent()
                        .SetRadius(b.Radius)
                        .SetBounds(box)
                        .SetThickness(outter.Thickness)
                        .SetStroke(outter.Color)
                        .SetDashStyle(outter.DashStyle);
                    this.contents.Add(content);

                    box = Rect.Inflate(box, outterDelta, outterDelta);
                }

                // The region covers the full stroked box, so alignment uses the whole extent.
                region.Union(box);
            }
            else if (background.HasValue)
            {
                // 背影
                IContent content = new RoundedRectContent()
                    .SetRadius(b.Radius)
                    .SetBounds(box)
                    .SetBackground(background);
                this.contents.Add(content);
                region.Union(box);
            }

            // 字称
            if (sector != null && name.Position != LevelNamePosition.Union)
            {
                // Outside positions are set only in vertical direction; in horizontal direction
                // the name receives no location here. Left ends 0.2 of the name's width before the
                // box and Right starts 0.2 past it. Top and Bottom do the same using the name's
                // height, and all are centered across the box.
                var s = nameSize;
                switch (name.Position)
                {
                    case LevelNamePosition.Left:
                        {
                            if (isDirectionVertical)
                            {
                                sector.SetLocation(new Point(
                                    box.Left - s.Width * 1.2,
                                    box.Top + (box.Height - s.Height) / 2));
                            }

                            break;
                        }

                    case LevelNamePosition.Right:
                        {
                            if (isDirectionVertical)
                            {
                                sector.SetLocation(new Point(
                                    box.Right + s.Width * 0.2,
                                    box.Top + (box.Height - s.Height) / 2));
                            }

                            break;
                        }

                    case LevelNamePosition.Top:
                        {
                            if (isDirectionVertical)
                            {
                                var x = (box.Width - s.Width) / 2;
                                sector.SetLocation(new Point(
                                    box.Left + x,
                                    box.Top - s.Height * 1.2));
                            }

                            break;
                        }

                    case LevelNamePosition.Bottom:
                        {
                            if (isDirectionVertical)
                            {
                                var x = (box.Width - s.Width) / 2;
                                sector.SetLocation(new Point(
                                    box.Left + x,
                                    box.Bottom + s.Height * 0.2));
                                box = Rect.Union(box, sector.Bounds);
                            }
                            break;
                        }
                }

                // The region takes in the name's rectangle at whatever location it now holds.
                region.Union(new Rect(sector.Location, s));
            }
            var textContent = new TextContent()
                .SetText(text)
                .SetFont(main.Font)
                .SetLocation(textLocation)
                .SetVertical(isDirectionVertical);
            // Text and name are listed after the boxes.
            this.contents.Add(textContent);
            if (sector != null)
            {
                this.contents.Add(sector);
            }

            // One offset along the writing direction moves all pieces. Near aligns the starts and
            // adds the indent, far aligns the ends and subtracts it, and center ignores the
            // indent.
            var lx = 0d;
            var ly = 0d;
            if (isDirectionVertical)
            {
                switch (alignment)
                {
                    case ContentAlignment.Near:
                        {
                            ly = bounds.Y - region.Y;
                            ly += indent;
                        }

                        break;
                    case ContentAlignment.Center:
                        // Example: bounds at Y 0 with height 200 and a region at Y 50 with height
                        // 40 give -50 + 80 = 30, which places the region at Y 80 through 120.
                        ly = bounds.Y - region.Y + (bounds.Height - region.Height) / 2;
                        break;
                    case ContentAlignment.Far:
                        // Example: a bounds bottom of 300, a region bottom of 260 and an indent of
                        // 15 give 40 - 15 = 25, leaving the region 15 short of the far end.
                        ly = bounds.Bottom - region.Bottom;
                        ly -= indent;
                        break;
                }
            }
            else
            {
                switch (alignment)
                {
                    case ContentAlignment.Near:
                        {
                            lx = bounds.X - region.X;
                            lx += indent;
                        }

                        break;
                    case ContentAlignment.Center:
                        lx = bounds.X - region.X + (bounds.Width - region.Width) / 2;
                        break;
                    case ContentAlignment.Far:
                        lx = bounds.Right - region.Right;
                        lx -= indent;
                        break;
                }
            }

            foreach (var content in contents)
            {
                content.Offset(lx, ly);
            }

            // The region is shifted too, so ContentRegion matches where the pieces now are.
            region.Offset(lx, ly);
            this.ContentRegion = region;
            return this.contents;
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

        public virtual ILevelBuilder SetAlignment(ContentAlignment alignment)
        {
            this.alignment = alignment;
            return this;
        }

        public ILevelBuilder SetElement(LevelElement element)
        {
            // Null is refused here instead of failing inside Build. The alignment reset means any
            // earlier SetAlignment is replaced.
            this.element = element ?? throw new ArgumentNullException("element");
            this.alignment = this.element.Alignment;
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
