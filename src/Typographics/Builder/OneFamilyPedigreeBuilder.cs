/*
 * Lays out the outline part of a one-family pedigree one generation block at a time, and can split
 * each block into titled branches. The parameterless Build walks the MemberGroup blocks itself,
 * visits each node with the base Visitor, and finishes with father and head lines. The
 * four-argument Build handles a single group on a PageCollection supplied by the caller. For each
 * branch it lays out the outline nodes, fires GroupDone, and then passes the branch's original
 * nodes to a OneFamilyDetailsBuilder, which continues on the same pages while lastPage follows it.
 * BeginBranch and AddBranchTitle put the branch title in its own cell before the levels are added.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.ViewModels;

namespace LorneTro.Typographics.Builder
{
    internal class OneFamilyPedigreeBuilder : DefaultPedigreeBuilder
    {
        /// <summary>
        /// Set only by the four-argument Build; while it is non-null, Pages returns it instead of
        /// the base collection, so the result reflects the collection the caller passed in.
        /// </summary>
        private PageCollection pages;
        /// <summary>
        /// Holds the details builder of the branch processed most recently. It is reset to null at
        /// the start of each branch, so after Build it refers to the last branch only if that
        /// branch had details, and is null otherwise.
        /// </summary>
        private OneFamilyDetailsBuilder detailsBuilder;

        protected override PageCollection Pages
        {
            get
            {
                if (this.pages != null)
                {
                    return this.pages;
                }
                return base.Pages;
            }
        }

        /// <summary>
        /// Draws the title rule from the title row's bounds only when the line element is enabled
        /// and has a positive thickness. In right-to-left layout the rule runs down the row's left
        /// edge; otherwise it runs along the row's bottom edge from left to right.
        /// </summary>
        protected virtual void OnPrimaryTitleDone(Page page, TaggedRow row)
        {
            var lineElement = this.Element.Title.Line;
            if (lineElement.IsEnabled && lineElement.Thickness > 0)
            {
                if (this.IsRightToLeft)
                {

                    page.Add(new LineContent()
                   .SetElement(lineElement)
                   .SetX1(row.Bounds.TopLeft)
                   .SetX2(row.Bounds.BottomLeft));
                }
                else
                {
                    page.Add(new LineContent()
              .SetElement(lineElement)
              .SetX1(row.Bounds.BottomLeft)
              .SetX2(row.Bounds.BottomRight));

                }
            }
        }

        protected virtual void ProcessNodeMixed(Node node)
        {
            this.ProcessNode(node);
        }

        /// <summary>
        /// Lays out one group into the caller's pages. With isFirst a fresh page and the title are
        /// added. Otherwise a new page starts only when levels are not set to follow on or
        /// IsEnded(lastPage, 1) is true. group is checked first, and pages is checked and stored in
        /// the same step.
        /// </summary>
        public virtual IList<Page> Build(MemberGroup group, Page lastPage, bool isFirst, PageCollection pages)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            this.pages = pages ?? throw new ArgumentNullException("pages");
            this.lastPage = lastPage;
            this.currentGroup = group;
            this.lastNode = null;
            TaggedRow taggedRow = null;

            if (isFirst)
            {
                this.lastPage = this.AppendPage(true);
                taggedRow = this.AddTitle(this.lastPage);
                if (taggedRow != null)
                {
                    this.OnPrimaryTitleDone(this.lastPage, taggedRow);

                }
            }
            else if (!this.Element.Level.IsFollowedByNext || this.IsEnded(this.lastPage, 1))
            {
                this.lastPage = this.AppendPage(true);
            }
            try
            {

                this.Context.SetStatus(string.Format("生成纲({0} 至 {1} 世)", group.Start, group.End));
                // Branches are built with OutlineHidenMemberFilter, so each branch's Nodes holds
                // only the members that filter accepts, while OriginalNodes keeps all of them for
                // the details pass below.
                foreach (var branch in group.Nodes.ToBranches(new OutlineHidenMemberFilter()))
                {
                    var nodes = branch.Nodes;
                    // BranchTitle on the shared group is overwritten for each branch because
                    // BeginBranch and AddBranchTitle read it from there. lastNode and
                    // detailsBuilder are cleared so nothing carries over from the previous branch.
                    group.BranchTitle = branch.Title;
                    this.BeginBranch(this.lastPage, group);
                    this.lastNode = null;
                    this.detailsBuilder = null;
                    foreach (var node in nodes)
                    {
                        node.Accept(this.Visitor);
                    }

                    if (this.GroupDone != null)
                    {
                        this.GroupDone(group, this.lastPage, this.CellSize);
                    }

                    // Details come from the unfiltered originals, copied with
                    // DetailsHidenMemberFilter. Landscape details start their group at group.Start
                    // + 1, portrait details at group.Start. The details builder writes into the
                    // same pages starting at lastPage, and lastPage then moves to where it
                    // stopped, so the next branch continues after it.
                    IList<Node> details = branch.OriginalNodes.FilterAndCopy(new DetailsHidenMemberFilter());
                    if (details.Count > 0)
                    {
						MemberGroup details2 = (!this.IsLandscape) ? MemberGroup.From(details, group.Start) : MemberGroup.FromLandscape(details, group.Start + 1);
                        this.detailsBuilder = new OneFamilyDetailsBuilder();
                        this.detailsBuilder.SetContext(this.Context);
                        this.detailsBuilder.Build(details2, this.lastPage, this.pages);
                        this.lastPage = this.detailsBuilder.LastPage;
                    }
                    this.lastNode = null;
                }
                return this.Pages.AsReadOnly();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Delegates to the details builder of the last processed branch, and does nothing when
        /// that branch had no details.
        /// </summary>
        internal void FillLastPageGridLines()
        {
            if (this.detailsBuilder != null)
            {
                this.detailsBuilder.FillLastPageGridLines();
            }
        }
		/// <summary>
		/// Invoked after each branch's outline nodes are visited and before its details, with the
		/// group, the current last page and the cell size.
		/// </summary>
		internal Action<MemberGroup, Page, Size> GroupDone { get; set; }

        /// <summary>
        /// Lays out the whole outline from the context options, one MemberGroup of levels at a
        /// time, with the title added on the first page only.
        /// </summary>
        public override IList<Page> Build()
        {
            this.lastPage = null;
            try
            {
                
                var ancestors = this.Context.Options.Ancestors;
                var end = this.Context.Options.EndLevel;
                var level = this.Context.Options.StartLevel;
                var levelElement = this.Element.Level;
                // block is the number of levels per group: end - start + 1 when EndLevel is
                // positive, otherwise the level element's Count, and never above Count. Example:
                // start 1, end 12 and Count 5 give block 5, so the groups cover levels 1-5 and
                // 6-10. Then end - group.End is 2, which is less than block, so Next(2) is
                // requested (Next(3) in landscape), and the loop breaks once a group's End is at
                // least 12.
                var block = end > 0 ? end - level + 1 : levelElement.Count;
                if (block > levelElement.Count) block = levelElement.Count;
                var group = MemberGroup.Create(ancestors, level, block, this.IsLandscape, new OutlineHidenMemberFilter());
                this.lastNode = null;
                var firstGroup = group;
                this.lastPage = this.AppendPage(true);
                this.AddTitle(this.lastPage);
                var titleElem = this.Element.Title;
                while (group != null && group.Count > 0)
                {
                    this.Context.SetStatus(string.Format("生成纲({0} 至 {1} 世)", group.Start, group.End));
                    this.currentGroup = group;
                    var nodes = group.Nodes;
                    lastNode = null;
                    // Every group after the first starts on a new page unless levels follow on and
                    // IsEnded(lastPage, 1) is false.
                    if (!firstGroup.Equals(group))
                    {
                        if (!this.Element.Level.IsFollowedByNext || this.IsEnded(this.lastPage, 1))
                        {
                            this.lastPage = this.AppendPage(true);
                        }
                    }
                    // With branch titles enabled, each branch gets its own title cell and level
                    // header through BeginBranch. Otherwise the group's levels are added once and
                    // its nodes are visited in order.
                    if (titleElem.IsBranchEnabled)
                    {
                        foreach (var branch in nodes.ToBranches())
                        {
                            var nodes2 = branch.Nodes;
                            group.BranchTitle = branch.Title;
                            this.BeginBranch(this.lastPage, group);
                            lastNode = null;
                            foreach (var node in nodes2)
                            {
                                node.Accept(this.Visitor);
                            }
                        }
                    }
                    else
                    {
                        this.AddLevels(this.lastPage, group);
                        foreach (var node2 in nodes)
                        {
                            node2.Accept(this.Visitor);
                        }
                    }
                    // When EndLevel is 0 or less, neither check applies and the loop runs until
                    // Next yields null or an empty group.
                    if (end > 0 && group.End >= end)
                    {
                        break;
                    }
                    if (end > 0 && end - group.End < block)
                    {
                        int num = end - group.End;
                        if (num < block && this.IsLandscape)
                        {
                            num++;
                        }
                        group = group.Next(num);
                    }
                    else
                    {
                        group = group.Next();
                    }
                }
                // Father and head lines are added once, after all groups have been laid out.
                this.AddFatherLines();
                this.AddHeadLines();
                return this.Pages.AsReadOnly();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Puts the branch title in the next free cell (LastCellIndex + 1) and moves the content
        /// position one cell on, so the levels follow the title. Nothing is drawn when branch
        /// titles are disabled or the current group has no title.
        /// </summary>
        protected virtual void AddBranchTitle(Page page)
        {
            var titleElem = this.Element.Title;
            var branchTitle = this.currentGroup.BranchTitle;
            if (!titleElem.IsBranchEnabled || string.IsNullOrEmpty(branchTitle))
            {
                return;
            }
            var w = this.CellSize.Width;
            var h = this.CellSize.Height;
            var fatherSize = this.Element.Father.Size;
            var contentStart = page.Position;
            var pageBounds = page.Bounds;
            Rect rect;
            double x = 0;
            double y;
            double width;
            double height;
            var cellIndex = page.LastCellIndex + 1;
            // In portrait, the title is a column one cell wide and as tall as the page, shortened
            // by the father area when IsBodyAreaOnly is set. Right-to-left example: bounds right
            // 1000, cell width 50 and LastCellIndex 2 give cellIndex 3 and x = 1000 - 4 * 50 =
            // 800, and the content position moves 50 to the left.
            if (!this.IsLandscape)
            {
                y = page.Top;
                height = page.Height;
                width = w;
                if (titleElem.IsBodyAreaOnly && fatherSize > 0)
                {
                    y += fatherSize;
                    height -= fatherSize;
                }

                if (this.IsRightToLeft)
                {
                    x = pageBounds.Right - (cellIndex + 1) * w;
                    rect = new Rect(x, y, width, height);
                    contentStart -= w;

                }
                else
                {
                    x = pageBounds.Left + cellIndex * w;
                    rect = new Rect(x, y, width, height);
                    contentStart += w;
                }
            }
            else
            {
                // In landscape, the title is a full-width row one cell high, placed at cellIndex
                // rows below the top.
                x = pageBounds.Left;
                y = pageBounds.Top + cellIndex * h;
                width = pageBounds.Width;
                height = h;

                rect = new Rect(x, y, width, height);
                contentStart += h;
            }

            var textBounds = rect;
            // Indent is given in font-size units and applies only to near-aligned titles. In
            // portrait it runs down the column, so it is also multiplied by the font family's line
            // spacing.
            if(titleElem.Indent > 0 && titleElem.Alignment == ContentAlignment.Near)
            {
                if(this.IsLandscape)
                {
                    var indent = titleElem.Indent * titleElem.Font.FontSize;
                    textBounds.X += indent;
                    textBounds.Width -= indent;
                }
                else
                {
                    var indent = titleElem.Indent * titleElem.Font.FontSize * titleElem.Font.GetTypeface().FontFamily.LineSpacing;
                    textBounds.Y += indent;
                    textBounds.Height -= indent;
                }
                
            }

            var tc = new MultilineTextContentBuilder()
                .SetText(branchTitle)
                .SetBounds(textBounds)
                .SetFont(titleElem.Font)
                .SetLineSpacing(titleElem.LineSpacing)
                .SetLineAlignment(titleElem.LineAlignment)
                .SetAlignment(titleElem.Alignment)
                .SetDirectionVertical(!this.IsLandscape)
                .SetRightToLeft(this.IsRightToLeft)
                .Build();
            page.Add(tc);

            page.LastCellIndex = cellIndex;
            // The group's starting point is recorded only if it is not yet set, except for the
            // OneFamilyMixed type, where each branch title resets it. BeginBranch sets
            // StartingPage just before this call, so for that caller only the mixed type replaces
            // it here.
            if (this.currentGroup.StartingPage == null || Context.Model.Type == TypographicType.OneFamilyMixed)
            {
                this.currentGroup.StartingPage = page;
                this.currentGroup.StartingCellIndex = page.LastCellIndex;
                this.currentGroup.StartingPos = page.Position;
            }
            // Position and ContentStart both move past the title cell, and a TaggedRow marks that
            // cell as a title row.
            page.Position = contentStart;
            page.ContentStart = page.Position;
            page.TaggedRows.Add(new TaggedRow(cellIndex, rect, RowType.Title));
        }

        /// <summary>
        /// Appends a page when IsEnded(page, 1) is true, records the group's start on lastPage at
        /// the next cell index, and then adds the branch title and the level header.
        /// </summary>
        protected virtual void BeginBranch(Page page, MemberGroup group)
        {
            if (this.IsEnded(page, 1))
            {
                page = this.AppendPage(true);
            }
            group.StartingPage = this.lastPage;
            group.StartingCellIndex = this.lastPage.LastCellIndex + 1;

            this.AddBranchTitle(page);
            this.AddLevels(this.lastPage, group);
        }        
    }
}
