/*
 * Lays a member hierarchy out on pages of fixed-size cells and draws names, markers and ruling
 * lines for it. Build splits the chosen level range into groups of consecutive levels and visits
 * each group's nodes through ProcessNode. ProcessNode gives each node a cell (a column in
 * portrait, a row in landscape) and a position for its level, then AddNode draws the name,
 * pendant, father name, index markers and annotations. The fields lastPage, lastNode and
 * currentGroup carry the layout position from one node and group to the next. After every group is
 * laid out, father lines, row lines and head lines are drawn by walking back from the last page
 * through Previous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.ViewModels;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder {
    internal class HierarchyDetailsBuilder : AbstractDetailsBuilder {

        /// <summary>
        /// Indent applied to every name. NaN means not yet computed; AddNode fills it from the
        /// first node's font and reuses it for all later nodes.
        /// </summary>
        private double nameIndent = double.NaN;
        /// <summary>
        /// Group being laid out. OnPageRequested, AddBranchTitle and AddNode read it, so Build sets
        /// it before any node is processed.
        /// </summary>
        private MemberGroup currentGroup;
        /// <summary>
        /// Node placed most recently. It is reset to null at each group and branch start, so the
        /// next node always opens a new cell.
        /// </summary>
        private Node lastNode;
        /// <summary>
        /// Page that receives new cells. AppendPage and the LastPage setter keep it current.
        /// </summary>
        private Page lastPage;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyDetailsBuilder" /> class.
        /// </summary>
        public HierarchyDetailsBuilder() { }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize() {

            base.Initialize();

            var lineElement = Element.Name.Line;
            var fatherElement = Element.Father;

            // A node connection strategy is only created when the name line is enabled and has a
            // positive thickness. When it stays null, ProcessNode draws no connectors.
            if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                // Row-by-row layout uses its own connection strategy. Both strategies get the same
                // direction, father-strip size and line settings.
                if (!Element.IsRowByRow) {
                    this.nodeConnectionStrategy = new DefaultNodeConnectionStrategy()
                        .SetContext(this.Context)
                        .SetLandscape(this.IsLandscape)
                        .SetRightToLeft(this.IsRightToLeft)
                        .SetFatherSize(fatherElement.Size)
                        .SetLineElement(lineElement);
                }
                else {
                    this.nodeConnectionStrategy = new RowByRowNodeConnectionStrategy()
                        .SetContext(this.Context)
                        .SetLandscape(this.IsLandscape)
                        .SetRightToLeft(this.IsRightToLeft)
                        .SetFatherSize(fatherElement.Size)
                        .SetLineElement(lineElement);
                }
            }
            else {
                this.nodeConnectionStrategy = null;
            }

            var bodyElement = Element.Body;
            // The body strategy becomes the annotation strategy that AddNode runs for every node
            // that is not hidden and not a stub.
            var bodyStrategy = new HierarchyBodyStrategy(Element, CellSize, this, true, IsRightToLeft);
            bodyStrategy.SetContext(Context);
            this.annotationStrategy = bodyStrategy;
            
            this.levelBuilderFactory = new LevelBuilderFactory();
        }

        public override IList<Page> Build() {
            var levelElement = Element.Level;
            try {
                var members = Context.Options.Ancestors;
                var all_end_level = Context.Options.EndLevel;
                var all_start_level = Context.Options.StartLevel;
                // Number of levels per group. If EndLevel is set, the count is the inclusive span;
                // otherwise it is the level element's count. For example, start 1 and end 12 give
                // 12, which the cap below cuts to a level count of 5.
                var all_levels = all_end_level > 0 ? all_end_level - all_start_level + 1 : levelElement.Count;
                if (all_levels > levelElement.Count) {
                    all_levels = levelElement.Count;
                }
                // The first group starts at StartLevel and spans all_levels. Members passing
                // DetailsHidenMemberFilter's test are handled by the filter when the group is
                // built.
                var all_group = MemberGroup.Create(
                    members: members,
                    start: all_start_level,
                    levels: all_levels,
                    isLandscape: IsLandscape,
                    filter: new DetailsHidenMemberFilter());
                lastNode = null;
                var group = all_group;
                // first page
                lastPage = AppendPage(true);

                // add title
                AddTitle(lastPage);

                // Every node visit goes through ProcessNode, in the order the visitor produces.
                var recursiveProcessor = new ChildrenFirstVisitor(ProcessNode);

                var titleElement = Element.Title;

                while (group != null && group.Count > 0) {
                    // The status text shows the Start and End levels of the group being generated.
                    var status = "生成目";
                    status += string.Format("({0} 至 {1} 世)", group.Start, group.End);
                    Context.SetStatus(status);
                    // The value of last is not used after this point. Only currentGroup matters to
                    // later calls.
                    var last = currentGroup;
                    currentGroup = group;
                    var nodes = group.Nodes;
                    lastNode = null;
                    // Every group after the first starts on a new page, unless IsFollowedByNext is
                    // set and the current page is not reported as ended. In that case the group
                    // continues on the same page.
                    if (!all_group.Equals(group)) {
                        if (Element.Level.IsFollowedByNext && (!IsEnded(lastPage))) {
                            // do nothing due to IsFollowedByNext is set to true here
                        }
                        else {
                            lastPage = AppendPage(true);
                        }
                    }
                    // With branch titles enabled, nodes are split into branches. Each branch gets
                    // its own title cell and level header, and lastNode is reset so its first node
                    // opens a fresh cell.
                    if (titleElement.IsBranchEnabled) {
                        var branches = Helper.ToBranches(nodes);
                        foreach (var e in branches) {
                            var children = e.Nodes;
                            group.BranchTitle = e.Title;
                            this.BeginBranch(lastPage, group);
                            lastNode = null;
                            foreach (var child in children) {
                                child.Accept(recursiveProcessor);
                            }

                        }
                    }
                    else {
                        // add new row
                        AddLevels(lastPage, group);
                        // iterate and layout nodes
                        foreach (var node in nodes) {
                            node.Accept(recursiveProcessor);
                        }
                    }


                    // Layout stops once a group reaches the configured end level. Without an end
                    // level, it stops only when Next yields an empty or null group.
                    if (all_end_level > 0 && group.End >= all_end_level) {
                        break;
                    }
                    // When fewer than a full group's levels remain before the end level, the
                    // remaining count is passed to Next, plus one in landscape. For example, end
                    // 12, group end 10 and 5 levels per group give n = 2 (3 in landscape).
                    if (all_end_level > 0 && (all_end_level - group.End) < all_levels) {
                        var n = all_end_level - group.End;
                        if (n < all_levels && IsLandscape) {
                            n++;
                        }
                        group = group.Next(n);
                    }
                    else {
                        group = group.Next();
                    }
                }

                // Decorations are drawn only after all nodes are placed. They walk every page
                // through Previous and rely on each page's TaggedRows and LastCellIndex being
                // final.
                AddFatherLines();
                if (Element.IsRowByRow) {
                    AddRowLines(true);
                }
                AddHeadLines();

                return this.Pages.AsReadOnly();
            }
            catch (Exception ex) {
                // Any exception raised during layout is rethrown to the caller.
                throw ex;
            }
        }
        
        /// <summary>
        /// Draws the horizontal lines between level rows on every page in row-by-row portrait
        /// layouts. The walk goes from lastPage back through Previous.
        /// </summary>
        protected virtual void AddRowLines(bool isEndOfDocument = false) {
            var lineElement = Element.Line;
            if (!lineElement.IsEnabled) {
                return;
            }
            if (!Element.IsRowByRow) {
                return;
            }
            var page = lastPage;
            if (page == null) {
                return;
            }
            var x = 0d;
            var w = CellSize.Width;
            var h = CellSize.Height;
            do {
                // Pages without any cell get no row lines. Inside a do-while, continue jumps to
                // the loop condition, so the walk still moves on to the previous page.
                if (page.LastCellIndex < 0) {
                    page = page.Previous;
                    continue;
                }
                var pageBounds = page.Bounds;
                if (!IsLandscape) {
                    var title = page.TaggedRows
                        .Where(row => row.Type == RowType.Title)
                        .LastOrDefault();
                    // Draws Count - 1 lines, one on each boundary between adjacent level rows.
                    // With 5 levels and a cell height of 100, lines sit at Bottom-100, Bottom-200,
                    // Bottom-300 and Bottom-400.
                    for (int i = Element.Level.Count, k = 1; k < i; k++) {
                        var y = page.Bounds.Bottom - (k * h);
                        // A line starts at the inner edge of the last title column when the page
                        // has one, so it does not cross the title.
                        if (title != null) {
                            x = IsRightToLeft ? title.Bounds.Left : title.Bounds.Right;
                        }
                        else {
                            x = IsRightToLeft ? page.Bounds.Right : page.Left;
                        }
                        var p1 = new Point(x, y);
                        // Full-width lines are drawn on earlier pages and on every page at end of
                        // document. On the still-open last page, the line stops at an offset of
                        // LastCellIndex cells; for example, index 3 with width 40 gives Left +
                        // 120.
                        if (!page.Equals(lastPage) || isEndOfDocument) {
                            x = IsRightToLeft ? page.Bounds.Left : page.Bounds.Right;
                        }
                        else {
                            if (!isEndOfDocument) {
                                x = IsRightToLeft ? page.Bounds.Right - (page.LastCellIndex * w) : page.Left + (page.LastCellIndex * w);
                            }
                        }
                        var p2 = new Point(x, y);
                        var line = new LineContent()
                            .SetX1(p1)
                            .SetX2(p2)
                            .SetElement(lineElement);
                        page.Add(line);
                    }
                }
                page = page.Previous;
            } while (page != null);
        }

        /// <summary>
        /// The setter lets layout continue on an existing page. It also forgets the previous node
        /// and empties Pages, so pages built earlier are no longer returned by Build.
        /// </summary>
        public override Page LastPage {
            get {
                return lastPage;
            }
            internal set {
                lastPage = value;
                lastNode = null;
                this.Pages.Clear();
            }
        }
        /// <summary>
        /// Repeats the level header on a continuation page when levels are always visible and the
        /// page does not already belong to the current group. The first page (no Previous) and
        /// calls that disable headers are skipped.
        /// </summary>
        protected virtual void OnPageRequested(Page page, bool disableAppendLevels = false) {
            var levelElement = Element.Level;
            if (!disableAppendLevels) {
                if (page.Previous != null && levelElement.IsAlwaysVisible && !currentGroup.Equals(page.LastGroup)) {
                    AddLevels(page, currentGroup);
                }
            }
        }
        protected override Page AppendPage(bool disableAppendLevels = false) {
            var levelElement = Element.Level;
            Page result;

            // On a dual page, the remaining half is used before any new page is created. Only when
            // lastPage is already the dual page's Last is a fresh page made.
            if (lastPage != null && lastPage.Parent is DualPage) {
                var dp = lastPage.Parent as DualPage;
                if (!lastPage.Equals(dp.Last)) {
                    lastPage = dp.Last;
                    OnPageRequested(lastPage, disableAppendLevels);

                    return lastPage;
                }
            }
            result = CreatePage();

            lastPage = result;
            OnPageRequested(lastPage, disableAppendLevels);

            return result;
        }

        /// <summary>
        /// Places one node. A parent visited right after its child reuses that child's cell; any
        /// other node opens the next cell after the last one used. The row position always comes
        /// from the node's level.
        /// </summary>
        protected virtual void ProcessNode(Node node) {

            Page nodePage = null;
            // This local tracks the page where the newest cell lives and hides the field of the
            // same name.
            Page lastPage = null;
            Rect bounds;
            var newRowCreated = true;
            var l = 0.0;
            var t = 0.0;
            var w = CellSize.Width;
            var h = CellSize.Height;

            if (lastNode != null) {
                // When the previous node was this node's child, this node shares the first child's
                // cell. Only the cross-axis position and cell index are copied, and no new cell is
                // consumed.
                if (node.Equals(lastNode.Parent)) {
                    var siblingNode = node.Children.First;
                    nodePage = siblingNode.Page;
                    newRowCreated = false;
                    if (!IsLandscape) {
                        l = siblingNode.CellBounds.Left;
                    }
                    else {
                        t = siblingNode.CellBounds.Top;
                    }
                    // cell index inherits from node's siblings node cell index
                    node.CellIndex = siblingNode.CellIndex;
                }
                else {
                    // Any other node continues from the page where the previous node's cells
                    // ended.
                    nodePage = lastNode.LastPage;
                }
                lastPage = lastNode.LastPage;
            }
            else {
                lastPage = this.lastPage;
            }
            if (nodePage == null) {
                nodePage = Pages.Last;
            }
            if (nodePage == null) {
                // first page
                nodePage = AppendPage();
            }
            else if (newRowCreated) {
                // May replace lastPage with a fresh page when the next cell would go past the last
                // allowed cell index.
                EnsurePageAvailable(ref lastPage);
                nodePage = lastPage;
                // Takes the next free cell. Right-to-left pages fill from the right edge: for
                // example, width 40, page right 800 and index 0 give a left edge of 760, while
                // left-to-right pages give Left + 0.
                var i = nodePage.LastCellIndex + 1;
                var areaBounds = nodePage.Bounds;
                if (!IsLandscape) {
                    if (IsRightToLeft) {
                        l = areaBounds.Right - ((i + 1) * w);
                    }
                    else {
                        l = areaBounds.Left + (i * w);
                    }
                }
                else {
                    t = areaBounds.Top + (i * h);
                }
                node.CellIndex = i;
                nodePage.LastCellIndex += 1;
            }
            // update node's page
            var j = Element.Level.Count;
            if (!IsLandscape) {
                t = nodePage.Bounds.Bottom - ((j - node.RowIndex) * h);
            }
            else {
                l = nodePage.Bounds.Right - ((j - node.RowIndex) * CellSize .Width);
            }
            bounds = new Rect(l, t, w, h);
            node.Page = nodePage;
            // Recording the page of the newest cell lets the next sibling or parent continue from
            // where this node's subtree ended.
            node.LastPage = lastPage;
            node.CellBounds = bounds;

            nodePage.AddDebugBox(bounds);

            // add node
            AddNode(node);

            // The connection strategy runs after AddNode so that the node's final Bounds,
            // including pendant and index adjustments, are known.
            if (this.nodeConnectionStrategy != null) {
                this.nodeConnectionStrategy.Execute(node);
            }
            lastNode = node;
        }

        /// <summary>
        /// Draws everything for a placed node in a fixed order. The pendant and a top-anchored
        /// index push node.TextBounds down, so the name text is positioned only after them, from
        /// the re-read TextBounds.
        /// </summary>
        protected virtual void AddNode(Node node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            var member = node.Member;
            var cellBounds = node.CellBounds;
            var hideFromDetails = node.HideFromDetails;
            // A member whose PuMing equals the fixed stub marker is treated as a stub. It gets a
            // cell but no pendant, index or annotations.
            var isStub = member.PuMing == "缺";
            var text = StringUtility.Unescape(member.PuMing);
            if (node.AppendGong) {
                text += "公";
            }
            // Hidden, stub or empty names are replaced by two spaces, so the cell still receives a
            // text content of the same kind.
            if (hideFromDetails || isStub || string.IsNullOrEmpty(text)) {
                text = "  ";
            }

            var nameElement = Element.Name;
            var typeAlignment = ContentAlignment.Center;
            var naAlignment = ContentAlignment.Near;
            // Alignment axes swap between orientations, so names stay centred across the cell and
            // start at its near edge along the text direction.
            if (IsLandscape) {
                typeAlignment = ContentAlignment.Near;
                naAlignment = ContentAlignment.Center;
            }
            var font = nameElement.Font;
            if (nameElement.HasFemaleTag) {
                if (member.Gender == Gender.Female) {
                    font = nameElement.FemaleFont;
                }
            }

            var textBounds = TextRenderer.GetBounds(text, cellBounds, font,
                isDirectionVertical: !IsLandscape,
                lineAlignment: naAlignment, alignment: typeAlignment);

            // The indent is computed once from the font of the first node drawn. In portrait it
            // counts lines: font size 12, family line spacing 1.2 and indent 2 give 28.8. In
            // landscape it counts characters: 12 times 2 gives 24.
            if (double.IsNaN(this.nameIndent)) {
                if (nameElement.Indent > 0) {
                    var ft = font;

                    if (!IsLandscape) {
                        var fontFamily = ft.GetTypeface().FontFamily;
                        this.nameIndent = ft.FontSize * fontFamily.LineSpacing * nameElement.Indent;
                    }
                    else {
                        this.nameIndent = ft.FontSize * nameElement.Indent;
                    }
                }
                else {
                    nameIndent = 0;
                }
            }
            if (nameIndent > 0) {
                if (!IsLandscape) {
                    textBounds.Offset(0, nameIndent);
                }
                else {
                    textBounds.Offset(nameIndent, 0);
                }
            }
            node.TextBounds = textBounds;

            var bounds = textBounds;

            // Extra line spacing widens the node bounds sideways by half the extra space on each
            // side. For example, font size 12 with spacing 1.5 adds 3 on the left and 3 on the
            // right, while the text position is unchanged.
            if (nameElement.LineSpacing > 1.0) {
                var fontFamily = font.GetTypeface().FontFamily;
                double offset = (font.FontSize) * (nameElement.LineSpacing - 1) / 2;
                bounds.Inflate(offset, 0);
            }
            node.Bounds = bounds;

            if (!IsLandscape) {
                // pendant
                if (!hideFromDetails && !isStub) {
                    AddPendant(node);
                }
                // father
                var fatherElement = Element.Father;
                // A father name is drawn only above the first level row, and only for a node that
                // starts a sibling run or has no parent.
                if (node.RowIndex == 0 && fatherElement != null) {
                    if (node.PreviousSibling == null || node.Parent == null) {
                        AddFatherName(node);
                    }
                }
            }

            AnchorableIndexContent nextIndexContent = null;

            if (!isStub && !node.HideFromDetails) {
                AddIndex(node);
            }

            if (!isStub && !node.HideFromDetails) {
                if (!IsLandscape) {
                    // Only nodes on the group's last level get a next-level marker. Its page
                    // number is filled in later by AddFatherName when a child of that member
                    // appears in a later group.
                    if (node.RowIndex == currentGroup.Levels - 1) {
                        AddNextIndex(node, nextIndexContent);
                    }
                }
            }

            textBounds = node.TextBounds;
            var textContent = new TextContent()
                .SetText(text)
                .SetFont(font)
                .SetLocation(textBounds.Location)
                .SetVertical(!IsLandscape);

            node.Page.Add(textContent);

            // Context is notified after the name text is added to the page and before annotations
            // are drawn.
            Context.NotifyDetailsNodeAdded(node);


            if (!isStub && !hideFromDetails && this.annotationStrategy != null) {
                this.annotationStrategy.Execute(node);
            }


            if (Element.Body.HasNameAnnotation) {
                AddNameAnnotation(node);
            }
        }

        /// <summary>
        /// Writes the member's HangName beside the node, wrapping it into extra columns (portrait)
        /// or rows (landscape). Each piece holds as many characters as fit in the space left in the
        /// cell.
        /// </summary>
        protected virtual void AddNameAnnotation(Node node) {
            var text = node.Member.HangName;
            var bodyElement = Element.Body;
            if (!IsLandscape) {
                var p = node.BottomConnectionPoint;
                double x = p.X, y = p.Y;
                // Available height runs from the bottom connection point to the cell bottom.
                double h = node.CellBounds.Bottom - y;
                var nameElement = Element.Name;
                // Moves the start half a line thickness off the connection line, toward the text's
                // side for the current direction.
                if (nameElement.Line.IsEnabled) {
                    if (IsRightToLeft) {
                        x = x + (nameElement.Line.Thickness / 2);
                    }
                    else {
                        x = x - (nameElement.Line.Thickness / 2);
                    }
                }
                // In left-to-right layouts, the first column is moved one font size left so that
                // it ends at the connection point.
                if (!IsRightToLeft) {
                    x = x - bodyElement.Font.FontSize;
                }
                if (!string.IsNullOrEmpty(text) && text.Length > 0) {
                    int charFits = 0, charsFitted = 0;

                    Size size;
                    while (text.Length > 0) {
                        size = TextRenderer.Measure(text, bodyElement.Font, h, out charFits);
                        // Stops when not even one character fits, which keeps the loop from
                        // running forever on a zero or too-small height.
                        if (charFits <= 0) { break; }

                        charsFitted = 0;

                        var textContent = new TextContent()
                            .SetText(text.Substring(0, charFits))
                            .SetFont(bodyElement.Font)
                            .SetLocation(new Point(x, y + charsFitted))
                            .SetVertical(true);

                        node.Page.Add(textContent);
                        text = text.Substring(charFits);

                        // Each further column moves one column width plus a line thickness,
                        // leftwards for right-to-left and rightwards otherwise.
                        if (IsRightToLeft) {
                            x = x - (size.Width + nameElement.Line.Thickness);
                        }
                        else {
                            x = x + (size.Width + nameElement.Line.Thickness);
                        }
                    }
                }
            }
            else {
                var p = node.RightConnectionPoint;
                var nameElement = Element.Name;
                // In landscape, the text starts one line height above the right connection point
                // and fills the width between the name bounds and the cell's right edge.
                double x = p.X, y = p.Y - bodyElement.Font.GetTypeface().FontFamily.LineSpacing * bodyElement.Font.FontSize;
                var x2 = node.Bounds.Right;
                var w = node.CellBounds.Right - node.Bounds.Right;
                if (nameElement.Line.IsEnabled) {
                    y = y - ((nameElement.Line.Thickness) / 2);
                }
                if (!string.IsNullOrEmpty(text) && text.Length > 0) {
                    int charFits = 0, charsFitted = 0;

                    Size size;
                    while (text.Length > 0) {
                        size = TextRenderer.Measure(text, bodyElement.Font, w, out charFits, false);
                        if (charFits <= 0) { break; }

                        charsFitted = 0;

                        var textContent = new TextContent()
                            .SetText(text.Substring(0, charFits))
                            .SetFont(bodyElement.Font)
                            .SetLocation(new Point(x2 + charsFitted, y))
                            .SetVertical(false);
                        node.Page.Add(textContent);
                        text = text.Substring(charFits);

                        // Each further row is placed below the previous one, separated by the line
                        // thickness.
                        y = y + size.Height + nameElement.Line.Thickness;
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure the page can take another columns-wide cell, appending a page when it cannot.
        /// It returns false whenever a new page was used. For example, with 20 rows and
        /// LastCellIndex 19, 19 + 1 &gt; 19, so a new page is appended.
        /// </summary>
        protected virtual bool EnsurePageAvailable(ref Page page, double columns = 1d) {
            if (page == null) {
                page = AppendPage();
                return false;
            }
            if ((page.LastCellIndex + columns) > (Element.Rows - 1)) {
                page = AppendPage();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a branch: records on the group where the branch begins, then adds the branch
        /// title and a level header. If the given page is reported as ended, a new page is appended
        /// first.
        /// </summary>
        protected virtual void BeginBranch(Page page, MemberGroup group) {
            if (IsEnded(page)) {
                page = AppendPage(true);
            }

            group.StartingPage = lastPage;
            group.StartingCellIndex = lastPage.LastCellIndex + 1;

            AddBranchTitle(page);

            AddLevels(lastPage, group);
        }

        /// <summary>
        /// Adds the branch title as a cell of its own, a full-height column in portrait or a
        /// full-width row in landscape. The title is always the first cell on its page.
        /// </summary>
        protected virtual void AddBranchTitle(Page page) {
            var titleElement = Element.Title;

            var branchTitle = currentGroup.BranchTitle;
            if (!titleElement.IsBranchEnabled || string.IsNullOrEmpty(branchTitle)) {
                return;
            }

            // A page that already holds cells is left, so the title opens a fresh page.
            if (page.LastCellIndex >= 0) {
                page = AppendPage();
            }

            var cellWidth = CellSize.Width;
            var cellHeight = CellSize.Height;
            var fatherSize = Element.Father.Size;

            var position = page.Position;
            var pageBounds = page.Bounds;

            Rect bounds;
            double l, t, w, h; // left, top, width, height

            var cellIndex = page.LastCellIndex + 1;
            if (!IsLandscape) {
                t = page.Top;
                h = page.Height;
                w = cellWidth;

                // A body-only title leaves the father strip at the top of the column free.
                if (titleElement.IsBodyAreaOnly && fatherSize > 0) {
                    t = t + fatherSize;
                    h = h - fatherSize;
                }

                if (IsRightToLeft) {
                    // Right-to-left titles take the cell counted from the right edge and move the
                    // page position back by one cell width. Left-to-right titles move it forward.
                    l = pageBounds.Right - ((cellIndex + 1) * cellWidth);
                    bounds = new Rect(l, t, w, h);
                    position -= cellWidth;
                }
                else {
                    l = pageBounds.Left + (cellIndex * cellWidth);
                    bounds = new Rect(l, t, w, h);
                    position += cellWidth;
                }
            }
            else {
                l = pageBounds.Left;
                t = pageBounds.Top + (cellIndex * cellHeight);
                w = pageBounds.Width;
                h = cellHeight;
                bounds = new Rect(l, t, w, h);
                position += cellHeight;
            }

            Rect headrBounds = bounds;

            // The title indent applies only to near-aligned titles. It is measured in lines in
            // portrait (indent × font size × line spacing) and in characters in landscape.
            if (titleElement.Indent > 0) {
                if (!IsLandscape) {
                    if (titleElement.Alignment == ContentAlignment.Near && titleElement.Indent > 0) {
                        var offset = titleElement.Indent * titleElement.Font.FontSize * titleElement.Font.GetTypeface().FontFamily.LineSpacing;
                        headrBounds.Y += offset;
                        headrBounds.Height -= offset;
                    }
                }
                else {
                    if (titleElement.Alignment == ContentAlignment.Near && titleElement.Indent > 0) {
                        var offset = titleElement.Indent * titleElement.Font.FontSize;
                        headrBounds.X += offset;
                        headrBounds.Width -= offset;
                    }
                }
            }

            var content = new MultilineTextContentBuilder()
                .SetText(branchTitle)
                .SetBounds(headrBounds)
                .SetFont(titleElement.Font)
                .SetLineSpacing(titleElement.LineSpacing)
                .SetLineAlignment(titleElement.LineAlignment)
                .SetAlignment(titleElement.Alignment)
                .SetDirectionVertical(!IsLandscape)
                .SetRightToLeft(IsRightToLeft)
                .Build();
            page.Add(content);

            // The title consumes a cell index, so the first node on this page starts at the
            // following index.
            page.LastCellIndex = cellIndex;
            // The group's starting page is set here only when none was recorded yet, except for
            // mixed one-family documents, where each title resets it.
            if (currentGroup.StartingPage == null || Context.Model.Type == TypographicType.OneFamilyMixed) {
                currentGroup.StartingPage = page;
                currentGroup.StartingCellIndex = page.LastCellIndex;
                currentGroup.StartingPos = page.Position;
            }
            page.Position = position;
            page.ContentStart = page.Position;
            // The Title tag lets AddRowLines, AddFatherLines and AddHeadLines find the title
            // column and avoid crossing or ruling it.
            page.TaggedRows.Add(new TaggedRow(cellIndex, bounds, RowType.Title));
        }

        /// <summary>
        /// Adds the page number of the member's outline entry next to the name. Nothing is drawn if
        /// the index is disabled or the member has no outline page.
        /// </summary>
        protected virtual AnchorableIndexContent AddIndex(Node node) {

            var result = default(AnchorableIndexContent);
            var indexElement = Element.Name.Index;
            if (!indexElement.IsEnabled) {
                return result;
            }
            var element = indexElement;
            var member = node.Member;
            var bounds = node.TextBounds;
            var indexPage = Context.GetOutlinePage(member.Id);
            if (indexPage == null) {
                return result;
            }
            var text = indexPage.Number.ToString();
            // An optional glyph is put in front of the number. It takes part in measuring but is
            // not passed to the content, which only receives the number.
            if (indexElement.Glyph.HasValue) {
                text = indexElement.Glyph + text;
            }

            var indexBounds = TextRenderer.GetBounds(text, bounds, (FontElement)element, anchor: indexElement.Anchor);
            // A top-anchored index in portrait takes the top of the text area and pushes the name
            // down by the index height. Other anchors only grow the node bounds.
            if (indexElement.Anchor == ContentAnchor.Top && !IsLandscape) {
                indexBounds.Y = bounds.Y;
                bounds.Y += indexBounds.Height;
                node.TextBounds = bounds;
                node.Bounds = Rect.Union(node.Bounds, bounds);
            }
            else {
                node.Bounds = Rect.Union(node.Bounds, indexBounds);
            }
            var content = new AnchorableIndexContent()
                .SetElement(indexElement)
                .SetRelativeRect(bounds)
                .SetNumber(indexPage.Number);
            node.Page.Add(content);
            return content;
        }
        /// <summary>
        /// 为按世别号记录的人物添加下一世的连接标记。
        /// </summary>
        protected virtual void AddNextIndex(Node node, AnchorableIndexContent indexContent) {
            var indexElement = Element.Name.NextIndex;
            if (!indexElement.IsEnabled) {
                return;
            }
            var member = node.Member;
            // Sample text is measured because the target page number is not known yet. The mapping
            // below lets AddFatherName set it once the member's child is placed.
            var text = Context.GetIndexSampleText(indexElement);
            Rect textRect;
            // As with AddIndex, a top anchor in portrait moves the name down by the marker height.
            // An existing bottom-anchored index is moved down by the same amount.
            if (indexElement.Anchor == ContentAnchor.Top && !IsLandscape) {
                textRect = node.TextBounds;
                var indexBounds = TextRenderer.GetBounds(text, textRect, (FontElement)indexElement, anchor: indexElement.Anchor);
                indexBounds.Y = textRect.Y;
                textRect.Y += indexBounds.Height;
                node.TextBounds = textRect;
                node.Bounds = Rect.Union(node.Bounds, textRect);
                if (indexContent != null) {
                    if (indexContent.Element.Anchor == ContentAnchor.Bottom) {
                        var bounds = indexContent.RelativeRect;
                        bounds.Y += indexBounds.Height;
                        indexContent.SetRelativeRect(bounds);
                    }
                }
            }
            else {
                textRect = node.Bounds;
                var indexBounds = TextRenderer.GetBounds(text, textRect, (FontElement)indexElement, anchor: indexElement.Anchor);
                node.Bounds = Rect.Union(node.Bounds, indexBounds);
            }
            var content = new AnchorableIndexContent()
                .SetElement(indexElement)
                .SetRelativeRect(textRect);
            node.Page.Add(content);
            indexNextMapping.Add(member.Id, content);
        }

        /// <summary>
        /// Draws the member's pendant glyph above the name. The member's own pendant is used with
        /// the general pendant element. Without one, female members use the enabled female pendant,
        /// and everyone else falls back to the enabled general pendant.
        /// </summary>
        protected virtual void AddPendant(Node node) {
            var member = node.Member;
            var pendantElement = default(PendantElement);
            var pendant = member.Pendant;
            if (!pendant.HasValue) {
                if (member.Gender == Gender.Female) {
                    if (Element.FemalePendant != null && Element.FemalePendant.IsEnabled) {
                        pendantElement = Element.FemalePendant;
                        pendant = (int?)Element.FemalePendant.Glyph;
                    }
                }
                if (!pendant.HasValue) {
                    var pdnt = Element.Pendant;
                    if (pdnt != null && pdnt.IsEnabled) {
                        pendantElement = pdnt;
                        pendant = (int?)Element.Pendant.Glyph;
                    }
                }
            }
            else {
                pendantElement = Element.Pendant;
            }
            // With no pendant chosen, the node keeps its text position unchanged.
            if (!pendant.HasValue) {
                return;
            }

            var textRect = node.TextBounds;

            var content = new PendantContent()
                .SetElement(pendantElement, (char?)pendant)
                .AlignTopCenter(textRect);

            node.Page.Add(content);

            var contentBounds = content.Bounds;
            // The name is pushed down by the pendant's height, and the node bounds are moved and
            // merged with the pendant, so later index and connector placement sees the combined
            // area.
            node.TextBounds = Rect.Offset(textRect, 0, contentBounds.Height);

            // expand bounds
            var bounds = node.Bounds;
            bounds.Offset(0, contentBounds.Height);
            node.Bounds = Rect.Union(bounds, contentBounds);
        }
        
        /// <summary>
        /// Draws in portrait the line below the father strip on every page, at Top plus the father
        /// size. It is skipped when the strip has no size or the line is disabled.
        /// </summary>
        protected virtual void AddFatherLines() {
            if (IsLandscape) {
                return;
            }
            var fatherElement = Element.Father;
            if (fatherElement.Size <= 0) {
                return;
            }
            var lineElement = fatherElement.Line;
            if (!lineElement.IsEnabled || lineElement.Thickness <= 0) {
                return;
            }
            LineContent line = null;
            var titleElement = Element.Title;
            var gridMargin = fatherElement.Size;
            var currentPage = LastPage;
            Point p1, p2;
            while (currentPage != null) {
                var rect = currentPage.Bounds;
                // calculate Father line
                var y = currentPage.Top + gridMargin;
                if (IsRightToLeft) {
                    p1 = new Point(currentPage.Bounds.Right, y);
                    p2 = new Point(currentPage.Left, y);
                    // When titles span the full height, the line starts at the title column's
                    // inner edge so it does not cross the title.
                    if (!titleElement.IsBodyAreaOnly) {
                        var title = currentPage.TaggedRows
                            .Where(x => x.Type == RowType.Title)
                            .LastOrDefault();
                        if (title != null) {
                            p1.X = title.Bounds.Left;
                            line = new LineContent()
                                .SetX1(p1)
                                .SetX2(p2)
                                .SetElement(lineElement);
                            currentPage.Add(line);
                            currentPage = currentPage.Previous;
                            continue;
                        }
                    }
                }
                else {
                    p1 = new Point(currentPage.Left, y);
                    p2 = new Point(currentPage.Bounds.Right, y);
                    if (!titleElement.IsBodyAreaOnly) {
                        var title = currentPage.TaggedRows
                            .Where(x => x.Type == RowType.Title)
                            .LastOrDefault();
                        if (title != null) {
                            p1.X = title.Bounds.Right;
                            line = new LineContent()
                                .SetX1(p1)
                                .SetX2(p2)
                                .SetElement(lineElement);
                            currentPage.Add(line);
                            currentPage = currentPage.Previous;
                            continue;
                        }
                    }
                }
                line = new LineContent()
                    .SetX1(p1)
                    .SetX2(p2)
                    .SetElement(lineElement);
                currentPage.Add(line);
                currentPage = currentPage.Previous;
            }
        }
        /// <summary>
        /// Writes the father's name in the strip above a first-row node's column and links page
        /// numbers between the father and this node.
        /// </summary>
        protected virtual void AddFatherName(Node node) {
            if (IsLandscape) {
                return;
            }
            var member = node.Member;
            var fatherElement = Element.Father;

            if(fatherElement.Size <= 0) {
                return;
            }

            var page = node.Page;
            var fatherBounds = new Rect(node.CellBounds.X, page.Top, node.CellBounds.Width, fatherElement.Size);

            var lineElement = fatherElement.Line;
            if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                // The box is shortened by half the line thickness so the text stays clear of the
                // father line drawn under the strip.
                fatherBounds.Height = fatherBounds.Height - (lineElement.Thickness / 2);
            }
            // Orientation follows the layout unless the father element forces vertical or
            // horizontal text.
            bool vertical = !IsLandscape;
            if (fatherElement.TextOrientation == TextOrientation.Vertical) {
                vertical = true;
            }
            else if (fatherElement.TextOrientation == TextOrientation.Horizontal) {
                vertical = false;
            }

            var father = member.Parent;
            // The father naming strategy provides the text; an empty result draws nothing,
            // including no index.
            var text = fatherNamingStrategy.GetName(node);
            if (string.IsNullOrEmpty(text)) {
                return;
            }
            var fatherContent = new MultilineTextContentBuilder()
                .SetAlignment(fatherElement.Alignment)
                .SetLineAlignment(fatherElement.LineAlignment)
                .SetFont(fatherElement.Font)
                .SetDirectionVertical(vertical)
                .SetRightToLeft(IsRightToLeft)
                .SetText(text)
                .SetBounds(fatherBounds)
                .Build();
            page.Add(fatherContent);

            page.AddDebugBox(fatherContent.Bounds);

            if (father != null) {
                AnchorableIndexContent fatherIndexContent = null;
                // for ensuring only one father name index
                if (node.Index == 0) {
                    var firstPage = Context.GetDetailsPage(father.Id);
                    if (firstPage != null) {
                        fatherIndexContent = CreateFatherIndex(fatherContent, firstPage.Number);
                        if (fatherIndexContent != null) {
                            page.Add(fatherIndexContent);
                        }
                    }
                }
                // Fills in the father's pending next-level marker with this page's number, linking
                // the father's entry to where his children continue.
                if (node.Index == 0) {
                    if (indexNextMapping.TryGetValue(father.Id, out fatherIndexContent)) {
                        fatherIndexContent.SetNumber(page.Number);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the page index for a father name and shifts the name away from the index so the
        /// two do not overlap. Returns null when the father index is disabled.
        /// </summary>
        protected virtual AnchorableIndexContent CreateFatherIndex(MultilineTextContent fatherContent, int pageNumber) {
            var fatherBounds = fatherContent.Bounds;
            var fatherElement = Element.Father;
            var indexElement = fatherElement.Index;
            if (!indexElement.IsEnabled) {
                return null;
            }
            var element = indexElement;
            var text = pageNumber.ToString();
            if (indexElement.Glyph.HasValue) {
                text = indexElement.Glyph + text;
            }
            var indexBounds = TextRenderer.GetBounds(text, fatherBounds, (FontElement)element, anchor: indexElement.Anchor);
            // The shift depends on where the name sits. For an index height of 10, a bottom anchor
            // moves a centred name up 5 and a far-aligned name up 10. A top anchor moves a centred
            // name down 5 and a near-aligned name down 10.
            if (indexElement.Anchor == ContentAnchor.Bottom) {
                if (fatherElement.Alignment == ContentAlignment.Center) {
                    fatherContent.Offset(0, 0 - indexBounds.Height / 2);
                }
                else if (fatherElement.Alignment == ContentAlignment.Far) {
                    fatherContent.Offset(0, 0 - indexBounds.Height);
                }
            }
            else if (indexElement.Anchor == ContentAnchor.Top) {
                if (fatherElement.Alignment == ContentAlignment.Center) {
                    fatherContent.Offset(0, indexBounds.Height / 2);
                }
                else if (fatherElement.Alignment == ContentAlignment.Near) {
                    fatherContent.Offset(0, indexBounds.Height);
                }
            }
            var content = new AnchorableIndexContent()
                .SetElement(indexElement)
                .SetRelativeRect(fatherBounds)
                .SetNumber(pageNumber);
            return content;
        }

        /// <summary>
        /// Draws the separator line beside each level-header row and each title row on every page,
        /// walking back from the last page.
        /// </summary>
        protected virtual void AddHeadLines() {
            
            LineContent line = null;
            LineElement lineElement;
            var titleElement = Element.Title;
            var fatherElement = Element.Father;
            var page = LastPage;
            while (page != null) {
                var rect = page.Bounds;
                var topRowsFilter = page.TaggedRows
                    .Where(x => x.Type == RowType.Levels)
                    .ToList();
                // Level rows are shortened to start below the father strip. This changes the
                // tagged rows in place, so the shrink applies once per call.
                if (fatherElement.Size > 0) {
                    topRowsFilter.ForEach(row => {
                        var bounds = row.Bounds;
                        bounds.Y += fatherElement.Size;
                        bounds.Height -= fatherElement.Size;
                        row.Bounds = bounds;
                    });
                }
                var titleRows = page.TaggedRows
                    .Where(x => x.Type == RowType.Title)
                    .ToList();
                // In portrait, separators run along the inner vertical edge: the left edge for
                // right-to-left pages and the right edge otherwise. In landscape they run along
                // the bottom edge.
                if (!IsLandscape) {
                    if (IsRightToLeft) {
                        lineElement = Element.Level.Line;
                        if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                            topRowsFilter.ForEach(row => {
                                line = new LineContent()
                                    .SetX1(row.Bounds.TopLeft)
                                    .SetX2(row.Bounds.BottomLeft)
                                    .SetElement(lineElement);
                                page.Add(line);
                            });
                        }
                        lineElement = Element.Title.Line;
                        if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                            titleRows.ForEach(row => {
                                line = new LineContent()
                                    .SetX1(row.Bounds.TopLeft)
                                    .SetX2(row.Bounds.BottomLeft)
                                    .SetElement(lineElement);
                                page.Add(line);
                            });
                        }
                    }
                    else {
                        lineElement = Element.Level.Line;
                        if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                            topRowsFilter.ForEach(row => {
                                line = new LineContent()
                                    .SetX1(row.Bounds.TopRight)
                                    .SetX2(row.Bounds.BottomRight)
                                    .SetElement(lineElement);
                                page.Add(line);
                            });
                        }
                        lineElement = Element.Title.Line;
                        if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                            titleRows.ForEach(row => {
                                line = new LineContent()
                                    .SetX1(row.Bounds.TopRight)
                                    .SetX2(row.Bounds.BottomRight)
                                    .SetElement(lineElement);
                                page.Add(line);
                            });
                        }
                    }
                }
                else {
                    lineElement = Element.Level.Line;
                    if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                        topRowsFilter.ForEach(row => {
                            line = new LineContent()
                                .SetX1(row.Bounds.BottomLeft)
                                .SetX2(row.Bounds.BottomRight)
                                .SetElement(lineElement);
                            page.Add(line);
                        });
                    }
                    lineElement = Element.Title.Line;
                    if (lineElement.IsEnabled && lineElement.Thickness > 0) {
                        titleRows.ForEach(row => {
                            line = new LineContent()
                                .SetX1(row.Bounds.BottomLeft)
                                .SetX2(row.Bounds.BottomRight)
                                .SetElement(lineElement);
                            page.Add(line);
                        });
                    }
                }
                // Moves to the previous page until the first page has been processed.
                page = page.Previous;
            }
        }


    }
}
