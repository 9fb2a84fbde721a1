/*
 * Lays out a one-family genealogy details table. Each member gets one cell: a column in vertical
 * layout, a row in landscape. Across each cell sit header zones for generation, father's name,
 * generation name and personal name, followed by a body that the annotation strategy fills. Build
 * walks generation groups from the context options and sends every node through the visitor to
 * ProcessNodeLevelOne, which takes the next cell on the last page, appending pages when one is
 * ended; AddNode then draws the name and header cells. CalculateCellSize must run before
 * Initialize, because it fills the zone-size fields that Initialize passes on, and OnGroupDone
 * draws a group's rules afterwards from the recorded starting page and cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.ViewModels;
using LorneTro.Utils;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace LorneTro.Typographics.Builder
{
    // 构建单户简介。
    internal class OneFamilyDetailsBuilder : AbstractDetailsBuilder
    {
        /// <summary>
        /// Set only by Build(group, lastPage, pages); when non-null it replaces the base collection
        /// as the target of Pages.
        /// </summary>
        private PageCollection pages;
        /// <summary>
        /// Group being laid out. ProcessNodeLevelOne and AddBranchTitle record its starting page,
        /// cell and position the first time it gets a cell without a start.
        /// </summary>
        private MemberGroup currentGroup;
        /// <summary>
        /// Previous node added, passed to the event listener with each new node; reset to null at
        /// the start of every group and branch.
        /// </summary>
        private Node lastNode;
        /// <summary>
        /// Zone sizes copied from the element by CalculateCellSize. Offsets in this class sum them
        /// in the order level, father, generation name, name.
        /// </summary>
        private double fatherSize, levelSize, levelNameSize, nameSize;
        Page lastPage;
        /// <summary>
        /// Created in Initialize around ProcessNodeLevelOne; every node accepted by Build is handed
        /// to it.
        /// </summary>
        private IVisitor visitor;
        private int? limit;

        /// <summary>
        /// 最后一页页面
        /// </summary>
        public override Page LastPage
        {
            // Setting the last page also forgets the previous node and empties Pages, so a builder
            // moved to another page starts with an empty page list.
            get { return lastPage; }
            internal set { lastPage = value; lastNode = null; this.Pages.Clear(); }
        }

        /// <summary>
        /// Uses the collection passed to Build(group, lastPage, pages) once one was given, and the
        /// base collection before that.
        /// </summary>
        protected override PageCollection Pages
        {
            get
            {
                if( this.pages != null ) return pages;
                return base.Pages;
            }
        }
       
        /// <summary>
        /// 获取标题行的区域。
        /// </summary>
        protected override Rect GetTitleRect(Page page, out Rect rowRect)
        {
            // Takes the next row's rectangle and narrows it. A title limited to the body area
            // skips the father and level zones, and a near-aligned indent skips further. Example
            // in vertical layout: father 30 and level 20 move Y down by 50 and cut Height by 50.
            // rowRect hands back the row before narrowing.
            var element = Element.Title;
            rowRect = this.GetNextRowRect(page);
            var result = rowRect;
            // Only the father and level zones form this offset; the generation-name zone is not
            // part of it.
            double offsetSize = fatherSize + levelSize;
            if (element.IsBodyAreaOnly && offsetSize > 0)
            {
                // Zones stack along Y in vertical layout and along X in landscape, so only that
                // axis is narrowed.
                if (!IsLandscape)//纵排从下往上写
                {
                    result.Y += offsetSize;
                    result.Height -= offsetSize;
                }
                else
                {
                    result.X += offsetSize;
                    result.Width -= offsetSize;
                }
            }
            if (element.Indent > 0)
            {
                if (!IsLandscape)
                {
                    if (element.Alignment == ContentAlignment.Near)
                    {
                        if (element.Indent > 0)
                        {
                            // Vertical text advances by font size times the family's line spacing
                            // per indent unit, e.g. indent 2, 12 pt, spacing 1.2 gives 28.8; the
                            // landscape branch below uses font size alone.
                            var offset = element.Indent * element.Font.FontSize * element.Font.GetTypeface().FontFamily.LineSpacing;
                            result.Y += offset;
                            result.Height -= offset;
                        }
                    }
                }
                else
                {
                    if (element.Alignment == ContentAlignment.Near)
                    {
                        if (element.Indent > 0)
                        {
                            var offset = element.Indent * element.Font.FontSize;
                            result.X += offset;
                            result.Width -= offset;
                        }
                    }
                }
            }

            return result;
        }

      

        protected override void Initialize()
        {
            // Base setup runs first. The zone-size fields read below must already hold values from
            // CalculateCellSize.
            base.Initialize();
            // Only a tabular body strategy is configured here; any other annotation strategy is
            // used as it is.
            var tabularBodyStrategy = AnnotationStrategy as Internal.TabularBodyStrategy;
            if( tabularBodyStrategy != null )
            {
                tabularBodyStrategy.SetSpouseFactory(this.BuildSpouseContent);
                tabularBodyStrategy.SetContext(this.Context);
                // The body starts after all four header zones and the name cell after the first
                // three. Example: level 20, father 30, generation name 25 and name 40 give a body
                // offset of 115 and a name-cell offset of 75.
                double offset = levelNameSize + levelSize + nameSize + fatherSize;
                tabularBodyStrategy.SetBodyOffset(offset);
                double offset2 = levelNameSize + levelSize + fatherSize;
                tabularBodyStrategy.SetNameCellOffset(offset2);
                // Under any generation-name format other than Default, AddLevelNameCell shows
                // member.Name in the generation-name zone, so the body strategy is told to leave
                // the name out.
                bool hidenName = Element.Level.Name.Format != LevelNameFormat.Default;
                tabularBodyStrategy.SetHideNameFromBody(hidenName);
            }


            this.visitor = new ParentFirstVisitor(this.ProcessNodeLevelOne);

            // The listener gets the cell and zone sizes now; pages, nodes and the end of the build
            // are reported to it later.
            var myListener = new Internal.OneFamilyDetailsBuilderEventListener();
            myListener.SetCellSize( CellSize );
            myListener.SetFatherSize( fatherSize );
            myListener.SetLevelNameSize( levelNameSize ); 
            myListener.SetLevelSize( levelSize );
            myListener.SetNameSize( Element.Name.Size );
            myListener.SetModel( Context.Model );
            this.eventListener = myListener;
        }

        internal virtual void FillLastPageGridLines( Page lastPage = null )
        {
            // Falls back to the builder's current last page. Nothing happens unless the listener
            // is the one-family listener created by Initialize.
            if( lastPage == null ) lastPage = this.lastPage;
            var myListener = eventListener as Internal.OneFamilyDetailsBuilderEventListener;
            if( myListener != null ) myListener.FillLastPageWithGridlines( lastPage );
        }

        public virtual IList<Page> Build( MemberGroup group, Page lastPage, PageCollection pages )
        {
            // Continues an existing layout with one more group. If the given page still has room,
            // layout resumes on it: the cell size is recomputed from its bounds, which also
            // refreshes the zone fields, and Initialize reruns with them. Otherwise a fresh page
            // is appended and the group starts at its first free cell.
            if (lastPage == null) throw new ArgumentNullException("lastPage");
            this.pages = pages;
            // The group's first cell follows the page's last used one; e.g. LastCellIndex 7 gives
            // 8.
            int cellIndex = lastPage.LastCellIndex + 1;
            if( !this.IsEnded(lastPage) )
            {
                this.lastPage = lastPage;
                this.CellSize = this.CalculateCellSize(lastPage.Bounds);
                this.Initialize();
            }
            else
            {

                // AppendPage makes the new page this.lastPage. CellSize and the visitor are not
                // recomputed on this path.
                lastPage = this.AppendPage(true);
                this.AddLevels(lastPage, group);
                cellIndex = lastPage.LastCellIndex;
                // A fresh page with no used cell reports a negative index, so the start is clamped
                // to cell 0.
                if( cellIndex < 0 ) cellIndex = 0;
            }
            // Recording the start before any node is visited lets OnGroupDone draw the group's
            // rules from here. ProcessNodeLevelOne then leaves the start alone, since StartingPage
            // is already set.
            this.currentGroup = group;
            this.currentGroup.StartingPage = this.LastPage;
            this.currentGroup.StartingCellIndex = cellIndex;
            this.currentGroup.StartingPos = this.LastPage.Position;
            foreach (var node in group.Nodes) node.Accept(this.visitor);
            // Rules are drawn only after every node of the group has its cell, because their
            // extent depends on where the group ended.
            this.OnGroupDone(group);
            // Returns the active page collection read only.
            return this.Pages.AsReadOnly();
        }

        protected virtual void OnGroupDone( MemberGroup group )
        {
            // Draws the rules for a finished group. Zone rules sit at cumulative offsets: level,
            // plus father, plus generation name, plus name. Sizes 20, 30, 25, 40 give rules at 20,
            // 50, 75 and 115. Row separators follow the cell mode: per-row modes get one after
            // every row, other modes only after rows tagged as a member's end.
            var cellSize = this.CellSize;
            var startPage = group.StartingPage;
            var details = Element;
            var fatherElement = details.Father;
            var lineElement = details.Cell.Line;
            // A separator before the group's first cell parts it from earlier content; a group
            // starting at cell 0 gets none.
            var prevCellIndex = group.StartingCellIndex - 1;
            if( prevCellIndex >= 0 )
            {
                this.AddRowLine( startPage, prevCellIndex, cellSize );
            }

            var levelOffset = details.Level.Size;
            var fatherOffset = fatherElement.Size + levelOffset;
            var levelNameOffset = details.Level.Name.Size + fatherOffset;
            var nameOffset = levelNameOffset + details.Name.Size;

            var startIndex = group.StartingCellIndex;
            var nameElement = details.Name;
            var levelElement = details.Level;
            var levelNameElement = levelElement.Name;
            var cellElement = details.Cell;

            var endIndex = 0;
            // Whole group on one page: rules run from the start cell to the page's last used cell.
            if (startPage.Equals(lastPage))
            {
                endIndex = startPage.LastCellIndex;
                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness >0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, levelOffset, levelElement.Line);
                }

                if (fatherElement.Line.IsEnabled && fatherElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, fatherOffset, fatherElement.Line);
                }

                if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, levelNameOffset, levelNameElement.Line);
                }
                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, nameOffset, nameElement.Line);
                }

                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                {
                    if (cellElement.Mode == TabularCellMode.PerRow || cellElement.Mode == TabularCellMode.Per2Row)//单代人只显示世代行
                    {
                        this.AddRowLineRange(startPage, startIndex, endIndex, cellSize);
                    }
                    else
                    {
                        // Only rows tagged EndingOfMember by AppendEmptyRow get separators, so a
                        // member's rows are not divided from each other.
                        var list = startPage.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList();
                        list.ForEach(x => this.AddRowLine(startPage, x.Index, CellSize));
                    }
                }
                return;
            }
            else
            {

                // Group spread over several pages: the starting page is ruled from the start cell
                // through its final row, Rows - 1.
                endIndex = details.Rows - 1;
                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, levelOffset, levelElement.Line);
                }

                if (fatherElement.Line.IsEnabled && fatherElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, fatherOffset, fatherElement.Line);
                }

                if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, levelNameOffset, levelNameElement.Line);
                }

                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(startPage, startIndex, endIndex, cellSize, nameOffset, nameElement.Line);
                }
                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                {
                    if (cellElement.Mode == TabularCellMode.PerRow || cellElement.Mode == TabularCellMode.Per2Row)//单代人只显示世代行
                    {
                        this.AddRowLineRange(startPage, startIndex, endIndex, cellSize);
                    }
                    else
                    {
                        var list = startPage.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList();
                        foreach (var item in list)
                        {
                            AddRowLine(startPage, item.Index, CellSize);
                        }
                    }
                }


                // The last page is ruled from cell 0 to its last used cell.
                endIndex = lastPage.LastCellIndex;
                startIndex = 0;
                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, startIndex, endIndex, cellSize, levelOffset, levelElement.Line);
                }

                if (fatherElement.Line.IsEnabled && fatherElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, startIndex, endIndex, cellSize, fatherOffset, fatherElement.Line);
                }

                if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, startIndex, endIndex, cellSize, levelNameOffset, levelNameElement.Line);
                }

                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                {
                    this.BuildLineContent(lastPage, startIndex, endIndex, cellSize, nameOffset, nameElement.Line);
                }


                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                {
                    if (cellElement.Mode == TabularCellMode.PerRow || cellElement.Mode == TabularCellMode.Per2Row)//单代人只显示世代行
                    {
                        this.AddRowLineRange(lastPage, startIndex, endIndex, cellSize);
                    }
                    else
                    {
                        var list = lastPage.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList();
                        foreach (var item in list)
                        {
                            AddRowLine(lastPage, item.Index, CellSize);
                        }
                    }
                }

                // Pages strictly between the first and last are ruled over every row by walking
                // the Next chain. The loop also stops if the chain ends before reaching the last
                // page.
                if( lastPage.Equals(startPage.Next)) return;
                var page = startPage.Next;
                endIndex = details.Rows - 1;
                while( page!= null && !lastPage.Equals(page) )
                {
                    if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                    {
                        this.BuildLineContent(page, startIndex, endIndex, cellSize, levelOffset, levelElement.Line);
                    }

                    if (fatherElement.Line.IsEnabled && fatherElement.Line.Thickness > 0)
                    {
                        this.BuildLineContent(page, startIndex, endIndex, cellSize, fatherOffset, fatherElement.Line);
                    }

                    if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                    {
                        this.BuildLineContent(page, startIndex, endIndex, cellSize, levelNameOffset, levelNameElement.Line);
                    }

                    if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                    {
                        this.BuildLineContent(page, startIndex, endIndex, cellSize, nameOffset, nameElement.Line);
                    }

                    if (lineElement.IsEnabled && lineElement.Thickness > 0)
                    {
                        if ( cellElement.Mode == TabularCellMode.PerRow || cellElement.Mode == TabularCellMode.Per2Row)//单代人只显示世代行
                        {
                            this.AddRowLineRange(page, startIndex, endIndex, cellSize);
                        }
                        else
                        {
                            var list = page.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList();
                            foreach (var item in list)
                            {
                                AddRowLine(page, item.Index, CellSize);
                            }
                        }

                    }
                    page = page.Next;
                }


            }

            // Clears the start marks so a following group can record its own, and drops the last
            // page's row tags used above.
            group.StartingPage = null;
            group.StartingCellIndex = -1;
            group.StartingPos = 0;

            this.lastPage.TaggedRows.Clear();
        }

        protected virtual void AddCellLine(Page page, int cellIndex, Size cellSize)
        {
            // Draws a separator after one cell that covers only the body. It starts below all four
            // header zones and runs to the far page edge. Example: vertical layout, IsLeftOpen,
            // right edge 800, cell width 40, cell 3 gives x = 800 - 160 = 640. The final row gets
            // no line, because with the width from CalculateCellSize its far edge lies on the page
            // border.
            bool leftOpen = Context.Model.IsLeftOpen;
            var tabular = this.Element;
            if (cellIndex >= tabular.Rows - 1) return;
            var landscape = tabular.IsLandscape;
            var rect = page.Bounds;
            var element = tabular.Cell.Line;
            // The same four-zone sum as the body offset set in Initialize, read here straight from
            // the element.
            var offset = this.Element.Level.Size + this.Element.Father.Size + this.Element.Level.Name.Size + this.Element.Name.Size;
            var content = new LineContent();
            double x = 0, y = 0;
            if( !landscape )//纵排从下往上写
            {
                y = rect.Top + offset;
                var y2 = rect.Bottom;
                if (leftOpen)
                {
                    x = rect.Right - cellSize.Width * (cellIndex + 1);
                    content.SetX1( new Point( x, y ) ).SetX2( new Point( x, y2) );
                }
                else
                {
                    x = rect.Left + cellSize.Width * (cellIndex + 1);
                    content.SetX1( new Point( x, y ) ).SetX2( new Point( x, y2 ) );
                }
            }
            else
            {
                x = rect.Left + offset;
                var x2 = rect.Right;
                y = cellSize.Height * (cellIndex + 1) + rect.Top;
                content.SetX1( new Point( x, y ) ).SetX2( new Point( x2, y ) );
            }
            content.SetElement(element);
            page.Add(content);
        }

        /// <summary>
        /// 添加行线。
        /// </summary>
        protected virtual void AddRowLine(Page page, int cellIndex, Size cellSize)
        {
            // Draws a separator after the given cell across the whole page height in vertical
            // layout, or the whole width in landscape. Indexes below 0, past the page's last used
            // cell, or at the final row are ignored, so callers can pass whole ranges. Example:
            // vertical layout, not left-open, left 0, cell width 40, cell 3 gives x = 160.
            var tabular = Context.Model.Details;
            if (cellIndex >= tabular.Rows-1) return;
            var landscape = tabular.IsLandscape;
            bool leftOpen = Context.Model.IsLeftOpen;
            if (cellIndex > page.LastCellIndex) return;
            if (cellIndex < 0) return;
            var element = tabular.Cell.Line;
            var rect = page.Bounds;
            var content = new LineContent();
            if( !landscape)
            {
                // IsLeftOpen counts cells from the right edge; otherwise they are counted from the
                // left edge.
                double x = !leftOpen?rect.Left + cellSize.Width * (cellIndex + 1):rect.Right - cellSize.Width * (cellIndex + 1);
                content.SetX1( new Point( x, rect.Top ) ).SetX2( new Point( x, rect.Bottom ) );
            }
            else
            {
                double y = cellSize.Height * (cellIndex+1) + rect.Top;
                content.SetX1( new Point( rect.Left, y ) ).SetX2(new Point(rect.Right, y));
            }
            content.SetElement(element);
            page.Add(content);
        }

        protected virtual void AddRowLineRange(Page page, int startIndex, int endIndex, Size cellSize)
        {
            // Walks the inclusive range. A cell gets a full-height line when the cell element is
            // not body-only or when the cell ends a member; otherwise only the body part is drawn,
            // leaving the header zones uncut.
            var tabular = Context.Model.Details;
            var cellElement = tabular.Cell;
            // Indexes tagged EndingOfMember on this page, collected once before the loop.
            var list = page.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).Select(x => x.Index).ToList();
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (!cellElement.IsBodyOnly || list.Contains(i))
                {
                    this.AddRowLine(page, i, cellSize);
                }
                else
                {
                    this.AddCellLine(page, i, cellSize);
                }

            }
        }

        protected virtual void BuildLineContent(Page page, int startIndex, int endIndex, Size cellSize, double offset, LineElement lineElement)
        {
            // A zero or negative offset means the zone is absent, so no rule is drawn. In vertical
            // layout the rule lies across the page at depth offset; in landscape it stands at x
            // offset.
            if( offset<=0 ) return;
            var father = Context.Model.Details.Father;
           
            bool leftOpen = this.Context.Model.IsLeftOpen;
            if (!IsLandscape)
            {
                double y = page.Top + offset;
                double x = 0, x2 = 0;
                // On a portrait page the rule runs horizontally at the zone depth, across rows
                // startIndex to endIndex, counted from the right when left-opening. Example: right
                // 800, width 40, rows 2 to 5 give a rule from x 720 to x 560.
                x = leftOpen ? page.Bounds.Right - startIndex * cellSize.Width : page.Left + startIndex * cellSize.Width;
                x2 = leftOpen ? page.Bounds.Right - (endIndex + 1) * cellSize.Width : page.Left + (endIndex + 1) * cellSize.Width;
                var content = new LineContent().SetX1( new Point( x, y ) ).SetX2( new Point( x2, y ) ).SetElement( lineElement );//添加世代的底横线
                page.Add(content);
            }
            else
            {
                // On a landscape page the rule is vertical at the zone's x, and its y range is
                // cells times the cell height.
                if (startIndex < 0) startIndex = 0;//备用
                // Example: top 50, cell height 30, cells 2 to 4 give a rule from y 110 to y 200.
                double x = page.Left + offset;
                double y = page.Bounds.Top + startIndex * cellSize.Height;
                double y2 = page.Bounds.Top + (endIndex + 1) * cellSize.Height;
                var content = new LineContent().SetX1( new Point( x, y ) ).SetX2( new Point( x, y2 ) ).SetElement( lineElement );//添加世代的底横线
                page.Add(content);

            }

        }

        protected virtual void BeginBranch(Page page, MemberGroup group)
        {
            if (IsEnded(page))//如果最后一个是填满了，那么换一页，不填满就不会换页。要换的时候就要用新页，
            {
                page = AppendPage(true);//不覆盖，防止每个世代都输出一次
            }
            // The start comes from this.lastPage, which AppendPage updated when a new page was
            // needed. The first cell is the one AddBranchTitle is about to take.
            group.StartingPage = lastPage;
            group.StartingCellIndex = lastPage.LastCellIndex + 1;
            this.AddBranchTitle(page);
            AddLevels(lastPage, group);
        }

        protected override void AddLevels(Page page, MemberGroup group)
        {
            // Adds nothing. Each member's generation is drawn in its own level cell by
            // AddLevelCell, so the page-level calls from Build, BeginBranch and OnPageRequested
            // have no effect here.
            return;
        }

        public override IList<Page> Build()
        {

            // Lays out the whole table from the context's ancestors. Generations are requested in
            // groups of levelCount: the element's level count, clipped to the StartLevel to
            // EndLevel span when EndLevel is positive. Each next group is built from the previous
            // group's tails. Example: start 1, end 5, count 8 asks for one group of 5.
            var elemName = Element.Name;
            var levelElement = Element.Level;
            int levelCount = levelElement.Count;
            // The element's own level count is set to 1 during the build, as CalculateCellSize
            // also does; the original value stays in levelCount for grouping.
            levelElement.Count = 1;
            try
            {
                var fathers = Context.Options.Ancestors;
                int end = Context.Options.EndLevel;
                int start = Context.Options.StartLevel;
                int length = end - start + 1;
                if (end > 0 && length < levelCount)
                {
                    levelCount = length;
                }
                var firstGroup = MemberGroup.From( fathers, start, levelCount, new DetailsHidenMemberFilter() );

                lastNode = null;
                var group = firstGroup;
                var titleElement = Element.Title;
                // The first page is created without level headers and receives the table title.
                lastPage = AppendPage(disableAppendLevels: true);
                AddTitle( lastPage );
                while (group != null && group.Count > 0)
                {
                    Context.SetStatus(string.Format("生成目({0} 至 {1} 世)", group.Start, group.End));
                    this.currentGroup = group;
                    var nodes = group.Nodes;
                    lastNode = null;

                    // From the second group on, a new page is started only when the last one is
                    // full; otherwise the group goes on directly below the previous one.
                    if (!firstGroup.Equals(group)) //第二世开始
                    {
                        if (IsEnded(lastPage))
                        {
                            lastPage = AppendPage(disableAppendLevels: true);
                        }
                    }
                 
                    
                    // With branch titles on, each branch gets a title row through BeginBranch.
                    // lastNode is reset so the listener never sees a node of the previous branch
                    // as the predecessor.
                    if (titleElement.IsBranchEnabled)
                    {
                        // add branches
                        var branches = nodes.ToBranches();
                        foreach (var branch in branches)
                        {
                            var branchNodes = branch.Nodes;
                            group.BranchTitle = branch.Title;
                            BeginBranch(lastPage, group);
                            lastNode = null;
                            foreach (var node in branchNodes) node.Accept(visitor);
                        }

                    }
                    else
                    {
                        this.AddLevels(lastPage, group);
                        foreach (var node in nodes) node.Accept(visitor);
                    }

                    // Stop once the group reaches EndLevel. With EndLevel 0 or below, the loop
                    // runs until no further group has members.
                    if( end > 0 && group.End >= end )
                    {
                        break;
                    }
                    // The next group starts one generation after this one and is clipped to the
                    // generations left. Example: end 5, group end 4, count 2 leaves a count of 1,
                    // so generation 5 is asked for alone.
                    int nextStart = group.End + 1;
                    int remainingLevels = end - group.End;
                    if( end > 0 && levelCount> remainingLevels )
                    {
                        levelCount = remainingLevels;
                    }
                    group = MemberGroup.FromTails(group.Tails, nextStart, levelCount, new DetailsHidenMemberFilter());
                }

                if (lastPage != null)
                {
                    // The listener is told once, at the end, with all pages and the final page.
                    this.eventListener.Finished(this.Pages, lastPage);
                }
                return Pages.AsReadOnly();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        protected virtual void OnPageRequested(Page page, bool disableAppendLevels = false)
        {
            var levelElement = Element.Level;
            // Headers are repeated on a continuation page only when allowed by the caller, the
            // page has a predecessor, the level element is always visible, and the page's last
            // group differs from the current one.
            if (!disableAppendLevels && page.Previous != null && levelElement.IsAlwaysVisible && !this.currentGroup.Equals(page.LastGroup))
            {
                this.AddLevels(page, currentGroup);
            }
        }

        protected override Page AppendPage(bool disableAppendLevels = false)
        {
            var levelElement = Element.Level;
            // When the last page is one half of a dual page and not its last half, layout moves on
            // to that last half instead of creating a page. Only otherwise is CreatePage called.
            // In both cases the listener is told and OnPageRequested runs for the new last page.
            if( lastPage != null && lastPage.Parent is DualPage )
            {
                var dualPage = lastPage.Parent as DualPage;
                if( !lastPage.Equals(dualPage.Last ) )
                {
                    this.lastPage = dualPage.Last;
                    this.eventListener.PageAppended( this.lastPage );
                    this.OnPageRequested( this.lastPage, disableAppendLevels );
                    return this.lastPage;
                }

            }
            var page =  CreatePage();
            this.lastPage = page;
            this.eventListener.PageAppended( page );
            this.OnPageRequested(lastPage, disableAppendLevels);
            return page;
            
        }

        protected virtual void ProcessNodeLevelOne(Node node)
        {
            // Nodes hidden from details, or whose PuMing equals the literal "缺", get no cell at
            // all.
            if (node.HideFromDetails || node.Member.PuMing == "缺")
            {
                return;
            }
            var rows = Element.Rows;
            var page = this.LastPage;//不管是谁，添加名字都使用最后一页添加一个名字
            // A missing or full page is replaced by a new one, with level headers allowed.
            if (page == null || IsEnded(page))
            {
                page = AppendPage(disableAppendLevels: false);
            }

            // The returned row rectangle is not kept; the cell rectangle is computed below from
            // LastCellIndex.
            this.GetNextRowRect(page);
            var cellIndex = page.LastCellIndex + 1;
            node.CellIndex = cellIndex;
            node.Page = page;
            node.LastPage = page;
            double cellWidth = this.CellSize.Width;
            double cellHeight = this.CellSize.Height;
            double x, y;
            // The cell starts after the level, father and generation-name zones; the name zone
            // lies inside it.
            double firstAreaOffset = levelSize + fatherSize + levelNameSize;
            if (!IsLandscape)
            {
                y = page.Top + firstAreaOffset;
                // Position marks the advancing edge of the written area. Example with cell width
                // 40 and cell 3: right to left on a page ending at 800 gives x = 640 and Position
                // 640; left to right from 0 gives x = 120 and Position 160.
                if( IsRightToLeft )
                {
                    x = page.Bounds.Right - (cellIndex + 1) * cellWidth;
                    page.Position = x;
                }
                else
                {
                    x = page.Left + cellIndex * cellWidth;
                    page.Position = x + cellWidth;
                }

            }
            else
            {
                //垂直方向每个人一行
                y = page.Top + cellIndex * cellHeight;
                x = page.Left + firstAreaOffset;
                // In landscape, rows run down the page and Position is the bottom of this row.
                page.Position = y + cellHeight;
            }
            // Marking the cell used before AddNode lets later checks such as IsEnded see this cell
            // as taken.
            page.LastCellIndex = cellIndex;
            var rect = new Rect(x, y, cellWidth, cellHeight);
            node.CellBounds = rect;
            page.AddDebugBox( rect );
            try
            {
                // Draws the name, header cells, index and body for the node into node.Page.
                AddNode(node);
            }
            catch( Exception e )
            {
                throw e;
            }


            // If the group has no recorded start yet, this node's page, cell and leading edge
            // become it. The leading edge is the right side when writing right to left.
            if( currentGroup.StartingPage == null )
            {
                this.currentGroup.StartingPage = page;
                this.currentGroup.StartingCellIndex = node.CellIndex;
                this.currentGroup.StartingPos = IsRightToLeft?node.CellBounds.Right:node.CellBounds.Left;
            }
            // The listener gets each node with its predecessor, which is null for the first node
            // of a group or branch.
            this.eventListener.NodeAdded( node, lastNode );
            // When configured, an empty row follows every member. It goes on a new page if the
            // member's last page is full, and node.LastPage moves there.
            if( Element.Cell.AppendEmptyRow )
            {
                var emptyPage = node.LastPage;
                if( this.IsEnded( emptyPage ) )
                {
                    emptyPage = this.AppendPage();
                    node.LastPage = emptyPage;
                }

                this.AppendEmptyRow( emptyPage );
            }

            lastNode = node;
        }

        protected virtual void AppendEmptyRow( Page page )
        {
            //初始化空白行
            this.ForwordStep( page );//直接往下写空白行。
            // After the step, the empty row's rectangle is derived from Position. Right to left it
            // starts at Position, left to right it ends at Position, and in landscape it ends at
            // Position vertically; each spans the whole page across the cell.
            Rect emptyRowRect;

            if( !IsLandscape )
            {
                if( IsRightToLeft )
                {
                    emptyRowRect = new Rect( page.Position, page.Top, CellSize.Width, page.Height );
                }
                else
                {
                    emptyRowRect = new Rect( page.Position - CellSize.Width, page.Top, CellSize.Width, page.Height );
                }
            }
            else
            {
                emptyRowRect = new Rect( page.Left, page.Position - CellSize.Height, page.Width, CellSize.Height );
            }
            // The row is tagged EndingOfMember with the page's LastCellIndex; OnGroupDone and
            // AddRowLineRange draw separators after such rows.
            page.TaggedRows.Add( new TaggedRow(page.LastCellIndex,emptyRowRect, RowType.EndingOfMember));
        }

        protected virtual void CalculateNameRect(Node node)
        {
            // The name box is the start of the node's cell, nameSize deep: its height in vertical
            // layout and its width in landscape.
            var rect1 = node.CellBounds;
            var nameSize = Element.Name.Size;
            Rect textRect;
            if (!IsLandscape)
            {
                textRect = new Rect(rect1.X, rect1.Y, rect1.Width, nameSize);
            }
            else
            {
                textRect = new Rect(rect1.X, rect1.Y, nameSize, rect1.Height);
            }
            node.Bounds = textRect;
           
        }

        protected virtual void AddNode(Node node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var member = node.Member;
            var cellBounds = node.CellBounds;
            bool notVisible = node.HideFromDetails;

            // PuMing is unescaped, and the suffix "公" is added when AppendGong is set.
            string formatedName = StringUtility.Unescape(member.PuMing);
            if (node.AppendGong)
            {
               
                formatedName = formatedName + "公";
            }

            // Hidden nodes and empty names are drawn as two spaces, so the steps below still
            // measure and place a text box.
            if (notVisible || string.IsNullOrEmpty(formatedName)) formatedName = "  ";
            var nameElement = Element.Name;
            // landscape holds the negation of IsLandscape, so it is true for vertical text; it is
            // passed on as the vertical flag.
            var landscape = !IsLandscape;

            this.CalculateNameRect( node );
            var textRect = node.Bounds;
            var family = nameElement.Font.GetTypeface().FontFamily;

            Rect rect;
            // Unless the text is centered across the line, the box is trimmed on each side by half
            // the extra line spacing plus the name rule's thickness. Example: font 16, LineSpacing
            // 1.5, rule 1 gives (16 × 0.5 + 1) / 2 = 4.5 off each side.
            if (nameElement.LineAlignment != ContentAlignment.Center)
            {
                double pagePenThickness = nameElement.Line.IsEnabled ? nameElement.Line.Thickness : 0;
                var fsize = nameElement.Font.FontSize * (nameElement.LineSpacing - 1) + pagePenThickness;
                fsize = fsize / 2;
                if (landscape)
                {
                    textRect.Inflate(-fsize, 0);
                }
                else
                {
                    textRect.Inflate(0, -fsize);
                }
            }

            // Near alignment shifts the box along the writing direction by the indent. Vertical
            // text moves font size times family line spacing per unit; horizontal text moves font
            // size per unit.
            if (nameElement.Alignment == ContentAlignment.Near)
            {

                if (landscape)
                {
                    var space = nameElement.Font.FontSize * family.LineSpacing * nameElement.Indent;
                    textRect.Offset(0, space );
                }
                else
                {
                    var space = nameElement.Font.FontSize * nameElement.Indent;
                    textRect.Offset(space, 0);
                }

            }
            // The measured text bounds replace the node bounds. The helpers below read
            // node.CellBounds and node.Page, and AddIndex may move node.TextBounds.
            rect = TextRenderer.GetBounds(formatedName, textRect, nameElement.Font, landscape, nameElement.Alignment, nameElement.LineAlignment, IsRightToLeft);
            node.TextBounds = rect;
            node.Bounds = rect;
            node.Page.AddDebugBox( rect );
            this.AddFatherName( node );
            this.AddLevelCell( node );
            this.AddLevelNameCell( node );
            if (!node.HideFromOutline)
            {
                this.AddIndex( node );
            }
            // Read again because AddIndex can push the name down to make room for a top-anchored
            // page number.
            rect = node.TextBounds;

            var content = new TextContent().SetText( formatedName ).SetFont( nameElement.Font ).SetLocation( rect.Location ).SetVertical( landscape );
            node.Page.Add( content );
            this.Context.NotifyDetailsNodeAdded( node );

            //处理标注
            try
            {
                // Body annotations run only for visible nodes. Any failure is rethrown wrapped,
                // with the member's PuMing in the message.
                if (!notVisible && annotationStrategy != null)
                {
                    annotationStrategy.Execute(node);
                }
            }
            catch (Exception e)
            {
                throw new Exception("生成 [" + member.PuMing + "] 简介出现异常", e);
            }
        }

        private IEnumerable<IContent> BuildSpouseContent(LorneTro.Models.Spouse spouse, Rect rect)
        {
            // Builds the text pieces for one spouse inside rect; Initialize registers this method
            // with the tabular body strategy. The relationship name goes into the father zone
            // above rect when that zone exists; otherwise it is prefixed to the spouse's name.
            var list = new List<IContent>();
            var tabularBodyElement = Element.Body;
            var spouseElement = tabularBodyElement.Spouse;
            var element = spouseElement.Font;
            var spouseship = this.Context.GetSpouseshipName(spouse.Relationship);
            var pname = spouse.PuMing;
            if( spouseElement.NoIndexSuffix )
            {
                // Trailing digits are removed, e.g. "A12" becomes "A".
                pname = pname.TrimEnd( '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' );
            }
            if( fatherSize > 0 )
            {
                if( !string.IsNullOrEmpty( spouseship ) )
                {
                    element = spouseElement.Spouseship.Font;
                    Rect rect2;
                    if( !IsLandscape ) //老谱直排
                    {
                        // The box is fatherSize deep and ends levelNameSize before rect. If rect
                        // starts where the name zone starts, it matches the father zone: rect top
                        // 75, father 30 and generation name 25 give 20 to 50.
                        rect2 = new Rect( rect.X, rect.Top - fatherSize - levelNameSize, rect.Width, fatherSize );
                    }
                    else
                    {
                        rect2 = new Rect( rect.X - fatherSize - levelNameSize, rect.Top, fatherSize, rect.Height );
                    }
                    var bounds = TextRenderer.GetBounds( spouseship, rect2, element, !IsLandscape, ContentAlignment.Center, ContentAlignment.Center, false );
                    var content = new TextContent().SetFont( element ).SetText( spouseship ).SetLocation( bounds.Location ).SetVertical( !this.IsLandscape );
                    list.Add( content );
                }
            }
            else
            {
                pname = spouseship + pname;
            }


            element = spouseElement.Font;
            {
                var bounds = TextRenderer.GetBounds( pname, rect, element, !IsLandscape, ContentAlignment.Center, ContentAlignment.Center, false );
                var content = new TextContent().SetFont( element ).SetText( pname ).SetLocation( bounds.Location ).SetVertical( !this.IsLandscape );
                list.Add( content );
            }
            // The spouse's own Name goes into the generation-name zone just before rect, as
            // AddLevelNameCell does for members. This happens only when that zone exists and its
            // format is not Default.
            bool hidenName = this.Element.Level.Name.Format != LevelNameFormat.Default;
            if( levelNameSize > 0 &&
                hidenName &&
                !string.IsNullOrEmpty( spouse.Name ) )
            {
                Point location;
                Size size;
                if( !IsLandscape )
                {

                    location = new Point( rect.X, rect.Top - levelNameSize );
                    size = new Size( rect.Width, levelNameSize );
                }
                else
                {
                    location = new Point( rect.Left - levelNameSize, rect.Top );
                    size = new Size( levelNameSize, rect.Height );
                }
                var rect2 = new Rect( location, size );
                element = Element.Level.Name.Font;
                var pageContext = new MultilineTextContentBuilder()
               .SetAlignment( ContentAlignment.Center )
               .SetLineAlignment( ContentAlignment.Center )
               .SetFont( element )
               .SetDirectionVertical( true )
                    .SetRightToLeft( this.IsRightToLeft )
               .SetText( spouse.Name )
               .SetBounds( rect2 )
               .Build();
                list.Add( pageContext );
            }
            return list;
        }

        /// <summary>
        /// Returns true when the page can take columns more cells before its final row. Otherwise,
        /// or when page is null, it appends a page, hands it back through page and returns false.
        /// Example: Rows 20 and LastCellIndex 17 give 18 &lt; 19, so true; at LastCellIndex 18 a
        /// new page is made.
        /// </summary>
        protected virtual bool EnsurePageAvailable(ref Page page, double columns=1.0)
        {
            if (page == null)
            {
                page = this.AppendPage();
                return false;
            }
            if (page.LastCellIndex + columns >= Element.Rows-1)
            {
                page = this.AppendPage();
                return false;
            }
            return true;
        }

        protected virtual AnchorableIndexContent AddIndex(Node node)
        {
            // Adds the outline page number next to the name when the index is enabled and the
            // member has an outline page. Returns null otherwise.
            var indexElement = Element.Name.Index;
            if (!indexElement.IsEnabled) return null;
            var font = indexElement;
            var member = node.Member;
            var textRect = node.TextBounds;
            var targetPage = Context.GetOutlinePage(node.Member.Id);
            if (targetPage == null) return null;
            var pageNumber = targetPage.Number;
            var numberText = pageNumber.ToString();
            // A set glyph is written before the number.
            if (indexElement.Glyph.HasValue)
            {
                numberText = indexElement.Glyph.ToString() + numberText;
            }
            var relativeRect = TextRenderer.GetBounds(numberText, textRect, font, indexElement.Anchor, false);
            // For a top-anchored number in vertical layout, the number takes the top of the name
            // box and the name moves down by its height. Otherwise the name stays put and the node
            // bounds grow to include the number.
            if (indexElement.Anchor == ContentAnchor.Top && !IsLandscape)
            {
                //调整简介人名的位置
                relativeRect.Y = textRect.Y;
                textRect.Y += relativeRect.Height;
                node.TextBounds = textRect;
                node.Bounds = Rect.Union( node.Bounds, textRect );
            }
            else
            {
                node.Bounds = Rect.Union( node.Bounds, relativeRect );
            }
            // The content is anchored to the name's box after any move above.
            var content = new AnchorableIndexContent().SetElement(indexElement).SetRelativeRect(textRect).SetNumber(pageNumber);
            node.Page.Add(content);
            return content;
        }

        protected virtual void AddNextIndex( Node node, AnchorableIndexContent indexContent )
        {
            // Reserves room for a second index measured with sample text from the context. The
            // content is stored in indexNextMapping under the member's id.
            var indexElement = Element.Name.NextIndex;
            if( !indexElement.IsEnabled ) return;
            var member = node.Member;
            var sampleText = this.Context.GetIndexSampleText( indexElement );
            Rect textRect;
            AnchorableIndexContent content;
            if( indexElement.Anchor == ContentAnchor.Top && !IsLandscape )
            {
                //保持order和index的排版统一
                textRect = node.TextBounds;
                var rawRect = TextRenderer.GetBounds( sampleText, textRect, indexElement, indexElement.Anchor, false );
                rawRect.Y = textRect.Y;
                textRect.Y += rawRect.Height;

               
                node.TextBounds = textRect;
                node.Bounds = Rect.Union( node.Bounds, textRect );
                // A bottom-anchored page-number index moves down with the name, so both keep their
                // places relative to each other.
                if( indexContent!= null && indexContent.Element.Anchor == ContentAnchor.Bottom)
                {
                    var newIndexRect = indexContent.RelativeRect;
                    newIndexRect.Y += rawRect.Height;
                    indexContent.SetRelativeRect( newIndexRect );
                }
               
            }
            else
            {
                textRect = node.Bounds;

                var rawRect = TextRenderer.GetBounds( sampleText, textRect, indexElement, indexElement.Anchor, false );
                node.Bounds = Rect.Union(node.Bounds, rawRect);
            }
            content = new AnchorableIndexContent().SetElement(indexElement).SetRelativeRect(textRect);
            node.Page.Add(content);
            this.indexNextMapping.Add(member.Id, content);
        }

        protected override Size CalculateCellSize(Rect pageRect)
        {
            // Also refreshes the four zone-size fields, so it must run before anything reads them.
            // Cells divide one page axis by Rows and take the other axis less the three zones
            // before the name. Example, vertical: an 800 × 600 page, 20 rows, father 30,
            // generation name 25 and level 20 give cells 40 wide and 525 high.
            Element.Level.Count = 1;
            this.fatherSize = Element.Father.Size;
            this.levelNameSize = Element.Level.Name.Size;
            this.levelSize = Element.Level.Size;
            this.nameSize = Element.Name.Size;
            var fatherOffset = fatherSize + levelNameSize + levelSize;
            var pageHeight = pageRect.Height;
            var pageWidth = pageRect.Width;
            var cellCount = Element.Rows;
            if (IsLandscape)
            {
                return new Size(pageWidth - fatherOffset, pageHeight / cellCount);
            }
            else
            {
                return new Size(pageWidth / cellCount, pageHeight - fatherOffset);
            }
        }

        protected virtual void AddLevelCell(Node node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var levelElement = Element.Level;
            // Without a level zone, no generation text is drawn.
            if (levelElement.Size<=0) return;
            var member = node.Member;
            var levelText = Helper.FormatLevel(node.Member.Level, levelElement.Format);
            if (!String.IsNullOrEmpty(levelElement.Prefix))
            {
                // && binds before ||. The prefix is added when the condition is Always, or when it
                // is BeforeTen and the generation is 10 or lower.
                if (levelElement.PrefixCondition == LevelPrefixCondition.Always
                    || levelElement.PrefixCondition == LevelPrefixCondition.BeforeTen && member.Level <= 10)
                {
                    levelText = levelElement.Prefix + levelText;
                }
            }

            if (!String.IsNullOrEmpty(levelElement.Suffix))
            {
                levelText = levelText + levelElement.Suffix;
            }
            var cellBounds = node.CellBounds;
            var page = node.Page;
            double offset = 0;
            Rect rect;
            Point point;
            Size parentSize;
            if (!IsLandscape)
            {
                // The level zone is the first zone, at offset 0 from the page edge.
                point = new Point(cellBounds.X, page.Top + offset);
                parentSize = new Size(CellSize.Width, levelSize);
            }
            else
            {
                point = new Point(page.Left + offset, node.CellBounds.Top);
                parentSize = new Size(levelSize, CellSize.Height);
            }
            rect = new Rect(point, parentSize);
            bool vertical = !IsLandscape;
            // Digit-formatted generations are always written horizontally, even in vertical
            // layout.
            if (levelElement.Format == LevelFormat.Digit)
            {
                vertical = false;
            }
            var content = new MultilineTextContentBuilder()
                .SetAlignment(ContentAlignment.Center)
                .SetLineAlignment(ContentAlignment.Center)
                .SetFont(levelElement.Font)
                .SetDirectionVertical(vertical)
                 .SetRightToLeft( this.IsRightToLeft )
                .SetText(levelText)
                .SetBounds(rect)
                .Build();
            page.Add(content);
        }

        protected virtual void AddLevelNameCell(Node node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var levelNameElement = Element.Level.Name;
            var member = node.Member;
            var format = levelNameElement.Format;
            string formattedLevelname = null;
            bool lineBreak = false;
            // Default shows the context's generation name with its suffix. Union shows member.Name
            // with the generation name in parentheses on a second line, or just the one that
            // exists. Name shows member.Name alone. An empty result draws nothing.
            switch (format)
            {
                case LevelNameFormat.Default:
                {
                     var levelName = this.Context.GetLevelName( member.Level );
                     // A missing generation name leaves the text null, and the suffix is then
                     // skipped.
                     formattedLevelname = levelName.HasValue ? levelName.GetValueOrDefault().ToString() : null;
                        if (!String.IsNullOrEmpty( formattedLevelname ) && !String.IsNullOrEmpty(levelNameElement.Suffix) )
                    {
                        formattedLevelname += levelNameElement.Suffix;
                    }
                    break;
                }
                case LevelNameFormat.Union:
                {
                        var levelName = this.Context.GetLevelName( member.Level );
                        formattedLevelname = levelName.HasValue ? levelName.GetValueOrDefault().ToString() : null;

                        if ( !String.IsNullOrEmpty( formattedLevelname ) ) 
                        {
                            if( !String.IsNullOrEmpty( levelNameElement.Suffix ) )
                            {
                                formattedLevelname += levelNameElement.Suffix;
                            }
                            if( !string.IsNullOrEmpty( member.Name ) ) {
                                lineBreak = true;
                                // Example: name X and generation name Y with suffix S give
                                // "X\n(YS)", drawn as two lines.
                                formattedLevelname = member.Name + "\n(" + formattedLevelname + ")";
                            }
                        }
                        else
                        {
                            formattedLevelname = member.Name;
                        }

                        break;
                }
                case LevelNameFormat.Name:
                {
                    formattedLevelname = member.Name;
                    break;
                }
            }
            if (string.IsNullOrEmpty(formattedLevelname)) return;
            var cellBounds = node.CellBounds;
            var page = node.Page;
            // The generation-name zone follows the level and father zones.
            double offset = fatherSize + levelSize;
            Point point;
            Size size;
            if (!IsLandscape)
            {
                point = new Point(cellBounds.X, page.Top + offset);
                size = new Size(CellSize.Width, levelNameSize);
            }
            else
            {
                point = new Point(page.Left + offset, node.CellBounds.Top);
                size = new Size(levelNameSize, CellSize.Height);
            }
            var rect = new Rect(point, size);

            page.AddDebugBox(rect);
            // Single-line text is centered by hand from its measured size. The two-line Union form
            // relies on the multiline builder's centering within rect instead.
            var formattedSize = TextRenderer.Measure(formattedLevelname, levelNameElement.Font, !IsLandscape);

            var offsetX = (size.Width - formattedSize.Width) / 2;
            var offsetY = (size.Height - formattedSize.Height) / 2;
            point.Offset(offsetX, offsetY);
            if (!lineBreak)
            {
                var textContent = new TextContent().SetFont( levelNameElement.Font ).SetText( formattedLevelname ).SetVertical( !this.IsLandscape ).SetLocation( point );
                page.Add(textContent);
            }
            else
            {
                var content = new MultilineTextContentBuilder()
                .SetAlignment(ContentAlignment.Center)
                .SetLineAlignment(ContentAlignment.Center)
                .SetFont(levelNameElement.Font)
                .SetDirectionVertical(!IsLandscape)
                 .SetRightToLeft( this.IsRightToLeft )
                .SetText(formattedLevelname)
                .SetBounds(rect)
                .Build();
                page.Add(content);
            }
        }

        protected virtual void AddFatherName(Node node)
        {
            if (node == null) throw new ArgumentNullException("node");
            var member = node.Member;
            var fatherElement = Element.Father;
            if (fatherElement.Size <= 0)
            {
                return;//不输出父名
            }
            var cellBounds = node.CellBounds;
            var page = node.Page;
          
            // The father zone follows the level zone.
            double offset = levelSize;
            Rect rect;
            if (!IsLandscape)
            {
                rect = new Rect(cellBounds.X, page.Top + offset, cellBounds.Width, fatherSize);
            }
            else
            {
                rect = new Rect(page.Left + offset, node.CellBounds.Top, fatherSize, CellSize.Height);
            }
            var lineElement = fatherElement.Line;
            // The box is shortened by half the rule thickness so the text stays clear of the
            // father zone's rule.
            if (lineElement.IsEnabled && lineElement.Thickness > 0)
            {
                rect.Height = rect.Height - lineElement.Thickness / 2;
            }
            bool isVertical = !IsLandscape;
            // An explicit orientation overrides the default, which is vertical text in vertical
            // layout.
            if (fatherElement.TextOrientation == Elements.TextOrientation.Vertical)
            {
                isVertical = true;
            }
            else if (fatherElement.TextOrientation == Elements.TextOrientation.Horizontal)
            {
                isVertical = false;
            }
            var father = member.Parent;
            MultilineTextContent content;
            // The naming strategy supplies the text, and an empty result leaves the zone blank.
            string fatherName = fatherNamingStrategy.GetName( node );
            if( string.IsNullOrEmpty( fatherName ) )
            {
                return;
            }
            content = new MultilineTextContentBuilder()
                .SetAlignment( fatherElement.Alignment)
                .SetLineAlignment( fatherElement.LineAlignment )
                .SetFont(fatherElement.Font)
                .SetDirectionVertical(isVertical)
                 .SetRightToLeft( this.IsRightToLeft )
                .SetText(fatherName)
                .SetBounds(rect)
                .Build();
            page.Add(content);
            page.AddDebugBox(content.Bounds);
        }

        protected virtual AnchorableIndexContent CreateFatherIndex(MultilineTextContent fatherContent, int pageNumber)
        {
            // Builds a page-number index for the father's name and shifts the father text to make
            // room. For a bottom anchor, centered text moves up by half the number's height and
            // far-aligned text by all of it. For a top anchor, centered text moves down by half
            // and near-aligned text by all. Returns null when disabled.
            var fatherRect = fatherContent.Bounds;
            var fatherElement = Element.Father;
            var fatherIndexElement = fatherElement.Index;
            if (!fatherIndexElement.IsEnabled) return null;
            var font = fatherIndexElement;
            var pageNumberString = pageNumber.ToString();
            AnchorableIndexContent indexContent;
            if (fatherIndexElement.Glyph.HasValue)
            {
                pageNumberString = fatherIndexElement.Glyph + pageNumberString;
            }
            var rect = TextRenderer.GetBounds(pageNumberString, fatherRect, font, fatherIndexElement.Anchor, false);
            //调整父亲的位置
            if (fatherIndexElement.Anchor == ContentAnchor.Bottom)
            {
                if (fatherElement.Alignment == ContentAlignment.Center)
                {
                    fatherContent.Offset(0, -rect.Height / 2);
                }
                else if (fatherElement.Alignment == ContentAlignment.Far)
                {
                    fatherContent.Offset(0, -rect.Height);
                }
            }
            else if (fatherIndexElement.Anchor == ContentAnchor.Top)
            {
                if (fatherElement.Alignment == ContentAlignment.Center)
                {
                    fatherContent.Offset(0, rect.Height / 2);
                }
                else if (fatherElement.Alignment == ContentAlignment.Near)
                {
                    fatherContent.Offset(0, rect.Height);
                }
            }
            indexContent = new AnchorableIndexContent()
                .SetElement(fatherIndexElement)
                .SetRelativeRect(fatherRect)
                .SetNumber(pageNumber);
            return indexContent;
        }

        /// <summary>
        /// 添加支的标题
        /// </summary>
        protected virtual void AddBranchTitle(Page page)
        {
            // Writes the branch title as a full row in the next cell, advances Position and
            // LastCellIndex by one cell, and tags the row as Title. A group without a branch title
            // uses no cell.
            var element = Element.Title;
            var title = this.currentGroup.BranchTitle;
            if (string.IsNullOrEmpty(title))
            {
                return;
            }
            var rect = this.GetNextRowRect(page);
            var cellSize = CellSize;
            var cellWidth = cellSize.Width;
            var cellHeight = cellSize.Height;
            int cellIndex = page.LastCellIndex + 1;
            Rect rowRect = rect;
          
            if (!IsLandscape)
            {
                if (element.IsBodyAreaOnly)
                {
                    // As in GetTitleRect, a title limited to the body skips the level and father
                    // zones, and a near indent skips font size × line spacing per unit.
                    rowRect.Y += fatherSize + levelSize;
                    rowRect.Height -= fatherSize + levelSize;

                }
                if (element.Alignment == ContentAlignment.Near && element.Indent >0)
                {
                    var offset = element.Indent * element.Font.FontSize * element.Font.GetTypeface().FontFamily.LineSpacing;
                    rowRect.Y += offset;
                    rowRect.Height -= offset;
                }
                // Position moves one cell width in the writing direction; in landscape, below, it
                // moves down one cell height.
                if( IsRightToLeft )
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
                if (element.IsBodyAreaOnly)
                {
                    rowRect.X += fatherSize + levelSize;
                    rowRect.Width -= fatherSize + levelSize;

                }
                page.Position += cellHeight;
                if (element.Alignment == ContentAlignment.Near)
                {
                    if (element.Indent > 0)
                    {
                        var offset = element.Indent * element.Font.FontSize;
                        rowRect.X += offset;
                        rowRect.Width -= offset;
                    }
                }

            }
            var content = new MultilineTextContentBuilder()
                                             .SetText( title )
                                             .SetBounds( rowRect )
                                             .SetFont( Element.Title.Font )
                .SetLineSpacing( element.LineSpacing )
                                             .SetLineAlignment( element.LineAlignment )
                                             .SetAlignment( element.Alignment )
                                             .SetDirectionVertical( !IsLandscape )
                 .SetRightToLeft( this.IsRightToLeft )
                .Build();
            

            page.Add(content);

            page.LastCellIndex = cellIndex;
            // Only a group with no recorded start takes it from the title row; BeginBranch
            // normally sets it already.
            if( currentGroup.StartingPage == null )
            {
                this.currentGroup.StartingPage = page;
                this.currentGroup.StartingCellIndex = page.LastCellIndex;
                this.currentGroup.StartingPos = page.Position;
            }
            // ContentStart is set to the position just after this title row.
            page.ContentStart = page.Position;
            // The tag keeps the row rectangle before any narrowing.
            page.TaggedRows.Add( new TaggedRow( cellIndex, rect, RowType.Title ) );
        }
    }
}
