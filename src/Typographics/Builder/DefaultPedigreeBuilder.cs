/*
 * Lays out outline chart pages: the selected ancestors are split into successive generation
 * groups, and each group is laid out cell by cell. Build walks the groups, either branch by branch
 * with a title or as one run, and sends every node through the visitor into ProcessNode.
 * ProcessNode chooses the page and cell for a node from the node placed just before it. AddNode
 * then draws the name, the female mark, the indexes and the annotations. The fields currentGroup,
 * lastNode and lastPage carry this position between calls, and AppendPage and EnsurePageAvailable
 * move it to another page when the current one runs out of cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.ViewModels;
using LorneTro.Utils;
using System.Windows.Media;
using System.Windows;

namespace LorneTro.Typographics.Builder {
    /// <summary>
    /// 排版 - 默认谱图的生成器
    /// </summary>
    internal class DefaultPedigreeBuilder : AbstractPedigreeBuilder {
        /// <summary>
        /// 当前处理的组
        /// </summary>
        protected MemberGroup currentGroup;

        /// <summary>
        /// 上次处理的节点
        /// </summary>
        protected Node lastNode;

        /// <summary>
        /// 上次分配的谱页
        /// </summary>
        protected Page lastPage;

        /// <summary>
        /// 遍历器
        /// </summary>
        protected IVisitor visitor;

        /// <summary>
        /// 姓名的缩进，防止重复计算
        /// </summary>
        private double nameIndent = double.NaN;

        /// <summary>
        /// Wires ProcessNode into a ChildrenFirstVisitor, so each node's Accept call in Build
        /// places that node through ProcessNode, in the order the visitor walks.
        /// </summary>
        public DefaultPedigreeBuilder() {
            visitor = new ChildrenFirstVisitor(new Action<Node>(ProcessNode));
        }

        /// <summary>
        /// 遍历器
        /// </summary>
        protected virtual IVisitor Visitor {
            get { return visitor; }
        }

        /// <summary>
        /// 上次处理的节点
        /// </summary>
        public virtual Node LastNode {
            get { return lastNode; }
            internal set { lastNode = value; }
        }

        /// <summary>
        /// 生成谱页
        /// </summary>
        /// <returns></returns>
        public override IList<Page> Build() {
            var nameElement = this.Element.Name;
            // Reset so that the first AppendPage call below creates a fresh page instead of moving
            // on to a DualPage half left over from an earlier run.
            lastPage = null;
            try {
                var members = this.Context.Options.Ancestors;
                int endLevel = this.Context.Options.EndLevel;
                int startLevel = this.Context.Options.StartLevel;
                var levelElement = this.Element.Level;

                // Generations per group are the requested span when an end level is set, otherwise
                // the level element's count, and never more than that count. For example
                // StartLevel 1, EndLevel 5 and 6 levels give 5, while EndLevel 10 with 6 levels
                // gives 10, capped to 6.
                int levels = endLevel > 0 ? endLevel - startLevel + 1 : levelElement.Count;
                if (levels > levelElement.Count) {
                    levels = levelElement.Count;
                }
                // Use the ctor with Ascendant List, to get the root group
                var outline = MemberGroup.Create(members, startLevel, levels, IsLandscape, 
                    new OutlineHidenMemberFilter());
                this.lastNode = null;
                var group = outline;
                // The first page is opened with level drawing disabled and receives the document
                // title; the root group starts on it without another break.
                lastPage = AppendPage(true);
                AddTitle(lastPage);
                var titleElement = this.Element.Title;
                // Each pass lays out one generation group. It then advances until Next yields null
                // or an empty group, or the end level is reached.
                while (group != null && group.Count > 0) {
                    this.Context.SetStatus(string.Format("生成纲({0} 至 {1} 世)", group.Start, group.End));
                    currentGroup = group;
                    ReadOnlyCollection<Node> nodes = group.Nodes;
                    // Cleared per group so ProcessNode does not treat the group's first node as
                    // the parent of the previous group's last node, and takes its starting page
                    // from lastPage instead.
                    lastNode = null;
                    // Later groups get a new page when the levels are not set to follow on, or
                    // when IsEnded(lastPage, 1) is true; the root group already has the page
                    // opened above.
                    if (!outline.Equals(group)) {
                        if (!Element.Level.IsFollowedByNext || IsEnded(lastPage, 1)) {
                            lastPage = AppendPage(true);
                        }
                    }
                    // With branch titles on, the group's nodes are split into branches, and each
                    // branch gets its title and level headings through BeginBranch before its
                    // nodes are visited.
                    if (titleElement.IsBranchEnabled) {
                        var branches = nodes.ToBranches();
                        foreach (var branch in branches) {
                            List<Node> branchNodes = branch.Nodes;
                            // BranchTitle must be set before BeginBranch, because AddBranchTitle
                            // reads it from currentGroup, which is this same group.
                            group.BranchTitle = branch.Title;
                            BeginBranch(lastPage, group);
                            // Reset per branch so that ProcessNode's parent check and page choice
                            // do not carry over from the previous branch's last node.
                            lastNode = null;
                            foreach (var node in branchNodes) {
                                node.Accept(Visitor);
                            }
                        }
                    }
                    else {
                        // Without branches the level headings are added once, and all nodes of the
                        // group follow them.
                        this.AddLevels(lastPage, group);
                        foreach (var node in nodes) {
                            node.Accept(Visitor);
                        }
                    }
                    // Stop once this group reaches or passes the requested end level.
                    if (endLevel > 0 && group.End >= endLevel) {
                        break;
                    }
                    // Near the end level, Next is given only the remaining generation count; in
                    // landscape one more is added while that count is still below the group size.
                    // For example EndLevel 10, group.End 6 and levels 5 leave 4, which becomes 5
                    // in landscape.
                    if (endLevel > 0 && endLevel - group.End < levels) {
                        int nextLevel = endLevel - group.End;
                        if (nextLevel < levels && this.IsLandscape) {
                            nextLevel++;
                        }
                        group = group.Next(nextLevel);
                    }
                    else {
                        group = group.Next();
                    }
                }
                // 添加纲纪线
                AddFatherLines();
                // 添加（400）纲纪头线与父名文字
                AddHeadLines();
                // Returns the builder's accumulated Pages as a read-only view.
                return Pages.AsReadOnly();
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// 开始一个分支：必要时换页，并添加分支标题与世代。</summary>
        /// <param name="page">The page.</param>
        protected virtual void BeginBranch(Page page, MemberGroup group) {
            // Breaks to a new page when IsEnded(page, 1) is true. AppendPage also moves the
            // lastPage field to that page, and the next lines read that field.
            if (IsEnded(page, 1)) {
                page = AppendPage(true);
            }
            // Records where the branch's content begins: the next free cell of the current page.
            // AddBranchTitle may overwrite these values with the title's own cell.
            group.StartingPage = this.lastPage;
            group.StartingCellIndex = this.lastPage.LastCellIndex + 1;
            AddBranchTitle(page);
            AddLevels(lastPage, group);
        }

        /// <summary>
        /// Adds the Title of a Branch
        /// </summary>
        /// <param name="page"></param>
        protected virtual void AddBranchTitle(Page page) {
            var target = this.Element.Title;
            string title = this.currentGroup.BranchTitle;
            // When branch titles are off or the branch has no title, nothing is drawn and no cell
            // is used.
            if (!target.IsBranchEnabled || string.IsNullOrEmpty(title)) {
                return;
            }
            // The character 图 is appended to every branch title.
            title = title + "图";
            double x = CellSize.Width;
            double y = CellSize.Height;
            double fh = this.Element.Father.Size;
            double nextPosition = page.Position;
            Rect bounds = page.Bounds;
            Rect rec;
            double left, top, width, height;
            double indent = 0;
            int index = page.LastCellIndex + 1;
            // In portrait the title takes one full-height column at the next free cell index. The
            // column is shortened at the top by the father-name band when the title is limited to
            // the body area. Right-to-left pages count columns from the right edge: Right 800,
            // column width 40 and index 2 give left 680.
            if (!IsLandscape) {
                top = page.Top;
                height = page.Height;
                width = x;
                if (target.IsBodyAreaOnly && fh > 0) {
                    top += fh;
                    height -= fh;
                }
                if (IsRightToLeft) {
                    left = bounds.Right - (index + 1) * x;
                    rec = new Rect(left, top, width, height);
                    nextPosition -= x;
                }
                else {
                    left = bounds.Left + index * x;
                    rec = new Rect(left, top, width, height);
                    nextPosition += x;
                }
            }
            else {
                // In landscape the title takes a full-width row at Top plus index times the cell
                // height.
                left = bounds.Left;
                top = bounds.Top + index * y;
                width = bounds.Width;
                height = y;
                rec = new Rect(left, top, width, height);
                nextPosition += y;
            }
            var textRect = rec;
            // Near-aligned titles are indented along the text direction. Portrait moves the text
            // down by Indent times the font size times the font family's line spacing; landscape
            // moves it right by Indent times the font size. Only the text box shrinks, and the
            // tagged row keeps the full cell.
            if (target.Indent > 0) {
                if (!this.IsLandscape) {
                    if (target.Alignment == ContentAlignment.Near && target.Indent > 0) {
                        double diff = target.Indent * target.Font.FontSize * target.Font.GetTypeface().FontFamily.LineSpacing;
                        textRect.Y += diff;
                        textRect.Height -= diff;
                    }
                }
                else { // landscape
                    if (target.Alignment == ContentAlignment.Near && target.Indent > 0) {
                        double diff = target.Indent * target.Font.FontSize;
                        textRect.X += diff;
                        textRect.Width -= diff;
                    }
                }
            }
            var textContent = new MultilineTextContentBuilder()
                .SetText(title)
                .SetBounds(textRect)
                .SetFont(target.Font)
                .SetLineSpacing(target.LineSpacing)
                .SetLineAlignment(target.LineAlignment)
                .SetAlignment(target.Alignment)
                .SetDirectionVertical(!this.IsLandscape)
                .SetRightToLeft(IsRightToLeft)
                .Build();
            page.Add(textContent);
            // Marks the cell as used, so the next title or node starts one cell further on.
            page.LastCellIndex = index;
            // The group's start is taken from the title only when no starting page is recorded
            // yet, or always in OneFamilyMixed mode.
            if (this.currentGroup.StartingPage == null || this.Context.Model.Type == TypographicType.OneFamilyMixed) {
                this.currentGroup.StartingPage = page;
                this.currentGroup.StartingCellIndex = page.LastCellIndex;
                this.currentGroup.StartingPos = page.Position;
            }
            // Position advances by one column (leftward for right-to-left) or one row, and
            // ContentStart follows it so that content begins after the title.
            page.Position = nextPosition;
            page.ContentStart = page.Position;
            page.TaggedRows.Add(new TaggedRow(index, rec, RowType.Title));
        }

        /// <summary>
        /// Emits the last page (maybe it has free cell position),
        /// followed by <see cref="AppendPage()"/>.</summary>
        /// <value>The last page.</value>
        public override Page LastPage {
            // Setting the last page also forgets lastNode and empties Pages, so the next placement
            // restarts from the given page.
            get { return lastPage; }
            internal set {
                lastPage = value; lastNode = null; Pages.Clear();
            }
        }

        /// <summary>
        /// Creates the next page, aka "page break" or "split down".
        /// </summary>
        /// <returns>The next page.</returns>
        /// <param name="disableAppendLevels">If <c>true</c>,
        ///  the levels are not added to the new page.</param>
        protected override Page AppendPage(bool disableAppendLevels = false) {
            var level = this.Element.Level;
            // 续表
            if (lastPage != null && lastPage.Parent is DualPage) {
                var parent = lastPage.Parent as DualPage;
                if (!lastPage.Equals(parent.Last)) {
                    lastPage = parent.Last;
                    this.OnPageRequested(lastPage, disableAppendLevels);
                    return lastPage;
                }
            }
            // Otherwise a page from CreatePage becomes lastPage before OnPageRequested runs, so
            // the handler sees the new page as current.
            Page page = CreatePage();
            lastPage = page;
            OnPageRequested(page, disableAppendLevels);
            return page;
        }

        /// <summary>
        /// Finds the last sibling that lies on the same page as the given node.
        /// </summary>
        /// <param name="first"></param>
        /// <returns></returns>
        protected virtual Node FindLastSiblingInPage(Node first) {
            // Follows NextSibling links only while the sibling is on the same page, so siblings
            // continued on a later page are left out. With no such sibling the node itself is
            // returned.
            Node last = first;
            while (last.NextSibling != null && last.NextSibling.Page.Equals(last.Page)) {
                last = last.NextSibling;
            }
            return last;
        }

        /// <summary>
        /// Called when a <see cref="Page"/> requested.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="disableAppendLevels"></param>
        protected virtual void OnPageRequested(Page page, bool disableAppendLevels = false) {
            var level = this.Element.Level;
            // Level headings are repeated only on continuation pages: only when appending levels
            // is not disabled, the page has a Previous, levels are always visible, and the page's
            // LastGroup is a different group. Build's first page passes true, so the short-circuit
            // keeps currentGroup, which is not yet set then, from being read.
            if (!disableAppendLevels && page.Previous != null && level.IsAlwaysVisible && !this.currentGroup.Equals(page.LastGroup)) {
                AddLevels(page, this.currentGroup);
            }
        }

        /// <summary>
        /// 处理一个<see cref="Node"/>
        /// </summary>
        /// <param name="node">The node.</param>
        protected virtual void ProcessNode(Node node) {
            try {
                var member = node.Member;
                Page page = null;
                Page lastPage;
                Rect rec;
                var determineColumn = true;
                double left = 0;
                double top = 0;
                double width = CellSize.Width;
                double height = CellSize.Height;
                // When the node is the parent of the node placed just before it, it reuses its
                // first child's page and column instead of taking a new column.
                if (this.lastNode != null) {
                    if (node.Equals(this.lastNode.Parent)) {
                        Node firstChild = node.Children.First;
                        page = firstChild.Page;
                        determineColumn = false;
                        if (!IsLandscape) {
                            left = firstChild.CellBounds.Left;
                        }
                        else {
                            // In landscape the parent is centred between its first child and the
                            // last sibling on the same page: tops 100 and 300 give 200.
                            top = firstChild.CellBounds.Top;
                            if (node.Children.Count > 1) {
                                Node lastChild = FindLastSiblingInPage(firstChild);
                                top = (top + lastChild.CellBounds.Top) / 2;
                            }
                        }
                    }
                    else {
                        // Otherwise the node continues on the page where the previous node ended
                        // up.
                        page = this.lastNode.LastPage;
                    }
                    // This local lastPage is the page the next column is taken from. It is the
                    // previous node's LastPage, or the builder's lastPage for the first node of a
                    // group or branch.
                    lastPage = this.lastNode.LastPage;
                }
                else {
                    lastPage = this.lastPage;
                }
                // Falls back to the newest page in Pages, and creates a page when there is none
                // yet.
                if (page == null) {
                    page = this.Pages.Last;
                }
                if (page == null) {
                    page = this.AppendPage();
                }
                else {
                    // A new column is needed here. EnsurePageAvailable may swap lastPage for a
                    // fresh page when the current one is full, and the node takes the next free
                    // cell index on it, counted from the right edge on right-to-left portrait
                    // pages.
                    if (determineColumn) {
                        EnsurePageAvailable(ref lastPage);
                        page = lastPage;
                        int index = page.LastCellIndex + 1;
                        Rect bounds = page.Bounds;
                        if (!IsLandscape) {
                            if (IsRightToLeft) {
                                left = bounds.Right - (index + 1) * width;
                            }
                            else {
                                left = bounds.Left + index * width;
                            }
                        }
                        else {
                            top = bounds.Top + index * height;
                        }
                    }
                }
                // The other coordinate comes from the node's generation row. Portrait rows stack
                // up from the bottom edge: with 5 levels and height 40, RowIndex 0 sits at Bottom
                // minus 200 and RowIndex 4 at Bottom minus 40. Landscape rows move right by
                // RowIndex times the width.
                if (!IsLandscape) {
                    top = page.Bounds.Bottom - (Element.Level.Count - node.RowIndex) * height;
                }
                else {
                    left = page.Bounds.Left + node.RowIndex * width;
                }
                rec = new Rect(left, top, width, height);
                // Page, LastPage and CellBounds are set before AddNode and the connection
                // strategy, which read them.
                node.Page = page;
                node.LastPage = lastPage;
                node.CellBounds = rec;
                // Only a node that opened a new column calls ForwordStep on its page; a parent
                // sharing its child's column does not.
                if (determineColumn) {
                    ForwordStep(page);
                }
                AddNode(node);
                if (this.NodeConnectionStrategy != null) {
                    this.NodeConnectionStrategy.Execute(node);
                }
                // Remembered so the next node can tell whether it is this node's parent and which
                // page to continue on.
                this.lastNode = node;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// 添加节点
        /// </summary>
        /// <param name="node">The node.</param>
        protected virtual void AddNode(Node node) {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            var target = node.Member;
            var rec = node.CellBounds;
            // The name is the unescaped PuMing, with 公 appended when the node asks for it.
            var name = StringUtility.Unescape(target.PuMing);
            if (node.AppendGong) {
                name += "公";
            }
            // A name equal to 缺 counts as skipped. Skipped, hidden or empty names are drawn as two
            // spaces, so bounds and page records are still produced, while the pendant, index and
            // annotation steps below leave them out.
            bool shouldSkip = name == "缺";
            bool shouldHide = node.HideFromOutline;
            if (shouldSkip || shouldHide || string.IsNullOrEmpty(name)) {
                name = "  ";
            }
            var nameElement = this.Element.Name;
            ContentAlignment lineAlignment = ContentAlignment.Center;
            var alignment = ContentAlignment.Near;
            var font = nameElement.Font;
            // Female members use the female font only when the name element has the female tag
            // enabled.
            if (nameElement.HasFemaleTag) {
                if (target.Gender == Gender.Female) {
                    font = nameElement.FemaleFont;
                }
            }
            Rect textRect = TextRenderer.GetBounds(name, rec, font,
                !IsLandscape, alignment, lineAlignment, false);
            // The indent is worked out once, from the font of the first node handled, and reused
            // for every later node. In portrait, font size 20, family line spacing 1.2 and Indent
            // 1 move the text down by 24; in landscape they move it right by 20.
            if (double.IsNaN(nameIndent)) {
                if (nameElement.Indent > 0) {
                    if (!IsLandscape) {
                        System.Windows.Media.FontFamily fontFamily = font.GetTypeface().FontFamily;
                        nameIndent = font.FontSize * fontFamily.LineSpacing * nameElement.Indent;
                    }
                    else {
                        nameIndent = font.FontSize * nameElement.Indent;
                    }
                }
                else {
                    nameIndent = 0;
                }
            }
            if (nameIndent > 0) {
                if (!IsLandscape) {
                    textRect.Offset(0, nameIndent);
                }
                else {
                    textRect.Offset(nameIndent, 0);
                }
            }
            node.TextBounds = textRect;
            Rect nodeRect = textRect;
            // A line spacing above 1 widens the node box across the text direction by half the
            // extra spacing on each side, taken from the regular name font. Size 20, family
            // spacing 1.2 and LineSpacing 1.5 give 6 on each side.
            if (nameElement.LineSpacing > 1) {
                var fontFamily = nameElement.Font.GetTypeface().FontFamily;
                double diff = nameElement.Font.FontSize * fontFamily.LineSpacing * (nameElement.LineSpacing - 1) / 2;
                if (!IsLandscape) {
                    nodeRect.Inflate(diff, 0);
                }
                else {
                    nodeRect.Inflate(0, diff);
                }
            }
            node.Bounds = nodeRect;
            #region 纲纪线与姓名
            // The pendant and father name are drawn only in portrait, and the father name only for
            // nodes in the first row.
            if (!IsLandscape) {
                if (!shouldSkip && !shouldHide) {
                    AddPendant(node);
                }
                if (node.RowIndex == 0) {
                    AddFatherName(node);
                }
            }
            #endregion

            var debugRect = node.TextBounds;
            node.Page.AddDebugBox(debugRect);
            #region 女字
            // The 女 mark uses half the name font size and goes into the cell space after the name:
            // below it in portrait, or to its right in landscape with the width clamped at zero.
            // The text and node bounds then grow to include it.
            if (target.Gender == Gender.Female && nameElement.AppendFemaleChar) {
                var female = new FontElement() {
                    FontFamily = font.FontFamily,
                    Foreground = font.Foreground,
                    IsBold = false,
                    IsItalic = false,
                    FontSize = font.FontSize / 2
                };
                Rect placement;
                if (!IsLandscape) { // top/vertical
                    placement = new Rect(debugRect.X, debugRect.Bottom, debugRect.Width, rec.Bottom - debugRect.Bottom);
                }
                else {
                    double width2 = rec.Right - debugRect.Right;
                    if (width2 < 0) { width2 = 0; }
                    placement = new Rect(debugRect.Right, debugRect.Top, width2, debugRect.Height);
                }
                var labelRect = TextRenderer.GetBounds("女", placement, female,
                    !IsLandscape, alignment, lineAlignment, false);
                var textContent2 = new TextContent()
                    .SetText("女")
                    .SetFont(female)
                    .SetLocation(labelRect.Location);
                node.Page.Add(textContent2);
                node.Page.AddDebugBox(labelRect);
                // 调整排版
                node.TextBounds = Rect.Union(debugRect, labelRect);
                node.Bounds = Rect.Union(node.Bounds, labelRect);
                node.Page.AddDebugBox(node.Bounds);
            }
            #endregion

            AnchorableIndexContent indexPrevious = null;

            if (!shouldSkip && !shouldHide && !node.HideFromDetails) {
                AddIndex(node);
            }
            // In landscape a first-row node resolves an earlier forward reference: if
            // indexNextMapping holds an index for this member, that index is given this page's
            // number.
            if (!shouldSkip && IsLandscape && node.RowIndex == 0) {
                AnchorableIndexContent indexNext = null;
                if (indexNextMapping.TryGetValue(target.Id, out indexNext)) {
                    indexNext.SetNumber(node.Page.Number);
                }
                AddPrevIndex(node, indexPrevious);
            }
            // Nodes in the group's last row get a continuation index.
            if (!shouldSkip && node.RowIndex == this.currentGroup.Levels - 1) {
                //添加后续索引
                AddNextIndex(node, indexPrevious);
            }

            // The name is drawn at the top-left of TextBounds, which may have grown to include the
            // 女 mark.
            var textRect2 = node.TextBounds;
            var textContent = new TextContent()
                .SetText(name)
                .SetFont(font)
                .SetLocation(textRect2.Location)
                .SetVertical(!IsLandscape);
            node.Page.Add(textContent);
            // Records which page holds this member's outline entry.
            this.Context.SetOutlinePage(target.Id, node.Page);

            if (!shouldSkip && !shouldHide && this.AnnotationStrategy != null) {
                this.AnnotationStrategy.Execute(node);
            }
            // The hang-name annotation is added for every node, including skipped and hidden ones.
            AddNameAnnotation(node);
        }

        /// <summary>
        /// Returns true when the page can take the given number of further cells. Otherwise,
        /// including when the page is null, it opens a page through AppendPage, stores it in page
        /// and returns false. With Rows 10, LastCellIndex 8 still fits one more cell (9 &lt; 10),
        /// but LastCellIndex 9 does not.
        /// </summary>
        protected virtual bool EnsurePageAvailable(ref Page page, double columns = 1) {
            if (page == null) {
                page = this.AppendPage();
                return false;
            }
            else if (page.LastCellIndex + columns >= this.Element.Rows) {
                page = this.AppendPage(disableAppendLevels: false);
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// 添加脚注（排注）
        /// </summary>
        /// <param name="node"></param>
        protected virtual void AddNameAnnotation(Node node) {
            // Writes the member's HangName into the cell space beyond the name, split into as many
            // pieces as fit.
            string text = node.Member.HangName;
            // In portrait the columns start at the node's bottom connection point and run down to
            // the cell bottom. They are shifted by half the name line thickness and, for
            // left-to-right pages, back by one hang font size.
            if (!IsLandscape) {
                var pt = node.BottomConnectionPoint;
                double y = pt.Y;
                double x = pt.X;
                double width = node.CellBounds.Bottom - y;
                var nameElement = Element.Name;
                if (nameElement.Line.IsEnabled) {
                    if (IsRightToLeft)
                        x += nameElement.Line.Thickness / 2;
                    else
                        x -= nameElement.Line.Thickness / 2;
                }
                var hangElement = nameElement.Hang;
                if (!this.IsRightToLeft) {
                    x -= hangElement.Font.FontSize;
                }
                if (!string.IsNullOrEmpty(text) && text.Length > 0) {
                    int charsFit = 0, linesFilled = 0;
                    // Each pass measures how many characters fit in the available length, writes
                    // them as one vertical column and steps sideways by its width plus the line
                    // thickness. The loop stops as soon as nothing fits, so it cannot run forever.
                    while (text.Length > 0) {
                        var size = TextRenderer.Measure(text, hangElement.Font,
                            width, out charsFit, true);
                        if (charsFit <= 0) {
                            break;
                        }
                        var textContent = new TextContent()
                            .SetText(text.Substring(0, charsFit))
                            .SetFont(hangElement.Font)
                            .SetLocation(new Point(x, y + linesFilled))
                            .SetVertical(true);
                        node.Page.Add(textContent);
                        text = text.Substring(charsFit);
                        if (this.IsRightToLeft) {
                            x -= size.Width + nameElement.Line.Thickness;
                        }
                        else {
                            x += size.Width + nameElement.Line.Thickness;
                        }
                    }
                }
            }
            else {
                // In landscape the lines start one hang-font line above the right connection
                // point, at the right edge of the name box, and use the room left up to the cell's
                // right edge. Each further line goes down by its height plus the line thickness.
                var pt = node.RightConnectionPoint;
                var nameElement = this.Element.Name;
                var hangElement = nameElement.Hang;
                double y = pt.Y - hangElement.Font.GetTypeface().FontFamily.LineSpacing * hangElement.Font.FontSize;
                double x = node.Bounds.Right;
                double width = node.CellBounds.Right - node.Bounds.Right;

                if (nameElement.Line.IsEnabled) {
                    y -= nameElement.Line.Thickness / 2;
                }

                if (!string.IsNullOrEmpty(text) && text.Length > 0) {
                    int charsFit = 0;
                    while (text.Length > 0) {
                        var size = TextRenderer.Measure(text, hangElement.Font,
                            width, out charsFit, false);
                        if (charsFit <= 0) {
                            break;
                        }
                        var textContent = new TextContent()
                            .SetText(text.Substring(0, charsFit))
                            .SetFont(hangElement.Font)
                            .SetLocation(new Point(x, y))
                            .SetVertical(false);
                        node.Page.Add(textContent);
                        text = text.Substring(charsFit);
                        y += size.Height + nameElement.Line.Thickness;
                    }
                }
            }
        }
    }
}
