/*
 * Generates the pages of an index table: a title strip on the first page, then for each generation
 * level a heading cell followed by one cell per listed member. Build walks the levels through
 * MemberByLevel, and every cell comes from ReferenceTableCellProvider, which fills columns top to
 * bottom and calls back into this builder when it runs out of space. That callback either moves to
 * the second half of the current DualPage or calls AppendPage. AppendPage creates pages for the
 * model's layout, adds them to both the builder's list and the document, and updates lastPage.
 * Level and member content is added to lastPage only after its cell has been requested, so it
 * lands on the page that cell belongs to.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder
{
    class ReferenceTableBuilder :
        IPageBuilder
    {
        private const string DefaultTitleContent = "索引表";

        protected ReferenceTableElement element;
        protected DocumentBuilderContext context;
        protected IReferenceTableCellProvider cellProvider;
        /// <summary>
        /// Cell heights for level headings and member names, computed once in Initialize.
        /// </summary>
        protected double levelSize;
        protected double nameSize;
        protected int start;
        /// <summary>
        /// Holds each single page produced, including both halves of a DualPage, while the document
        /// receives the DualPage itself.
        /// </summary>
        protected PageCollection pages;
        protected IMemberFilter memberFilter;
        /// <summary>
        /// The page that currently receives content; AppendPage sets it and the provider callback
        /// can switch it.
        /// </summary>
        private Page lastPage;

        /// <summary>
        /// Left-open documents lay out the title and columns from the right edge.
        /// </summary>
        protected bool IsRightToLeft => context.Model.IsLeftOpen;

        /// <summary>
        /// Build calls this first: it resets the page list and creates the cell provider. Each cell
        /// height is element line spacing times family line spacing times font size, for example
        /// 1.5 * 1.2 * 16 = 28.8.
        /// </summary>
        protected virtual void Initialize()
        {
            pages = new PageCollection();
            element = context.Model.ReferenceTable;
            // 根据世次类型计算初始字体大小
            var levelElement = element.Level;
            var font = levelElement.Font;
            var typeface = new FontFamily(font.FontFamily);
            levelSize = levelElement.LineSpacing * typeface.LineSpacing * font.FontSize;
            // 根据人物名计算初始字体大小
            var nameElement = element.Name;
            font = nameElement.Font;
            typeface = new FontFamily(font.FontFamily);
            nameSize = nameElement.LineSpacing * typeface.LineSpacing * font.FontSize;

            // The callback refers to the cellProvider field that this very statement assigns. It
            // is only invoked later from Get, by which time the field is set.
            cellProvider = new ReferenceTableCellProvider(
                element,
                () =>
                {
                    /**
                     * 问题：当索引表生成的过程中，如其他索引表使用的布局类型为Middle则会遇到页面合并逻辑。
                     * 一旦索引表后的页面发生了分离，则会导致索引表生成过程中当前页面的宽度不一致。
                     * 当前的索引表生成是在一次性获取两个页面，然后进行计算，存在问题。
                     * 需要在获取单列（行）高度时计算是否进行了页面分离，如果发生了分离则需要重新进行计算单列（行）的高度。
                     */
                    if (lastPage != null && lastPage.Parent is DualPage dualpage)
                    {
                        // When the first half of a spread is full, the second half is used instead
                        // of a new page. The cell width is recomputed for that half before the
                        // provider lays out its columns.
                        if (!lastPage.Equals(dualpage.Last))
                        {
                            // 重新设置页面，并重新计算单列（行）高度
                            lastPage = dualpage.Last;
                            var cellWidth = CalculateCellWidth(lastPage.Width);
                            cellProvider.SetCellWidth(cellWidth);
                            return lastPage;
                        }
                    }
                    return AppendPage();
                },
                IsRightToLeft
            );
        }

        public virtual ReferenceTableBuilder SetContext(DocumentBuilderContext context)
        {
            this.context = context ?? throw new System.ArgumentNullException(nameof(context));
            return this;
        }

        public virtual ReferenceTableBuilder SetMemberFilter(IMemberFilter memberFilter)
        {
            this.memberFilter = memberFilter;
            return this;
        }

        /// <summary>
        /// Each call starts over through Initialize. The first page gets its title before any
        /// level, because AddTitle is what first gives the provider its column bounds.
        /// </summary>
        public virtual System.Collections.Generic.ICollection<Page> Build()
        {
            Initialize();
            var filter = this.memberFilter;
            var ancestors = context.Options.Ancestors;
            var memberByLevel = new MemberByLevel(context.Options.StartLevel, ancestors);
            this.start = memberByLevel.Level;
            var endLevel = context.Options.EndLevel;
            var page = AppendPage();
            AddTitle(page);

            // An endLevel below 1 means no upper limit; otherwise levels continue up to and
            // including endLevel. The loop also stops once a level has no members.
            while (memberByLevel.Count > 0 && (endLevel < 1 || endLevel >= memberByLevel.Level))
            {
                var members = memberByLevel.Members;
                var level = memberByLevel.Level;
                context.SetStatus(string.Format("生成索引表(第{0}世)", level));
                AddLevel(memberByLevel);
                foreach (var member in members)
                {
                    // Members whose PuMing equals this marker get neither a cell nor a reference.
                    if (member.PuMing == "缺")
                    {
                        continue;
                    }
                    ProcessMember(member);
                }
                memberByLevel = memberByLevel.Next(filter);
            }
            return this.pages.AsReadOnly();
        }

        protected virtual void ProcessMember(Member member)
        {
            AddMember(member);
        }

        /// <summary>
        /// Builds one level heading: the formatted level number with optional prefix and suffix, an
        /// optional border or background rectangle over the cell, and optionally the level name
        /// beside the number.
        /// </summary>
        protected virtual Content AddLevel(MemberByLevel memberByLevel)
        {
            var levelElement = element.Level;
            var text = Helper.FormatLevel(memberByLevel.Level, levelElement.Format);
            if (levelElement.Prefix != null && levelElement.Prefix.Length > 0)
            {
                text = levelElement.Prefix + text;
            }
            if (levelElement.Suffix != null && levelElement.Suffix.Length > 0)
            {
                text += levelElement.Suffix;
            }

            // Asking for levelSize plus nameSize keeps a heading from sitting at the bottom of a
            // column with no room for the first name below it. Only levelSize is consumed.
            var cellRect = cellProvider.Get(levelSize, nameSize);

            var borderElement = levelElement.Border;
            RectContent rectContent = null;
            // Border and background share one RectContent, so at most one rectangle is added per
            // heading.
            if (borderElement.IsEnabled)
            {
                rectContent = new RectContent()
                    .SetStroke(borderElement.Color)
                    .SetThickness(borderElement.Thickness)
                    .SetDashStyle(borderElement.DashStyle)
                    .SetBounds(cellRect);
            }

            if (levelElement.Background.HasValue)
            {
                if(rectContent == null)
                {
                    rectContent = new RectContent().SetBounds(cellRect);
                }
                rectContent.SetBackground(levelElement.Background);
            }
            if (rectContent != null) lastPage.Add(rectContent);

            var alignment = levelElement.Alignment;
            var rect = TextRenderer.GetBounds(text, cellRect, levelElement.Font, false, alignment, ContentAlignment.Center);

            Point location = rect.Location;
            FontElement levelFont = levelElement.Font;

            // The indent is measured in font sizes and pushes the text away from the aligned edge:
            // right for Near, left for Far, not at all for Center. An indent of 2 at FontSize 16
            // moves the text 32.
            if (levelElement.Indent > 0)
            {
                var indent = levelElement.Indent * levelFont.FontSize;
                if (alignment == ContentAlignment.Near)
                {
                    location.Offset(indent, 0);
                }
                else if (alignment == ContentAlignment.Far)
                {
                    location.Offset(-indent, 0);
                }
            }

            // 添加世次名称
            var nameElement = levelElement.Name;
            if(nameElement.IsEnabled)
            {
                string nameText = null;
                var name = context.GetLevelName(memberByLevel.Level);
                if (name != null)
                {
                    nameText = name.ToString();
                    if(!string.IsNullOrEmpty(nameElement.Suffix))
                    {
                        nameText = name + nameElement.Suffix;
                    }
                    FontElement nameFont = nameElement.Font;
                    // The number shifts left by half of the name width plus the gap, spreading the
                    // added width of the pair to both sides. At FontSize 16 the gap is 8, so a
                    // name 40 wide moves the number left 24 and starts 8 past the number's right
                    // edge.
                    double space = nameFont.FontSize / 2;
                    Size nameSize = TextRenderer.Measure(nameText, nameFont, false);
                    // 添加收名之间的间距。
                    location.Offset(-(nameSize.Width + space) / 2, 0);
                    double x = location.X + rect.Width + space;
                    // The name is centered vertically in the heading cell using its own measured
                    // height.
                    double y = cellRect.Y + (cellRect.Height - nameSize.Height) / 2;
                    var nameContent = new TextContent()
                        .SetText(nameText)
                        .SetFont(nameFont)
                        .SetLocation(new Point(x, y));
                    lastPage.Add(nameContent);
                }
            }

            var content = new TextContent()
                .SetText(text)
                .SetFont(levelFont)
                .SetLocation(location);
            lastPage.Add(content);

            return content;
        }

        /// <summary>
        /// Adds one member name cell. The options bitmask decides which indexes are hidden; with
        /// both hidden, the member is skipped and consumes no cell. When bit 64 is set, a fixed
        /// suffix character is appended to the name.
        /// </summary>
        protected virtual void AddMember(Member member)
        {
            if (member == null)
            {
                throw new System.ArgumentNullException(nameof(member));
            }
            var options = member.Options;
            bool hideOutlineIndex = false, hideDetailsIndex = false, appendGong = false;
            if (options.HasValue)
            {
                hideOutlineIndex = (options.Value & (int)MemberOption.HideInOutline) != 0;
                hideDetailsIndex = (options.Value & (int)MemberOption.HideInDetail) != 0;
                appendGong = (options.Value & 64) != 0;
            }
            if (hideDetailsIndex && hideOutlineIndex)
            {
                return;
            }

            var nameElement = element.Name;
            string text = member.PuMing.Unescape();
            if(appendGong)
            {
                text += "公";
            }
            // The cell is requested before lastPage is read, because Get may create a new page
            // through the callback.
            var rect = this.cellProvider.Get(nameSize);

            Page page = this.lastPage;
            ReferenceNameContent nameContent = new ReferenceNameContent()
                .SetElement(nameElement)
                .SetText(text)
                .SetBounds(rect)
                .SetIndexOptions(element.IndexOptions)
                .SetIndexSpacing(element.IndexSpacing)
                .SetHideDetailsIndex(hideDetailsIndex)
                .SetHideOutlineIndex(hideOutlineIndex)
                ;
            page.Add(nameContent);

            // The context receives the content under the member's id.
            context.PushReference(member.Id, nameContent);
        }
        #region AppendPage

        /// <summary>
        /// Creates the next page for the model's layout and makes it lastPage. LeftOrRight and
        /// TopOrBottom produce one ReferencePage laid out with vertical or horizontal text
        /// respectively. Middle produces a DualPage whose two ReferencePage halves are both added
        /// to pages; the document receives the DualPage, and the First half is returned.
        /// </summary>
        protected virtual Page AppendPage()
        {
            var pageNumber = context.GetNextPageNumber();
            Page page = null;
            switch (context.Model.Layout)
            {
                case TypographicLayout.LeftOrRight:

                    page = new ReferencePage();
                    page.SetNumber(pageNumber);
                    var layout = new Internal.LeftOrRightPageLayout();
                    layout.SetTextVertical(true)
                        .SetContext(context)
                        .Apply(page);
                    pages.Add(page);
                    context.Document.Add(page);

                    break;
                case TypographicLayout.Middle:
                    var dualpage = new DualPage();
                    dualpage.SetNumber(pageNumber);
                    var middleLayout = new Internal.MiddlePageLayout();
                    middleLayout.SetContext(context);
                    middleLayout.Apply(dualpage);
                    Page pageLast;
                    // Left-open spreads fill the right half first, so that half becomes First.
                    if (context.Model.IsLeftOpen)
                    {
                        var pg = new ReferencePage();
                        pg.SetNumber(pageNumber);
                        pg.SetBounds(middleLayout.RightRect);
                        dualpage.First = pg;
                        pg = new ReferencePage();
                        pg.SetNumber(pageNumber);
                        pg.SetBounds(middleLayout.LeftRect);
                        dualpage.Last = pg;
                    }
                    else
                    {
                        var pg = new ReferencePage();
                        pg.SetNumber(pageNumber);
                        pg.SetBounds(middleLayout.LeftRect);
                        dualpage.First = pg;
                        pg = new ReferencePage();
                        pg.SetNumber(pageNumber);
                        pg.SetBounds(middleLayout.RightRect);
                        dualpage.Last = pg;
                    }
                    dualpage.SetBounds(middleLayout.PageRect);
                    dualpage.SetNumber(pageNumber);
                    pages.Add(dualpage.First);
                    pages.Add(dualpage.Last);
                    context.Document.Add(dualpage);
                    page = dualpage.First;
                    pageLast = dualpage.Last;
                    // 处理双页码
                    if (context.IsDoublePage)
                    {
                        // With double page numbering, page number 7 leaves the First half at 7 and
                        // gives both the second half and the spread 8.
                        pageLast.SetNumber(pageLast.Number + 1);
                        dualpage.SetNumber(pageLast.Number);
                    }
                    break;
                case TypographicLayout.TopOrBottom:

                    page = new ReferencePage();
                    page.SetNumber(pageNumber);
                    var topOrBottomLayout = new Internal.TopOrBottomPageLayout();
                    topOrBottomLayout.SetTextVertical(false)
                        .SetContext(context)
                        .Apply(page);
                    pages.Add(page);
                    context.Document.Add(page);

                    break;
            }
            this.lastPage = page;

            // 检查双列排版需求
            if (context.Model.Layout != TypographicLayout.Middle
                && pages.Count == 2
                )
            {
                // The first page's cell width was computed from the space left beside the title,
                // so it is recomputed from a full page once the second single page exists; later
                // pages keep that width. This happens before the provider calls SetBounds on the
                // new page, which reads the width.
                var cellWidth = CalculateCellWidth(page.Width);
                this.cellProvider.SetCellWidth(cellWidth);
            }
            return page;
        }

        /// <summary>
        /// NaN padding or spacing counts as 0, and a negative or NaN result becomes 0. Example:
        /// width 600, 4 columns, spacing 10 and padding 15 give (600 - 30 - 30) / 4 = 135.
        /// </summary>
        protected virtual double CalculateCellWidth(double width)
        {
            // 计算当前页面可用宽度
            double padding = element.Padding;
            if (double.IsNaN(padding))
            {
                padding = 0;
            }
            double columnSpacing = element.ColumnSpacing;
            if(double.IsNaN(columnSpacing))
            {
                columnSpacing = 0;
            }

            var columns = element.Columns;
            var cellWidth = (width - (columns - 1) * columnSpacing - 2 * padding) / columns;
            if (!(cellWidth >= 0))
            {
                return 0;
            }

            return cellWidth;
        }

        #endregion AppendPage

        /// <summary>
        /// Places the vertical title in a strip at the right edge for right-to-left, or at the left
        /// edge otherwise. The strip is as wide as the measured title times its line spacing, and
        /// the rest of the page becomes the table area.
        /// </summary>
        protected virtual TextContent AddTitle(Page page)
        {
            var titleElement = element.Title;
            var titleFont = titleElement.Font;
            var bounds = page.Bounds;
            var titleText = titleElement.Text;
            if (!string.IsNullOrEmpty(titleText))
            {
                // A configured title is passed through StringEvaluator with context.GetProperty as
                // the lookup; an empty one falls back to the default title.
                titleText = StringEvaluator.Evaluate(titleText, context.GetProperty);
            }
            else
            {
                titleText = DefaultTitleContent;
            }

            var textSize = TextRenderer.Measure(titleText, titleFont, true);
            var targetSize = textSize.Width * titleElement.LineSpacing;
            var x = IsRightToLeft ? bounds.Right - targetSize : bounds.Left;
            Rect titleRect = new Rect(x, bounds.Top, targetSize, bounds.Height);
            titleRect = TextRenderer.GetBounds(titleText, titleRect, titleElement.Font, true, titleElement.Alignment, titleElement.LineAlignment);

            Point titleLocation = titleRect.Location;
            double titleIndent = titleElement.Indent;
            if (titleIndent > 0)
            {
                Typeface typeface = titleFont.GetTypeface();
                // The indent moves the title along its column in units of font size times family
                // line spacing: down for Near, up for Far.
                var indent = titleIndent * titleFont.FontSize * typeface.FontFamily.LineSpacing;
                if (titleElement.Alignment == ContentAlignment.Near)
                {
                    titleLocation.Offset(0, indent);
                }
                else if (titleElement.Alignment == ContentAlignment.Far)
                {
                    titleLocation.Offset(0, -indent);
                }
            }
            TextContent title = new TextContent()
                .SetText(titleText)
                .SetVertical(true)
                .SetFont(titleElement.Font)
                .SetLocation(titleLocation);
            page.Add(title);

            // 添加竖线
            var cellWidth = CalculateCellWidth(bounds.Width - targetSize);
            // The table area is the page minus the title strip, on the opposite side, and the
            // border line is drawn along its edge that faces the title.
            x = IsRightToLeft ? bounds.X : bounds.X + targetSize;
            Rect remainBounds = new Rect(x, bounds.Top, bounds.Width - targetSize, bounds.Height);
            var titleBorder = titleElement.Border;
            if (titleBorder.IsEnabled)
            {
                var startPoint = IsRightToLeft ? remainBounds.TopRight : remainBounds.TopLeft;
                var endPoint = IsRightToLeft ? remainBounds.BottomRight : remainBounds.BottomLeft;
                var lineContent = new LineContent()
                    .SetElement(titleBorder)
                    .SetX1(startPoint)
                    .SetX2(endPoint);
                page.Add(lineContent);
            }

            // The width must be set before SetBounds, which lays out the columns from it; this
            // call also gives the provider its first current column.
            cellProvider.SetCellWidth(cellWidth).SetBounds(remainBounds);
            return title;
        }

        /// <summary>
        /// The interface members forward to the public ones.
        /// </summary>
        System.Collections.Generic.IEnumerable<IPage> IPageBuilder.Build()
        {
            return this.Build();
        }

        IPageBuilder IPageBuilder.SetContext(DocumentBuilderContext context)
        {
            return SetContext(context);
        }
    }
}
