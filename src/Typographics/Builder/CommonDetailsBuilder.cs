/*
 * Lays out genealogy detail pages as a grid of fixed-size cells, one cell per member, with level,
 * father and level-name bands stacked in front of the name and body along the page edge. Build
 * walks member groups generation by generation, optionally split into titled branches, and the
 * visitor hands each node to ProcessNodeLevelOne. That method claims the next cell on lastPage,
 * advances the page's LastCellIndex and Position, and calls AddNode to draw the name, bands, index
 * and annotation. CalculateCellSize caches the band sizes that Initialize, the placement code and
 * the spouse factory read. Build(group, lastPage, pages) instead continues an existing page
 * collection, and OnGroupDone then draws band and separator lines across every page the group
 * touched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.ViewModels;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Utils;
using LorneTro.Models;
using System.Windows.Media;
using System.Linq;

namespace LorneTro.Typographics.Builder
{
    /// <summary>
    /// 通用世系表构建工具。
    /// </summary>
    /// <seealso cref="DefaultDetailsBuilder" />
    class CommonDetailsBuilder : DefaultDetailsBuilder
    {
        /// <summary>
        /// Collection injected by Build(group, lastPage, pages); while it is set, the Pages
        /// property returns it instead of the base collection, so Pages and the list Build returns
        /// reflect the caller's collection.
        /// </summary>
        private PageCollection pages;
        /// <summary>
        /// Group currently being laid out; ProcessNodeLevelOne and AddBranchTitle record its
        /// starting page, cell index and position here, OnPageRequested compares it with a page's
        /// LastGroup, and AddBranchTitle reads its BranchTitle.
        /// </summary>
        private MemberGroup currentGroup;

        /// <summary>
        /// 上一个节点。
        /// </summary>
        private Node lastNode;

        /// <summary>
        /// Band sizes cached by CalculateCellSize from the element settings; Initialize hands them
        /// to the event listener and the placement methods offset cells by their sum, so they stay
        /// zero until CalculateCellSize has run.
        /// </summary>
        private double fatherSize, levelSize, levelNameSize, nameSize;

        /// <summary>
        /// Page which last Node added to.
        /// </summary>
        private Page lastPage;

        /// <summary>
        /// Created in Initialize around ProcessNodeLevelOne; both Build methods pass it to each
        /// node's Accept.
        /// </summary>
        private IVisitor visitor;

        private int? limit;

        /// <summary>
        /// 最后一页。
        /// </summary>
        /// <value>
        /// The last page.
        /// </value>
        public override Page LastPage
        {
            get
            {
                return lastPage;
            }

            // Setting the last page also forgets the last placed node and clears Pages, which
            // clears the injected collection too while one is active.
            internal set
            {
                lastPage = value;
                lastNode = null;
                this.Pages.Clear();
            }
        }

        protected override PageCollection Pages
        {
            get
            {
                // Prefer the collection handed to Build(group, lastPage, pages); before that call,
                // or when it was given null, the base collection is used.
                if (pages != null)
                {
                    return pages;
                }

                return base.Pages;
            }
        }

        /// <summary>
        /// Starts from the next row rectangle, which is also returned through rowRect, then narrows
        /// a copy: with IsBodyAreaOnly the title skips the father and level bands, and with Near
        /// alignment and a positive Indent it is pushed further in by Indent characters. The
        /// level-name band is not skipped.
        /// </summary>
        protected override Rect GetTitleRect(Page page, out Rect rowRect)
        {
            var title = Element.Title;
            rowRect = this.GetNextRowRect(page);
            var titleRect = rowRect;
            double totalOffset = this.fatherSize + this.levelSize;
            if (title.IsBodyAreaOnly && totalOffset > 0)
            {
                if (this.IsLandscape)
                {
                    titleRect.X += totalOffset;
                    titleRect.Width -= totalOffset;
                }
                else
                {
                    titleRect.Y += totalOffset;
                    titleRect.Height -= totalOffset;
                }
            }

            if (title.Indent > 0)
            {
                if (this.IsLandscape)
                {
                    if (title.Alignment == ContentAlignment.Near && title.Indent > 0)
                    {
                        // Landscape indent is Indent times the font size, e.g. Indent 2 at size 14
                        // moves the left edge 28 units right and shrinks the width by the same.
                        var xOffset = title.Indent * title.Font.FontSize;
                        titleRect.X += xOffset;
                        titleRect.Width -= xOffset;
                    }
                }
                else
                {
                    if (title.Alignment == ContentAlignment.Near && title.Indent > 0)
                    {
                        // Portrait text runs vertically, so the indent is measured in line
                        // heights: Indent 2, font size 14 and family line spacing 1.2 give 33.6
                        // units down.
                        var yOffset = title.Indent * title.Font.FontSize * title.Font.GetTypeface().FontFamily.LineSpacing;
                        titleRect.Y += yOffset;
                        titleRect.Height -= yOffset;
                    }
                }
            }

            return titleRect;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Rebuilds the per-layout helpers from the current CellSize and orientation; the
            // annotation strategy is told to lay text vertically in portrait and gets
            // BuildSpouseContent as its spouse factory.
            this.annotationStrategy = new HangTabularBodyStrategy(this.Element, this.CellSize, this, !this.IsLandscape, this.IsRightToLeft)
                .SetContext(this.Context)
                .SetSpouseFactory(this.BuildSpouseContent);

            var fatherElem = this.Element.Father;
            this.fatherNamingStrategy = new HangFatherNamingStrategy()
                .SetContext(this.Context)
                .SetFatherElement(fatherElem);

            this.visitor = new ParentFirstVisitor(ProcessNodeLevelOne);
            // The listener copies fatherSize, levelNameSize and levelSize at this moment, so
            // CalculateCellSize must have filled them first, as Build(group, lastPage, pages) does
            // just before calling Initialize.
            var listener = new OneFamilyDetailsBuilderEventListener();
            listener.SetCellSize(this.CellSize);
            listener.SetFatherSize(this.fatherSize);
            listener.SetLevelNameSize(this.levelNameSize);
            listener.SetLevelSize(this.levelSize);
            listener.SetNameSize(this.Element.Name.Size);
            listener.SetModel(this.Context.Model);
            this.eventListener = listener;
        }

        /// <summary>
        /// Delegates to the event listener only when it is the OneFamilyDetailsBuilderEventListener
        /// set by Initialize; with any other listener nothing is drawn. Without an argument the
        /// builder's own last page is used.
        /// </summary>
        internal virtual void FillLastPageGridLines(Page lastPage = null)
        {
            if (lastPage == null)
            {
                lastPage = this.lastPage;
            }

            var listener = this.eventListener as OneFamilyDetailsBuilderEventListener;

            if (listener != null)
            {
                listener.FillLastPageWithGridlines(lastPage);
            }
        }

        /// <summary>
        /// Builds from specified member.
        /// </summary>
        /// <param name="group">Target group to build.</param>
        /// <param name="lastPage">The last page.</param>
        /// <param name="pages">The pages.</param>
        /// <returns></returns>
        public virtual IList<Page> Build(MemberGroup group, Page lastPage, PageCollection pages)
        {
            // Continues a layout: the group's nodes are placed after whatever already sits on
            // lastPage, or on a fresh page if lastPage is ended, and OnGroupDone then draws the
            // group's lines. The pages argument becomes the collection the builder reports.
            if (lastPage == null)
            {
                throw new ArgumentNullException("lastPage");
            }

            // Pages reads this field from now on, so the returned list is the caller's collection.
            this.pages = pages;

            // 1. 获得范围：
            var index = lastPage.LastCellIndex + 1;

            // 1.1 判断最后一页是否结束
            if (!this.IsEnded(lastPage))
            {
                // The page still has room, so it is adopted and the cell size recalculated from
                // its bounds; Initialize must follow because the listener and annotation strategy
                // capture the sizes CalculateCellSize has just set.
                this.lastPage = lastPage;
                // 1.2 断页了，所以续页。
                this.CellSize = this.CalculateCellSize(lastPage.Bounds);
                this.Initialize();
            }
            else
            {
                // 1.3 未断页，需要新建页。
                lastPage = this.AppendPage(true);
                // AppendPage was told not to add levels itself, so they are added here for this
                // group.
                this.AddLevels(lastPage, group);
                index = lastPage.LastCellIndex;
            }

            // 2. 更改并入队集
            this.currentGroup = group;
            // Records where the group begins so OnGroupDone can draw lines from this cell onward;
            // on an adopted page the start is the first free cell, LastCellIndex + 1.
            this.currentGroup.StartingPage = this.LastPage;
            this.currentGroup.StartingCellIndex = index;
            this.currentGroup.StartingPos = this.LastPage.Position;

            // 3. 填充
            foreach (var node in group.Nodes)
            {
                // Each node reaches ProcessNodeLevelOne through the visitor, which moves LastPage
                // forward as pages fill.
                node.Accept(this.visitor);
            }

            // 9. 绘制构建长方体及其父母之间的线
            this.OnGroupDone(group);

            // 10. 返回页面数组。
            return this.Pages.AsReadOnly();
        }

        /// <summary>
        /// Called when [branch row done].
        /// </summary>
        protected virtual void OnGroupDone(MemberGroup group)
        {
            // Draws the group's band lines and cell separators. If the group starts on the page
            // that is still current, lines span from the starting cell to that page's last cell;
            // otherwise the starting page is drawn to cell Rows - 1, the last page from cell 0 to
            // its LastCellIndex, and each page strictly between from 0 to Rows - 1.
            var cellSize = this.CellSize;
            var page = group.StartingPage;
            var element = this.Element;
            var fatherElem = element.Father;
            var lineElem = element.Cell.Line;

            // Separator before the group's first cell, between it and earlier content; skipped
            // when the group starts at cell 0.
            if (group.StartingCellIndex - 1 >= 0)
            {
                this.AddRowLine(page, group.StartingCellIndex - 1, cellSize);
            }

            // The offsets are cumulative band boundaries measured from the page edge: with level
            // 20, father 30, level name 25 and name 40 they are 20, 50, 75 and 115. A band line is
            // drawn at a boundary only when its line is enabled with positive thickness, and
            // BuildLineContent also skips a zero offset.
            var levelOffset = element.Level.Size;
            var fatherNameOffset = fatherElem.Size + levelOffset;
            var levelNameOffset = element.Level.Name.Size + fatherNameOffset;
            var nameOffset = levelNameOffset + element.Name.Size;
            var xIndex = group.StartingCellIndex;

            var nameElem = element.Name;
            var levelElem = element.Level;
            var levelNameElem = levelElem.Name;
            var cellElem = element.Cell;
            int yIndex = 0;

            // Single-page case: the group started on the page that is still current.
            if (page.Equals(this.lastPage))
            {
                yIndex = page.LastCellIndex;
                // add level line
                if (levelElem.Line.IsEnabled && levelElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, levelOffset, levelElem.Line);
                }

                // add father line
                if (fatherElem.Line.IsEnabled && fatherElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, fatherNameOffset, fatherElem.Line);
                }

                // add level name line
                if (levelNameElem.Line.IsEnabled && levelNameElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, levelNameOffset, levelNameElem.Line);
                }

                // add name line
                if (nameElem.Line.IsEnabled && nameElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, nameOffset, nameElem.Line);
                }

                if (lineElem.IsEnabled && lineElem.Thickness > 0)
                {
                    // cell line
                    if (cellElem.Mode == TabularCellMode.PerRow || cellElem.Mode == TabularCellMode.Per2Row)
                    {
                        this.AddRowLineRange(page, xIndex, yIndex, cellSize);
                    }
                    else
                    {
                        // Outside PerRow and Per2Row modes only rows tagged as member endings get
                        // a full separator.
                        page.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList().ForEach(x =>
                        {
                            this.AddRowLine(page, x.Index, cellSize);
                        });
                    }
                }

                return;
            }
            else
            {
                // Multi-page case, starting page: from the group's first cell through the last
                // possible cell.
                yIndex = element.Rows - 1;
                // add level line
                if (levelElem.Line.IsEnabled && levelElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, levelOffset, levelElem.Line);
                }

                // add father line
                if (fatherElem.Line.IsEnabled && fatherElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, fatherNameOffset, fatherElem.Line);
                }

                // add level name line
                if (levelNameElem.Line.IsEnabled && levelNameElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, levelNameOffset, levelNameElem.Line);
                }

                // add name line
                if (nameElem.Line.IsEnabled && nameElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(page, xIndex, yIndex, cellSize, nameOffset, nameElem.Line);
                }

                if (lineElem.IsEnabled && lineElem.Thickness > 0)
                {
                    if (cellElem.Mode == TabularCellMode.PerRow || cellElem.Mode == TabularCellMode.Per2Row)
                    {
                        this.AddRowLineRange(page, xIndex, yIndex, cellSize);
                    }
                    else
                    {
                        foreach (var x in page.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList())
                        {
                            this.AddRowLine(page, x.Index, cellSize);
                        }
                    }
                }

                // Last page: lines run from cell 0 to the page's current last cell; lastPage here
                // is the builder's field.
                yIndex = lastPage.LastCellIndex;
                xIndex = 0;

                // last page
                // add level line
                if (levelElem.Line.IsEnabled && levelElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, xIndex, yIndex, cellSize, levelOffset, levelElem.Line);
                }

                // add father line
                if (fatherElem.Line.IsEnabled && fatherElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, xIndex, yIndex, cellSize, fatherNameOffset, fatherElem.Line);
                }

                // add level name line
                if (levelNameElem.Line.IsEnabled && levelNameElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, xIndex, yIndex, cellSize, levelNameOffset, levelNameElem.Line);
                }

                // add name line
                if (nameElem.Line.IsEnabled && nameElem.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, xIndex, yIndex, cellSize, nameOffset, nameElem.Line);
                }

                if (lineElem.IsEnabled && lineElem.Thickness > 0)
                {
                    if (cellElem.Mode == TabularCellMode.PerRow || cellElem.Mode == TabularCellMode.Per2Row)
                    {
                        this.AddRowLineRange(lastPage, xIndex, yIndex, cellSize);
                    }
                    else
                    {
                        foreach (var x in lastPage.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList())
                        {
                            this.AddRowLine(lastPage, x.Index, cellSize);
                        }
                    }
                }

                // With only two pages involved there are no middle pages.
                if (lastPage.Equals(page.Next))
                {
                    return;
                }
                else
                {
                    // Walks the Next chain from the page after the start until it meets the last
                    // page, or a null Next; xIndex stays 0, so middle pages get lines across all
                    // cells.
                    page = page.Next;
                    yIndex = element.Rows - 1;

                    // middle pages
                    while (page != null && !lastPage.Equals(page))
                    {
                        // add level line
                        if (levelElem.Line.IsEnabled && levelElem.Line.Thickness > 0)
                        {
                            this.BuildLineContent(page, xIndex, yIndex, cellSize, levelOffset, levelElem.Line);
                        }

                        // add father line
                        if (fatherElem.Line.IsEnabled && fatherElem.Line.Thickness > 0)
                        {
                            this.BuildLineContent(page, xIndex, yIndex, cellSize, fatherNameOffset, fatherElem.Line);
                        }

                        // add level name line
                        if (levelNameElem.Line.IsEnabled && levelNameElem.Line.Thickness > 0)
                        {
                            this.BuildLineContent(page, xIndex, yIndex, cellSize, levelNameOffset, levelNameElem.Line);
                        }

                        // add name line
                        if (nameElem.Line.IsEnabled && nameElem.Line.Thickness > 0)
                        {
                            this.BuildLineContent(page, xIndex, yIndex, cellSize, nameOffset, nameElem.Line);
                        }

                        if (lineElem.IsEnabled && lineElem.Thickness > 0)
                        {
                            if (cellElem.Mode == TabularCellMode.PerRow || cellElem.Mode == TabularCellMode.Per2Row)
                            {
                                this.AddRowLineRange(page, xIndex, yIndex, cellSize);
                            }
                            else
                            {
                                foreach (var x in page.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList())
                                {
                                    this.AddRowLine(page, x.Index, cellSize);
                                }
                            }
                        }

                        page = page.Next;
                    }
                }
            }

            // Clears the group's start markers and the last page's tagged rows; the one-page and
            // two-page paths return before reaching here.
            group.StartingPage = null;
            group.StartingCellIndex = -1;
            group.StartingPos = 0;
            lastPage.TaggedRows.Clear();
        }

        /// <summary>
        /// Adds the cell line.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="cellIndex">Index of the cell.</param>
        /// <param name="cellSize">Size of the cell.</param>
        protected virtual void AddCellLine(Page page, int cellIndex, Size cellSize)
        {
            // Draws a separator after cellIndex that covers only the body area, starting past all
            // four bands, where AddRowLine spans the full page. Hanging layouts (IsLeftOpen) count
            // cells from the right edge in portrait.
            var hanging = this.Context.Model.IsLeftOpen;

            var elem = this.Element;
            // No line after the last cell index, Rows - 1, or beyond it.
            if (cellIndex >= elem.Rows - 1)
            {
                return;
            }

            var isLandscape = elem.IsLandscape;
            var pageRect = page.Bounds;
            var lineElem = elem.Cell.Line;
            // Total band depth, e.g. 20 + 30 + 25 + 40 = 115 units from the page edge.
            var offset = elem.Level.Size + elem.Father.Size + elem.Level.Name.Size + elem.Name.Size;
            var content = new LineContent();

            double x, y;
            if (!isLandscape)
            {
                y = pageRect.Top + offset;
                var y2 = pageRect.Bottom;

                if (hanging)
                {
                    // With right edge 800, width 40 and index 2 the line sits at 800 - 120 = 680;
                    // the non-hanging case gives left + 120.
                    x = pageRect.Right - cellSize.Width * (cellIndex + 1);
                    content.SetX1(new Point(x, y)).SetX2(new Point(x, y2));
                }
                else
                {
                    x = pageRect.Left + cellSize.Width * (cellIndex + 1);
                    content.SetX1(new Point(x, y)).SetX2(new Point(x, y2));
                }
            }
            else
            {
                x = pageRect.Left + offset;
                var x2 = pageRect.Right;
                // Landscape cells stack downward, so the separator is horizontal at top + height ×
                // (index + 1), e.g. 50 × 3 = 150 below the top for index 2.
                y = cellSize.Height * (cellIndex + 1) + pageRect.Top;

                content.SetX1(new Point(x, y)).SetX2(new Point(x2, y));
            }

            content.SetElement(lineElem);
            page.Add(content);
        }

        /// <summary>
        /// Adds the line at the end of cell.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="cellIndex">Index of the cell.</param>
        /// <param name="cellSize">Size of the cell.</param>
        protected virtual void AddRowLine(Page page, int cellIndex, Size cellSize)
        {
            // Full-length separator after cellIndex, running across the whole page perpendicular
            // to the cell direction; indices at or past Rows - 1, negative, or beyond the page's
            // LastCellIndex are ignored.
            var elem = this.Context.Model.Details;
            if (cellIndex >= elem.Rows - 1)
            {
                return;
            }

            var isLandscape = elem.IsLandscape;
            var hanging = this.Context.Model.IsLeftOpen;
            if (cellIndex > page.LastCellIndex || cellIndex < 0)
            {
                return;
            }

            var lineElem = elem.Cell.Line;
            var pageRect = page.Bounds;
            var content = new LineContent();
            if (!isLandscape)
            {
                // Same position rule as AddCellLine: hanging counts from the right edge, e.g.
                // right 800, width 40 and index 0 give x = 760.
                var x = hanging ? pageRect.Right - cellSize.Width * (cellIndex + 1) : pageRect.Left + cellSize.Width * (cellIndex + 1);
                content.SetX1(new Point(x, pageRect.Top)).SetX2(new Point(x, pageRect.Bottom));
            }
            else
            {
                var y = cellSize.Height * (cellIndex + 1) + pageRect.Top;
                content.SetX1(new Point(pageRect.Left, y)).SetX2(new Point(pageRect.Right, y));
            }

            content.SetElement(lineElem);
            page.Add(content);
        }

        /// <summary>
        /// Adds the row lines in range.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="endIndex">The end index.</param>
        /// <param name="cellSize">Size of the cell.</param>
        protected virtual void AddRowLineRange(Page page, int startIndex, int endIndex, Size cellSize)
        {
            // Draws a separator after every index from startIndex to endIndex inclusive. In
            // body-only cell mode rows inside a member get only the body-area line, while rows
            // tagged as a member ending still get the full-page line.
            var details = this.Context.Model.Details;
            var endingRows = page
                .TaggedRows
                .Where(x => x.Type == RowType.EndingOfMember)
                .Select(x => x.Index).ToList();

            for (var i = startIndex; i <= endIndex; i++)
            {
                if (details.Cell.IsBodyOnly && !endingRows.Contains(i))
                {
                    this.AddCellLine(page, i, cellSize);
                }
                else
                {
                    this.AddRowLine(page, i, cellSize);
                }
            }
        }

        /// <summary>
        /// Builds the line content.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="endIndex">The end index.</param>
        /// <param name="cellSize">Size of the cell.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="lineElement">The line element.</param>
        protected virtual void BuildLineContent(Page page, int startIndex, int endIndex, Size cellSize, double offset, LineElement lineElement)
        {
            // Draws one band boundary line at distance offset from the page's leading edge,
            // spanning cells startIndex through endIndex; a zero or negative offset means the band
            // is absent, so nothing is drawn.
            if (offset <= 0)
            {
                return;
            }

            var fatherElem = this.Context.Model.Details.Father;
            var hanging = this.Context.Model.IsLeftOpen;

            if (!this.IsLandscape)
            {
                double x1 = 0, x2 = 0, y = page.Top + offset;
                // The horizontal band line runs leftward from the right edge when hanging. With
                // right 800, width 40, start 0 and end 4 it runs from 800 to 600.
                x1 = hanging ? page.Bounds.Right - startIndex * cellSize.Width : page.Left + startIndex * cellSize.Width;
                x2 = hanging ? page.Bounds.Right - (endIndex + 1) * cellSize.Width : page.Left + (endIndex + 1) * cellSize.Width;

                var content = new LineContent().SetX1(new Point(x1, y))
                    .SetX2(new Point(x2, y))
                    .SetElement(lineElement);

                page.Add(content);
            }
            else
            {
                // In landscape a negative start is clamped to cell 0; portrait uses the value as
                // given.
                if (startIndex < 0)
                {
                    startIndex = 0;
                }

                // Landscape bands lie along the left edge, so the line is vertical: with top 0,
                // height 50, start 2 and end 4 it runs from 100 to 250.
                var x = page.Left + offset;
                var y1 = page.Bounds.Top + startIndex * cellSize.Height;
                var y2 = page.Bounds.Top + (endIndex + 1) * cellSize.Height;
                var content = new LineContent().SetX1(new Point(x, y1))
                    .SetX2(new Point(x, y2))
                    .SetElement(lineElement);

                page.Add(content);
            }
        }

        protected virtual void BeginBranch(Page page, MemberGroup group)
        {
            // A branch opens on a new page when the current one is ended; afterwards this.lastPage
            // is used rather than the page argument, since AppendPage has moved it.
            if (IsEnded(page))
            {
                page = this.AppendPage(true);
            }

            // The group starts at the first free cell, which AddBranchTitle then fills with the
            // title when one is set.
            group.StartingPage = this.lastPage;
            group.StartingCellIndex = this.lastPage.LastCellIndex + 1;
            // Title first, then levels, so the level header follows the title row.
            this.AddBranchTitle(page);
            this.AddLevels(this.lastPage, group);
        }

        /// <summary>
        /// Adds the levels.
        /// </summary>
        /// <param name="page">The page.</param>
        protected override void AddLevels(Page page, MemberGroup group)
        {
            base.AddLevels(page, group);
        }

        /// <summary>
        /// 根据上下文内会员构建简介。
        /// </summary>
        /// <returns>页面数组。</returns>
        public override IList<Page> Build()
        {
            // 用世计数
            var lCount = this.Element.Name;
            // Level.Count is overwritten with 1 on the shared element and not restored;
            // CalculateCellSize sets the same value again.
            var zCount = this.Element.Level;
            int cellCount = this.Element.Level.Count; // 每行字宽

            // 为了独立世序分行，统一设为 1
            zCount.Count = 1;

            try
            {
                // 1. 先建立用世的世系图
                var ancestors = this.Context.Options.Ancestors;

                var end = this.Context.Options.EndLevel;
                var start = this.Context.Options.StartLevel;

                // The root group holds the ancestors from StartLevel on, filtered through
                // DetailsHidenMemberFilter.
                var root = MemberGroup.CreateForHang(ancestors, start, new DetailsHidenMemberFilter());

                // 2. 然后开始用世循环，建立分支到树的子节点，直到深度小于用世
                // 2.0 初始化
                this.lastNode = null;

                var group = root;
                var titleElem = this.Element.Title;

                // The first page is created before the loop and carries the main title; levels are
                // not added here because the loop adds them per group or branch.
                this.lastPage = this.AppendPage(true);
                this.AddTitle(this.lastPage);

                // One generation group per pass; a null or empty group ends the layout.
                while (group != null && group.Count > 0)
                {
                    this.Context.SetStatus(string.Format("生成目({0} 至 {1} 世)", group.Start, group.End));

                    this.currentGroup = group;

                    var nodes = group.Nodes;
                    this.lastNode = null;

                    // Groups after the root start a new page only when the current one is ended;
                    // otherwise they continue on it.
                    if (!root.Equals(group))
                    {
                        if (this.IsEnded(this.lastPage))
                        {
                            this.lastPage = this.AppendPage(true);
                        }
                    }

                    if (titleElem.IsBranchEnabled)
                    {
                        // In branch mode the nodes are split by Helper.ToBranches; each branch
                        // sets the group's BranchTitle before BeginBranch draws it, and lastNode
                        // is reset so NodeAdded receives null as the predecessor of each branch's
                        // first node.
                        var branches = Helper.ToBranches(nodes);
                        foreach (var branch in branches)
                        {
                            var branchNodes = branch.Nodes;
                            group.BranchTitle = branch.Title;
                            this.BeginBranch(this.lastPage, group);
                            this.lastNode = null;
                            foreach (var node in branchNodes)
                            {
                                node.Accept(this.visitor);
                            }
                        }
                    }
                    else
                    {
                        // Without branches the levels are added once per group on the current
                        // page.
                        this.AddLevels(this.lastPage, group);
                        foreach (var node in nodes)
                        {
                            node.Accept(this.visitor);
                        }
                    }

                    // 预览时跳出
                    if (end > 0 && group.End >= end)
                    {
                        // A positive EndLevel stops after the group that reaches it, e.g. EndLevel
                        // 10 stops once a group ends at level 10 or later; zero or negative runs
                        // until no members remain.
                        break;
                    }

                    // The next group is built from this group's tail nodes and starts one level
                    // after its end.
                    group = MemberGroup.FromTailsForHang(group.Tails, group.End + 1, new DetailsHidenMemberFilter());
                }

                if (this.lastPage != null)
                {
                    // The listener gets the final page set and the last page once, after all
                    // groups.
                    this.eventListener.Finished(this.Pages, this.lastPage);
                }

                // 5. 返回页面数组。
                return this.Pages.AsReadOnly();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected virtual void OnPageRequested(Page page, bool disableAppendLevels = false)
        {
            var levelElem = this.Element.Level;
            // Adds level headers on a newly requested page only when it has a previous page,
            // levels are always visible, and the page's LastGroup differs from the current group;
            // callers passing disableAppendLevels add levels themselves.
            if (!disableAppendLevels && page.Previous != null && levelElem.IsAlwaysVisible && !this.currentGroup.Equals(page.LastGroup))
            {
                this.AddLevels(page, this.currentGroup);
            }
        }

        protected override Page AppendPage(bool disableAppendLevels = false)
        {
            var levelElem = this.Element.Level;
            // When the last page sits inside a DualPage but is not its Last, layout moves on to
            // parent.Last instead of creating a page.
            if (this.lastPage != null && this.lastPage.Parent is DualPage)
            {
                var parent = this.lastPage.Parent as DualPage;
                if (!this.lastPage.Equals(parent.Last))
                {
                    this.lastPage = parent.Last;
                    this.eventListener.PageAppended(this.lastPage);
                    this.OnPageRequested(this.lastPage, disableAppendLevels);
                    return this.lastPage;
                }
            }

            // Otherwise a new page is created; in both paths lastPage is updated, the listener is
            // notified, and OnPageRequested may add levels.
            var page = this.CreatePage();
            this.lastPage = page;
            this.eventListener.PageAppended(page);
            this.OnPageRequested(this.lastPage, disableAppendLevels);
            return page;
        }

        /// <summary>
        /// Processes the node by tabular way.
        /// </summary>
        /// <param name="node">The node.</param>
        protected virtual void ProcessNodeLevelOne(Node node)
        {
            // Nodes hidden from details, or whose PuMing equals the literal marker, get no cell at
            // all, so the cell index does not advance for them.
            if (node.HideFromDetails || node.Member.PuMing == "缺")
            {
                return;
            }

            var rows = this.Element.Rows;
            var page = this.lastPage;
            // A null or ended page is replaced by a new one, with levels added if OnPageRequested
            // allows.
            if (page == null || this.IsEnded(page))
            {
                page = this.AppendPage();
            }

            this.GetNextRowRect(page);
            // The node claims the first free cell; Page and LastPage both start as this page, and
            // LastPage may move if AppendEmptyRow needs a new page.
            var index = page.LastCellIndex + 1;
            node.CellIndex = index;
            node.Page = page;
            node.LastPage = page;

            var width = this.CellSize.Width;
            var height = this.CellSize.Height;

            double top, left;
            // The cell begins after the level, father and level-name bands; the name band lies
            // inside the cell itself.
            var totalOffset = this.levelSize + this.fatherSize + this.levelNameSize;

            if (!this.IsLandscape)
            {
                top = page.Top + totalOffset;

                if (this.IsRightToLeft)
                {
                    // Right to left, cells fill from the right edge: with right 800, width 40 and
                    // index 2 the cell's left is 680, and Position becomes 680, the leading edge
                    // of the filled area.
                    left = page.Bounds.Right - (index + 1) * width;
                    page.Position = left;
                }
                else
                {
                    // Left to right, with left 0 and index 2 the cell spans 80 to 120, and
                    // Position is its far edge, 120.
                    left = page.Left + index * width;
                    page.Position = left + width;
                }
            }
            else
            {
                // Landscape
                left = page.Left + totalOffset;
                // Landscape cells stack downward; Position becomes the bottom of the new cell.
                top = page.Top + index * height;
                page.Position = top + height;
            }

            // Marked before AddNode so anything it triggers sees the cell as used.
            page.LastCellIndex = index;

            var rect = new Rect(left, top, width, height);
            node.CellBounds = rect;

            page.AddDebugBox(rect);

            try
            {
                this.AddNode(node);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The first placed node fixes the group's start when neither Build nor a branch title
            // has done so; the position is the cell's Right edge when right to left and its Left
            // edge otherwise.
            if (this.currentGroup.StartingPage == null)
            {
                this.currentGroup.StartingPage = page;
                this.currentGroup.StartingCellIndex = node.CellIndex;
                this.currentGroup.StartingPos = this.IsRightToLeft ? node.CellBounds.Right : node.CellBounds.Left;
            }

            // The listener receives the node together with the previously placed one, or null
            // after a reset.
            this.eventListener.NodeAdded(node, this.lastNode);

            // The empty row after the member goes on the node's last page, or on a new page if
            // that one is ended, in which case node.LastPage moves to it.
            if (this.Element.Cell.AppendEmptyRow)
            {
                var destPage = node.LastPage;
                if (this.IsEnded(destPage))
                {
                    destPage = this.AppendPage();
                    node.LastPage = destPage;
                }

                this.AppendEmptyRow(destPage);
            }

            // Remembered so the next NodeAdded call gets this node as its predecessor.
            this.lastNode = node;
        }

        protected virtual void AppendEmptyRow(Page page)
        {
            // Advances the page one step, then tags a row as a member ending; AddRowLineRange and
            // OnGroupDone later give tagged rows a full-page separator. The rectangle is derived
            // from Position as ForwordStep leaves it.
            this.ForwordStep(page);
            Rect rect;
            if (!this.IsLandscape)
            {
                if (this.IsRightToLeft)
                {
                    // Right to left the row's left edge is Position itself; left to right Position
                    // is its far edge, so one cell width is subtracted.
                    rect = new Rect(page.Position, page.Top, this.CellSize.Width, page.Height);
                }
                else
                {
                    rect = new Rect(page.Position - this.CellSize.Width, page.Top, this.CellSize.Width, page.Height);
                }
            }
            else
            {
                rect = new Rect(page.Left, page.Position - this.CellSize.Height, page.Width, this.CellSize.Height);
            }

            // The tag carries the page's LastCellIndex as the row index.
            page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, rect, RowType.EndingOfMember));
        }

        protected virtual void CalculateNameRect(Node node)
        {
            // The name band occupies the start of the cell: its first nameSize units down in
            // portrait, or its first nameSize units across in landscape.
            var cell = node.CellBounds;
            var nameSize = this.Element.Name.Size;
            Rect rect;
            if (!this.IsLandscape)
            {
                rect = new Rect(cell.X, cell.Y, cell.Width, nameSize);
            }
            else
            {
                rect = new Rect(cell.X, cell.Y, nameSize, cell.Height);
            }

            node.Bounds = rect;
        }

        protected virtual void AddNode(Node node)
        {
            // Draws one placed node: its name, the father, level and level-name bands, the outline
            // index and the annotation. CellBounds and Page must already be set, as
            // ProcessNodeLevelOne does.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            var member = node.Member;
            var cell = node.CellBounds;
            var hided = node.HideFromDetails;

            // display name
            var name = StringUtility.Unescape(member.PuMing);
            // The PuMing is unescaped first; AppendGong adds a fixed suffix character.
            if (node.AppendGong)
            {
                name += "公";
            }

            // Hidden or empty names become two spaces, so the name content and its bounds still
            // exist.
            if (hided || string.IsNullOrEmpty(name))
            {
                name = "  ";
            }

            var nameElem = this.Element.Name;
            var upward = !this.IsLandscape;
            // Sets node.Bounds to the name band, which is then adjusted into nameRect.
            this.CalculateNameRect(node);

            var nameRect = node.Bounds;

            // hack for gdi font
            var fontFamily = nameElem.Font.GetTypeface().FontFamily;

            if (nameElem.LineAlignment != ContentAlignment.Center)
            {
                // Off-centre names are narrowed across the text direction by half the extra line
                // spacing plus line thickness: font 20, LineSpacing 1.5 and thickness 2 give (10 +
                // 2) / 2 = 6, taken off each side.
                var offset = nameElem.Line.IsEnabled ? nameElem.Line.Thickness : 0;
                offset = nameElem.Font.FontSize * (nameElem.LineSpacing - 1) + offset;
                offset = offset / 2;
                if (!this.IsLandscape)
                {
                    nameRect.Inflate(-offset, 0);
                }
                else
                {
                    nameRect.Inflate(0, -offset);
                }
            }

            // 用世缩进
            if (nameElem.Alignment == ContentAlignment.Near)
            {
                // Portrait indent moves the name down by whole character heights: font 16, family
                // line spacing 1.25 and Indent 2 give 40 units; landscape uses the font size only.
                if (!this.IsLandscape)
                {
                    var yOffset = nameElem.Font.FontSize * fontFamily.LineSpacing * nameElem.Indent;
                    nameRect.Offset(0, yOffset); // 缩进用世字的整字
                }
                else
                {
                    var xOfffset = nameElem.Font.FontSize * nameElem.Indent;
                    nameRect.Offset(xOfffset, 0);
                }
            }

            // The measured text box replaces both TextBounds and Bounds; AddIndex may move
            // TextBounds later.
            var nameTextRect = TextRenderer.GetBounds(name, nameRect, nameElem.Font, upward, nameElem.Alignment, nameElem.LineAlignment, this.IsRightToLeft);
            node.TextBounds = nameTextRect;
            node.Bounds = nameTextRect;
            node.Page.AddDebugBox(nameTextRect);

            // Band and index contents are added before the name content because AddIndex can push
            // TextBounds down to make room for a page number above the name.
            this.AddFatherName(node);
            this.AddLevelCell(node);
            this.AddLevelNameCell(node);

            if (!node.HideFromOutline)
            {
                this.AddIndex(node);
            }

            // Re-read after AddIndex, which may have shifted it.
            nameRect = node.TextBounds;

            // 总会添加会员姓名
            var nameContent = new TextContent()
                .SetText(name)
                .SetFont(nameElem.Font)
                .SetLocation(nameRect.Location)
                .SetVertical(upward);

            node.Page.Add(nameContent);

            // 调用化的插件方法
            this.Context.NotifyDetailsNodeAdded(node);

            // 全文
            try
            {
                // Hidden members get no annotation; any failure is rethrown with the member's
                // PuMing in the message and the original exception as inner.
                if (!hided && this.annotationStrategy != null)
                {
                    this.annotationStrategy.Execute(node);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("生成 [" + member.PuMing + "] 简介出现异常", ex);
            }
        }

        private IEnumerable<IContent> BuildSpouseContent(Spouse spouse, Rect rect)
        {
            // Spouse factory handed to the annotation strategy; returns the contents for one
            // spouse placed in rect. The relationship name comes from the context and, when there
            // is a father band, goes in its own box in front of rect; otherwise it is prefixed to
            // the spouse's PuMing.
            var list = new List<IContent>();
            var spouseElem = this.Element.Body.Spouse;
            var font = spouseElem.Font;
            var name = this.Context.GetSpouseshipName(spouse.Relationship);

            Rect textRect;

            var puMing = spouse.PuMing;
            // With a father band, an empty relationship name adds nothing and the PuMing stays
            // unchanged.
            if (this.fatherSize > 0)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    font = spouseElem.Spouseship.Font;

                    Rect nameRect;
                    if (!this.IsLandscape)
                    {
                        // The box starts fatherSize + levelNameSize before rect's top and is
                        // fatherSize deep, e.g. top 115 with sizes 30 and 25 gives a box from 60
                        // to 90.
                        nameRect = new Rect(rect.X, rect.Top - this.fatherSize - this.levelNameSize, rect.Width, this.fatherSize);
                    }
                    else
                    {
                        nameRect = new Rect(rect.X - this.fatherSize - this.levelNameSize, rect.Top, this.fatherSize, rect.Height);
                    }

                    textRect = TextRenderer.GetBounds(name, nameRect, font, !this.IsLandscape, ContentAlignment.Center, ContentAlignment.Center, false);

                    var nameContent = new TextContent()
                        .SetFont(font)
                        .SetText(name)
                        .SetLocation(textRect.Location)
                        .SetVertical(!this.IsLandscape);

                    list.Add(nameContent);
                }
            }
            else
            {
                // No father band, so the relationship text is joined directly in front of the
                // PuMing; a null relationship name adds nothing.
                puMing = name + spouse.PuMing;
            }

            // 谱名
            font = spouseElem.Font;
            // The PuMing, possibly prefixed, is centred in rect with the spouse font; the
            // relationship font is used only for the separate box.
            textRect = TextRenderer.GetBounds(puMing, rect, font, !this.IsLandscape, ContentAlignment.Center, ContentAlignment.Center, false);

            var puMingContent = new TextContent()
                .SetFont(font)
                .SetText(puMing)
                .SetLocation(textRect.Location)
                .SetVertical(!this.IsLandscape);

            list.Add(puMingContent);

            // 世数不是数字，需要加本名。
            var isDigit = this.Element.Level.Name.Format != LevelNameFormat.Default;
            // The spouse's own Name goes in the levelNameSize box just before rect when that band
            // exists and the level-name format is anything but Default; this text is always set
            // vertical.
            if (this.levelNameSize > 0 && isDigit && !string.IsNullOrEmpty(spouse.Name))
            {
                Point point;
                Size size;
                if (!this.IsLandscape)
                {
                    point = new Point(rect.X, rect.Top - this.levelNameSize);
                    size = new Size(rect.Width, this.levelNameSize);
                }
                else
                {
                    point = new Point(rect.Left - this.levelNameSize, rect.Top);
                    size = new Size(this.levelNameSize, rect.Height);
                }

                var levelNameRect = new Rect(point, size);
                font = this.Element.Level.Name.Font;

                var nameContent = new MultilineTextContentBuilder()
                    .SetAlignment(ContentAlignment.Center)
                    .SetLineAlignment(ContentAlignment.Center)
                    .SetFont(font)
                    .SetDirectionVertical(true)
                    .SetRightToLeft(this.IsRightToLeft)
                    .SetText(spouse.Name)
                    .SetBounds(levelNameRect)
                    .Build();

                list.Add(nameContent);
            }

            return list;
        }

        protected virtual bool EnsurePageAvailable(ref Page page, double columns = 1)
        {
            // Returns true when page can take columns more cells; otherwise page is replaced
            // through ref by AppendPage and false is returned, including when page was null.
            if (page == null)
            {
                page = this.AppendPage();
                return false;
            }

            // With Rows 20 and columns 1, LastCellIndex 17 passes (18 < 19) while 18 appends a
            // page (19 >= 19).
            if (page.LastCellIndex + columns >= this.Element.Rows - 1)
            {
                page = this.AppendPage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 添加会员索引。
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected virtual AnchorableIndexContent AddIndex(Node node)
        {
            // Adds the outline page number for the node's member; returns null without drawing
            // when the index element is disabled or the member has no outline page.
            var element = this.Element.Name.Index;
            if (!element.IsEnabled)
            {
                return null;
            }

            var index = element;
            var member = node.Member;
            Rect rect;

            rect = node.TextBounds;
            var page = this.Context.GetOutlinePage(node.Member.Id);
            if (page == null)
            {
                return null;
            }

            var outlinePageNumber = page.Number.ToString();

            // append index glyph
            if (element.Glyph != null)
            {
                // The glyph, when set, precedes the number text.
                outlinePageNumber = index.Glyph.ToString() + outlinePageNumber;
            }

            var bound = TextRenderer.GetBounds(outlinePageNumber, rect, index, index.Anchor, false);
            // Top-anchored numbers in portrait sit above the name: the name's text box moves down
            // by the number's height, e.g. 12 units, and node.Bounds grows to cover it; elsewhere
            // the number's own bounds are merged into node.Bounds.
            if (index.Anchor == ContentAnchor.Top && !this.IsLandscape)
            {
                // 名字之上的页码
                bound.Y = rect.Y;
                rect.Y += bound.Height;
                node.TextBounds = rect;
                node.Bounds = Rect.Union(node.Bounds, rect);
            }
            else
            {
                // 添加到名字以后
                node.Bounds = Rect.Union(node.Bounds, bound);
            }

            // The content stores the name rectangle, shifted in the top-anchored case, as its
            // relative rect.
            var indexContent = new AnchorableIndexContent()
                .SetElement(index)
                .SetRelativeRect(rect)
                .SetNumber(page.Number);

            node.Page.Add(indexContent);
            return indexContent;
        }

        protected virtual void AddNextIndex(Node node, AnchorableIndexContent indexContent)
        {
            // Adds a second, sample-text index next to the name and registers it in
            // indexNextMapping under the member id; a disabled element adds nothing.
            var element = this.Element.Name.NextIndex;
            if (!element.IsEnabled)
            {
                return;
            }

            var member = node.Member;
            // The text is a sample from the context rather than a real page number.
            var number = this.Context.GetIndexSampleText(element);
            Rect rect;

            rect = node.TextBounds;
            var bound = TextRenderer.GetBounds(number, rect, element, element.Anchor, false);
            if (element.Anchor == ContentAnchor.Top && !this.IsLandscape)
            {
                // 横线框已经算好了，加进名字矩形里就好了，只有居上的才需要加，居中和居下的在名字之后添加。也不需要移动名字。
                bound.Y = rect.Y;
                // Top-anchored in portrait: as in AddIndex, the name text moves down by the index
                // height.
                rect.Y += bound.Height;
                node.TextBounds = rect;
                node.Bounds = Rect.Union(node.Bounds, rect);

                // A bottom-anchored page index stored relative to the old name box is moved down
                // the same amount so it stays below the moved name.
                if (indexContent != null && indexContent.Element.Anchor == ContentAnchor.Bottom)
                {
                    var rect2 = indexContent.RelativeRect;
                    rect2.Y += bound.Height;
                    indexContent.SetRelativeRect(rect2);
                }
            }
            else
            {
                // 统一加到横线框右边。
                rect = node.Bounds;
                // Other anchors measure against node.Bounds, which already includes the name and
                // any earlier index.
                bound = TextRenderer.GetBounds(number, rect, element, element.Anchor, false);
                node.Bounds = Rect.Union(node.Bounds, bound);
            }

            var indexContent2 = new AnchorableIndexContent()
                .SetElement(element)
                .SetRelativeRect(rect);

            node.Page.Add(indexContent2);
            this.indexNextMapping.Add(member.Id, indexContent2);
        }

        protected override Size CalculateCellSize(Rect pageRect)
        {
            // Forces Level.Count to 1 and caches the band sizes used elsewhere; cells split the
            // page along one axis by Rows, and the bands are taken off the other axis.
            this.Element.Level.Count = 1;
            this.fatherSize = this.Element.Father.Size;
            this.levelNameSize = this.Element.Level.Name.Size;
            this.levelSize = this.Element.Level.Size;
            this.nameSize = this.Element.Name.Size;
            var s = fatherSize + this.levelNameSize + levelSize;
            var height = pageRect.Height;
            var width = pageRect.Width;
            var rows = Element.Rows;

            if (!this.IsLandscape)
            {
                // Portrait: page 800 × 1000, Rows 20 and bands 20 + 30 + 25 = 75 give cells 40
                // wide and 925 tall; the name band is inside the cell.
                return new Size(width / rows, height - s);
            }
            else
            {
                return new Size(width - s, height / rows);
            }
        }

        protected virtual void AddLevelCell(Node node)
        {
            // Draws the level text in the first band; a zero or negative level size skips it.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            var levelElem = this.Element.Level;
            if (levelElem.Size <= 0)
            {
                return;
            }

            var member = node.Member;

            // 获取单元格内容
            var level = Helper.FormatLevel(member.Level, levelElem.Format);

            // 添加前缀后缀
            if (!string.IsNullOrEmpty(levelElem.Prefix))
            {
                // The prefix applies under Always, or under BeforeTen only when the level is at
                // most 10, since && binds tighter than ||.
                if (levelElem.PrefixCondition == LevelPrefixCondition.Always || levelElem.PrefixCondition == LevelPrefixCondition.BeforeTen && member.Level <= 10)
                {
                    level = levelElem.Prefix + level;
                }
            }

            // The suffix is appended whenever it is non-empty.
            if (!string.IsNullOrEmpty(levelElem.Suffix))
            {
                level += levelElem.Suffix;
            }

            var cellRect = node.CellBounds;

            var page = node.Page;

            double innerOffset = 0;

            Point pos;
            Size size;
            if (!this.IsLandscape)
            {
                // The band starts at the page edge and is aligned with the cell across.
                pos = new Point(cellRect.X, (page.Top + innerOffset));
                size = new Size(this.CellSize.Width, this.levelSize);
            }
            else
            {
                pos = new Point(page.Left + innerOffset, node.CellBounds.Top);
                size = new Size(this.levelSize, this.CellSize.Height);
            }

            var levelRect = new Rect(pos, size);

            // 世没有默认字模，横排可 TextOrientation 世世，数字则是横排。
            var upward = !this.IsLandscape;
            // Digit levels are laid out horizontally even in portrait.
            if (levelElem.Format == LevelFormat.Digit)
            {
                upward = false;
            }

            var levelContent = new MultilineTextContentBuilder()
                .SetAlignment(ContentAlignment.Center)
                .SetLineAlignment(ContentAlignment.Center)
                .SetFont(levelElem.Font)
                .SetDirectionVertical(upward)
                .SetRightToLeft(this.IsRightToLeft)
                .SetText(level)
                .SetBounds(levelRect)
                .Build();

            page.Add(levelContent);
        }

        protected virtual void AddLevelNameCell(Node node)
        {
            // Chooses the text by format: Default uses the context's level name plus suffix; Union
            // puts the member's Name over the suffixed level name in parentheses, or falls back to
            // either part alone; Name uses only the member's Name. Empty text draws nothing.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            var levelNameElem = this.Element.Level.Name;
            var member = node.Member;
            var format = levelNameElem.Format;

            string nameStr = null;
            var isUnion = false;
            switch (format)
            {
                case LevelNameFormat.Default:
                    {
                        var defaultName = this.Context.GetLevelName(member.Level);
                        nameStr = defaultName.HasValue ? defaultName.Value.ToString() : null;
                        if (!string.IsNullOrEmpty(nameStr) && !string.IsNullOrEmpty(levelNameElem.Suffix))
                        {
                            nameStr += levelNameElem.Suffix;
                        }

                        break;
                    }

                case LevelNameFormat.Union:
                    {
                        var defaultName = this.Context.GetLevelName(member.Level);
                        nameStr = defaultName.HasValue ? defaultName.Value.ToString() : null;
                        if (!string.IsNullOrEmpty(nameStr))
                        {
                            if (!string.IsNullOrEmpty(levelNameElem.Suffix))
                            {
                                nameStr += levelNameElem.Suffix;
                            }

                            if (!string.IsNullOrEmpty(member.Name))
                            {
                                isUnion = true;
                                // E.g. Name A with level name 12 gives A, a line break, then (12),
                                // which is drawn through the multiline builder.
                                nameStr = member.Name + "\n(" + nameStr + ")";
                            }
                        }
                        else
                        {
                            nameStr = member.Name;
                        }

                        break;
                    }

                case LevelNameFormat.Name:
                    {
                        nameStr = member.Name;
                        break;
                    }
            }

            // 只有默认世名（数字除外）设置为空的时候会出现world
            if (string.IsNullOrEmpty(nameStr))
            {
                return;
            }

            var cellRect = node.CellBounds;

            var page = node.Page;
            // The band lies after the level and father bands.
            var innerOffset = this.fatherSize + this.levelSize;

            Point pos;
            Size size;
            if (!this.IsLandscape)
            {
                pos = new Point(cellRect.X, page.Top + innerOffset);
                size = new Size(this.CellSize.Width, this.levelNameSize);
            }
            else
            {
                pos = new Point(page.Left + innerOffset, node.CellBounds.Top);
                size = new Size(this.levelNameSize, this.CellSize.Height);
            }

            var levelRect = new Rect(pos, size);

            page.AddDebugBox(levelRect);

            // Single-line text is centred by hand: band width 40 and measured width 20 give a
            // 10-unit inset; the Union case centres through the builder instead.
            var actualSize = TextRenderer.Measure(nameStr, levelNameElem.Font, !this.IsLandscape);
            var xOffset = (size.Width - actualSize.Width) / 2;
            var yOffset = (size.Height - actualSize.Height) / 2;

            pos.Offset(xOffset, yOffset);

            if (!isUnion)
            {
                // 默认，数字
                var nameContent = new TextContent()
                    .SetFont(levelNameElem.Font)
                    .SetText(nameStr)
                    .SetVertical(!this.IsLandscape)
                    .SetLocation(pos);

                page.Add(nameContent);
            }
            else
            {
                // 本名
                var nameContent = new MultilineTextContentBuilder()
                    .SetAlignment(ContentAlignment.Center)
                    .SetLineAlignment(ContentAlignment.Center)
                    .SetFont(levelNameElem.Font)
                    .SetDirectionVertical(!this.IsLandscape)
                    .SetRightToLeft(this.IsRightToLeft)
                    .SetText(nameStr)
                    .SetBounds(levelRect)
                    .Build();

                page.Add(nameContent);
            }
        }

        protected override void AddFatherName(Node node)
        {
            // Writes the father's name from the naming strategy into the band after the level
            // band; nothing is drawn when the band size is zero or less or the name is empty.
            var member = node.Member;
            var fatherElem = this.Element.Father;
            var cellRect = node.CellBounds;
            var page = node.Page;
            var size = fatherElem.Size;
            if (size <= 0)
            {
                return;
            }

            if (fatherElem.Line.IsEnabled && fatherElem.Line.Thickness > 0)
            {
                // With a father line enabled the band loses half the line thickness, e.g. 30 with
                // thickness 4 becomes 28, keeping the text off the line drawn at the band's far
                // boundary.
                size -= fatherElem.Line.Thickness / 2;
            }

            // The father band sits below the level band.
            Rect nameRect;
            if (!this.IsLandscape)
            {
                nameRect = new Rect(cellRect.X, page.Top + this.levelSize, cellRect.Width, size);
            }
            else
            {
                nameRect = new Rect(page.Left + this.levelSize, cellRect.Top, size, cellRect.Height);
            }

            // 横排默认文字垂直。
            var upward = !this.IsLandscape;
            // An explicit TextOrientation overrides the default of vertical in portrait and
            // horizontal in landscape.
            if (fatherElem.TextOrientation == TextOrientation.Vertical)
            {
                upward = true;
            }
            else if (fatherElem.TextOrientation == TextOrientation.Horizontal)
            {
                upward = false;
            }

            var parent = member.Parent;
            var fatherName = this.fatherNamingStrategy.GetName(node);
            if (string.IsNullOrEmpty(fatherName))
            {
                return;
            }

            var alignment = fatherElem.Alignment;

            // Right to left applies only in portrait.
            var rightToLeft = !this.IsLandscape && this.IsRightToLeft;

            var fatherContent = new MultilineTextContentBuilder()
                .SetAlignment(alignment)
                .SetLineAlignment(fatherElem.LineAlignment)
                .SetFont(fatherElem.Font)
                .SetDirectionVertical(upward)
                .SetRightToLeft(rightToLeft)
                .SetText(fatherName)
                .SetBounds(nameRect)
                .Build();
            page.Add(fatherContent);
        }

        protected virtual AnchorableIndexContent CreateFatherIndex(MultilineTextContent fatherContent, int pageNumber)
        {
            // Builds an outline index for a father name and shifts fatherContent along y to make
            // room: a bottom anchor moves centred text up half the index height and far-aligned
            // text up the whole height, a top anchor moves centred text down half and near-aligned
            // text down the whole. With height 12 that is 6 or 12 units. Returns null when
            // disabled.
            var fatherBounds = fatherContent.Bounds;
            var fatherElem = this.Element.Father;
            var indexElem = fatherElem.Index;
            if (!indexElem.IsEnabled)
            {
                return null;
            }

            var index = indexElem;
            var outlinePageNumber = pageNumber.ToString();
            if (indexElem.Glyph != null)
            {
                outlinePageNumber = index.Glyph + outlinePageNumber;
            }

            var rect = TextRenderer.GetBounds(outlinePageNumber, fatherBounds, index, indexElem.Anchor, false);
            if (indexElem.Anchor == ContentAnchor.Bottom)
            {
                if (fatherElem.Alignment == ContentAlignment.Center)
                {
                    fatherContent.Offset(0, -rect.Height / 2);
                }
                else if (fatherElem.Alignment == ContentAlignment.Far)
                {
                    fatherContent.Offset(0, -rect.Height);
                }
            }
            else if (indexElem.Anchor == ContentAnchor.Top)
            {
                if (fatherElem.Alignment == ContentAlignment.Center)
                {
                    fatherContent.Offset(0, rect.Height / 2);
                }
                else if (fatherElem.Alignment == ContentAlignment.Near)
                {
                    fatherContent.Offset(0, rect.Height);
                }
            }

            // The index is placed relative to the father bounds read before any offset, and is
            // returned without being added to a page.
            var indexContent = new AnchorableIndexContent().SetElement(indexElem).SetRelativeRect(fatherBounds).SetNumber(pageNumber);
            return indexContent;
        }

        protected virtual void AddBranchTitle(Page page)
        {
            // Draws the group's branch title in the next row and consumes that row; nothing
            // happens when the title is empty.
            var titleElem = this.Element.Title;
            var branchtTitle = this.currentGroup.BranchTitle;

            if (string.IsNullOrEmpty(branchtTitle))
            {
                return;
            }

            var rowRect = this.GetNextRowRect(page);

            var cellWidth = this.CellSize.Width;
            var cellHeight = this.CellSize.Height;
            // The title takes the cell after the last used one.
            var columns = page.LastCellIndex + 1;

            var rect = rowRect;

            if (!this.IsLandscape)
            {
                // IsBodyAreaOnly skips the father and level bands, as GetTitleRect does.
                if (titleElem.IsBodyAreaOnly)
                {
                    rect.Y += this.fatherSize + this.levelSize;
                    rect.Height -= (this.fatherSize + this.levelSize);
                }

                if (titleElem.Alignment == ContentAlignment.Near)
                {
                    if (titleElem.Indent > 0)
                    {
                        var yOffset = titleElem.Indent * titleElem.Font.FontSize * titleElem.Font.GetTypeface().FontFamily.LineSpacing;
                        rect.Y += yOffset;
                        rect.Height -= yOffset;
                    }
                }

                // Position moves one cell in the growth direction, leftward when right to left.
                if (this.IsRightToLeft)
                {
                    page.Position -= cellWidth;
                }
                else
                {
                    page.Position += cellWidth;
                }
            }
            else
            {
                if (titleElem.IsBodyAreaOnly)
                {
                    rect.X += this.fatherSize + this.levelSize;
                    rect.Width -= (this.fatherSize + this.levelSize);
                }

                page.Position += cellHeight;
                if (titleElem.Alignment == ContentAlignment.Near)
                {
                    if (titleElem.Indent > 0)
                    {
                        var xOffset = titleElem.Indent * titleElem.Font.FontSize;
                        rect.X += xOffset;
                        rect.Width -= xOffset;
                    }
                }
            }

            var content = new MultilineTextContentBuilder()
                .SetText(branchtTitle)
                .SetBounds(rect)
                .SetFont(titleElem.Font)
                .SetLineSpacing(titleElem.LineSpacing)
                .SetLineAlignment(titleElem.LineAlignment)
                .SetAlignment(titleElem.Alignment)
                .SetDirectionVertical(!this.IsLandscape)
                .SetRightToLeft(this.IsRightToLeft)
                .Build();

            page.Add(content);
            // The title row is now the last used cell, so the first member follows it.
            page.LastCellIndex = columns;

            // If the group has no start yet, the title row becomes its start.
            if (this.currentGroup.StartingPage == null)
            {
                this.currentGroup.StartingPage = page;
                this.currentGroup.StartingCellIndex = page.LastCellIndex;
                this.currentGroup.StartingPos = page.Position;
            }

            // ContentStart records the position just past the title.
            page.ContentStart = page.Position;
            // Tagged as a title row with the full row rectangle, not the trimmed one.
            page.TaggedRows.Add(new TaggedRow(columns, rowRect, RowType.Title));
        }
    }
}
