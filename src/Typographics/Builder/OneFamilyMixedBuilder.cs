/*
 * Lays out a one-family outline as pages and draws the separator lines between its cells and
 * bands. Build splits the selected level range into MemberGroup blocks and hands each block to a
 * OneFamilyPedigreeBuilder, which fills the shared page collection and continues from the previous
 * block's last page. When a group is finished, the page builder calls back into
 * OnOutlineGroupDone. That callback walks the group's pages and adds level, title and father
 * lines, then resets the group's start fields and clears the last page's tagged rows. SetContext
 * must run before Build, because every method reads the context's model and options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder
{
    class OneFamilyMixedBuilder
    {
        /// <summary>
        /// Shared by every method and set only through SetContext; while it is null, any call that
        /// reads context.Model throws a NullReferenceException.
        /// </summary>
        DocumentBuilderContext context;
        /// <summary>
        /// Filled by the page builder during Build and returned as this same instance rather than a
        /// copy.
        /// </summary>
        readonly PageCollection pages = new PageCollection();

        /// <summary>
        /// Holds the group the page builder is working on in the current pass of the Build loop.
        /// </summary>
        MemberGroup currentGroup;

        public OneFamilyMixedBuilder()
        {
        }

        /// <summary>
        /// Returns this instance so the call can be chained straight into Build.
        /// </summary>
        public virtual OneFamilyMixedBuilder SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        /// <summary>
        /// Draws a horizontal father line across cells startIndex through endIndex, at the page top
        /// plus the father band's size. x1 is the leading edge of the start cell and x2 is the far
        /// edge of the end cell. Left to right with Left 10 and cell width 20, cells 2..4 give x1 =
        /// 50 and x2 = 110. Right to left with Right 200, the same cells give x1 = 160 and x2 =
        /// 100.
        /// </summary>
        protected virtual void BuildLineContent(Page page, int startIndex, int endIndex, Size cellSize)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            var father = context.Model.Outline.Father;
            var lineElement = father.Line;
            var fatherSize = father.Size;

            var x1 = 0d;
            var x2 = 0d;
            var y = page.Top + fatherSize;

            // Right-to-left layout counts cells from the right edge, so the x values decrease as
            // the index grows.
            if (context.Model.IsLeftOpen)
            {
                x1 = page.Bounds.Right - startIndex * cellSize.Width;
                x2 = page.Bounds.Right - (endIndex + 1) * cellSize.Width;
            }
            else
            {
                x1 = page.Left + startIndex * cellSize.Width;
                x2 = page.Left + (endIndex + 1) * cellSize.Width;
            }

            var lineContent = new LineContent()
                .SetX1(new Point(x1, y))
                .SetX2(new Point(x2, y))
                .SetElement(lineElement);

            page.Add(lineContent);
        }

        /// <summary>
        /// Works like the overload above, but the caller supplies the vertical offset and the line
        /// style. A zero or negative offset draws nothing, so a band whose cumulative size is zero
        /// gets no line.
        /// </summary>
        protected virtual void BuildLineContent(Page page, int startIndex, int endIndex, Size cellSize, double offset, LineElement lineElement)
        {
            if (offset <= 0)
                return;

            var father = context.Model.Outline.Father;

            var x1 = 0d;
            var x2 = 0d;
            var y = page.Top + offset;

            if (context.Model.IsLeftOpen)
            {
                x1 = page.Bounds.Right - startIndex * cellSize.Width;
                x2 = page.Bounds.Right - (endIndex + 1) * cellSize.Width;
            }
            else
            {
                x1 = page.Left + startIndex * cellSize.Width;
                x2 = page.Left + (endIndex + 1) * cellSize.Width;
            }

            var lineContent = new LineContent()
                .SetX1(new Point(x1, y))
                .SetX2(new Point(x2, y))
                .SetElement(lineElement);

            page.Add(lineContent);
        }

        /// <summary>
        /// Draws the vertical divider after cell cellIndex, in portrait only. It runs from below
        /// the stacked header bands (level, father, level name and name sizes added together) down
        /// to the page bottom. In landscape it adds nothing. Example: Left 0, cell width 30 and
        /// index 1 give x = 60.
        /// </summary>
        protected virtual void AddCellLine(Page page, int cellIndex, Size cellSize)
        {
            var isRtl = context.Model.IsLeftOpen;
            var detailsElement = context.Model.Details;

            // The last row needs no divider after it, so it is skipped.
            if (cellIndex >= detailsElement.Rows - 1)
                return;

            var isLandscpe = detailsElement.IsLandscape;
            var bounds = page.Bounds;
            var lineElement = detailsElement.Cell.Line;
            var childHeight = detailsElement.Level.Size + detailsElement.Father.Size
                + detailsElement.Level.Name.Size + detailsElement.Name.Size;
            var lineContent = new LineContent();
            if (!isLandscpe)
            {
                double x;
                double y = bounds.Top + childHeight;
                double bottom = bounds.Bottom;

                if (isRtl)
                {
                    x = bounds.Right - cellSize.Width * (cellIndex + 1);
                    lineContent.SetX1(new Point(x, y));
                    lineContent.SetX2(new Point(x, bottom));
                }
                else
                {
                    x = bounds.Left + cellSize.Width * (cellIndex + 1);
                    lineContent.SetX1(new Point(x, y));
                    lineContent.SetX2(new Point(x, bottom));
                }
                lineContent.SetElement(lineElement);
                page.Add(lineContent);
            }
        }

        /// <summary>
        /// Draws a divider after cell cellIndex that spans the whole page. In portrait it is a
        /// vertical line at the cell's far edge. In landscape it is a horizontal line at Top +
        /// cellHeight * (cellIndex + 1); for example, height 40 and index 2 give Top + 120.
        /// </summary>
        protected virtual void AddRowLine(Page page, int cellIndex, Size cellSize)
        {
            var detailsElement = context.Model.Details;
            if (cellIndex >= detailsElement.Rows - 1)
                return;

            var isLandscpe = detailsElement.IsLandscape;
            var isRtl = context.Model.IsLeftOpen;
            // Indices outside 0..LastCellIndex are ignored, so callers can pass ranges beyond the
            // cells the page has used.
            if (cellIndex > page.LastCellIndex || cellIndex < 0)
                return;

            var lineElement = detailsElement.Cell.Line;
            var bounds = page.Bounds;
            var lineContent = new LineContent();
            if (!isLandscpe)
            {
                var x = isRtl ? bounds.Right - cellSize.Width * (cellIndex + 1) : bounds.Left + cellSize.Width * (cellIndex + 1);

                lineContent.SetX1(new Point(x, bounds.Top));
                lineContent.SetX2(new Point(x, bounds.Bottom));
            }
            else
            {
                var y = cellSize.Height * (cellIndex + 1) + bounds.Top;

                lineContent.SetX1(new Point(bounds.Left, y));
                lineContent.SetX2(new Point(bounds.Right, y));
            }

            lineContent.SetElement(lineElement);
            page.Add(lineContent);
        }

        /// <summary>
        /// Chooses, for each boundary in the range, between a full-height row line and a shorter
        /// cell line below the headers. The full line is used when cell lines are not body-only, or
        /// when the index is tagged as the end of a member. In landscape AddCellLine draws nothing,
        /// so in body-only mode only member endings get a line there.
        /// </summary>
        protected virtual void AddRowLineRange(Page page, int startIndex, int endIndex, Size cellSize)
        {
            var detailsElement = context.Model.Details;
            // The list of member-ending indices is built once per call from this page's tagged
            // rows.
            var memberList = page.TaggedRows.Where(x => x.Type == RowType.EndingOfMember).Select(x => x.Index).ToList();

            for (int i = startIndex; i <= endIndex; i++)
            {
                if (detailsElement.Cell.IsBodyOnly == false || memberList.Contains(i))
                    AddRowLine(page, i, cellSize);
                else
                    AddCellLine(page, i, cellSize);
            }
        }

        /// <summary>
        /// Called back by the page builder when an outline group is finished. It returns at once if
        /// the group has no starting page. Otherwise it adds vertical lines on the outer edge of
        /// every Levels and Title row on each page of the group, using the left edge when
        /// right-to-left and the right edge otherwise. It then draws the father lines and resets
        /// the group.
        /// </summary>
        protected virtual void OnOutlineGroupDone(MemberGroup group, Page lastPage, Size cellSize)
        {
            var firstPage = group.StartingPage;
            if (firstPage == null)
                return;

            var isRtl = context.Model.IsLeftOpen;
            var outlineElement = context.Model.Outline;
            LineElement lineElement = null;

            var current = lastPage;
            List<TaggedRow> rows = null;
            // Walks backwards from the last page via Previous and stops before the starting page,
            // which is handled separately because its rows must be filtered by the group's start
            // cell. If the starting page is never reached, the walk runs until Previous is null.
            while (current != null && !current.Equals(group.StartingPage))
            {
                // Rows at index Rows - 1 are excluded, since the last row has no following
                // boundary to mark.
                rows = current.TaggedRows.Where(x => x.Type == RowType.Levels
                   && x.Index >= 0 && x.Index < outlineElement.Rows - 1).ToList();

                if (rows.Count > 0)
                {
                    lineElement = outlineElement.Level.Line;
                    if (lineElement.IsEnabled && lineElement.Thickness > 0)
                    {
                        rows.ForEach(row =>
                        {
                            if (isRtl)
                                current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopLeft).SetX2(row.Bounds.BottomLeft));
                            else
                                current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopRight).SetX2(row.Bounds.BottomRight));
                        });
                    }
                }

                rows = current.TaggedRows.Where(x => x.Type == RowType.Title
                    && x.Index >= 0 && x.Index < outlineElement.Rows - 1).ToList();
                if (rows.Count > 0)
                {
                    lineElement = outlineElement.Title.Line;
                    if (lineElement.IsEnabled && lineElement.Thickness > 0)
                    {
                        rows.ForEach(row =>
                        {
                            if (isRtl)
                                current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopLeft).SetX2(row.Bounds.BottomLeft));
                            else
                                current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopRight).SetX2(row.Bounds.BottomRight));
                        });
                    }
                }

                current = current.Previous;
            }

            current = group.StartingPage;

            // On the starting page, only rows from the group's starting cell onward belong to this
            // group.
            rows = current.TaggedRows.Where(x => x.Type == RowType.Levels
                && x.Index >= group.StartingCellIndex && x.Index < outlineElement.Rows - 1).ToList();
            if (rows.Count > 0)
            {
                lineElement = outlineElement.Level.Line;
                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                {
                    rows.ForEach(row =>
                    {
                        if (isRtl)
                            current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopLeft).SetX2(row.Bounds.BottomLeft));
                        else
                            current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopRight).SetX2(row.Bounds.BottomRight));
                    });
                }
            }

            rows = current.TaggedRows.Where(x => x.Type == RowType.Title
                && x.Index >= group.StartingCellIndex && x.Index < outlineElement.Rows - 1).ToList();
            if (rows.Count > 0)
            {
                lineElement = outlineElement.Title.Line;
                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                {
                    rows.ForEach(row =>
                    {
                        if (isRtl)
                            current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopLeft).SetX2(row.Bounds.BottomLeft));
                        else
                            current.Add(new LineContent().SetElement(lineElement).SetX1(row.Bounds.TopRight).SetX2(row.Bounds.BottomRight));
                    });
                }
            }
            // Father lines are horizontal and are drawn only in portrait, and only when the line
            // is enabled and has thickness. The group reset below also happens inside this block.
            var father = outlineElement.Father;
            lineElement = father.Line;
            if (!outlineElement.IsLandscape && lineElement.IsEnabled && lineElement.Thickness > 0)
            {
                // The father line starts at the group's first cell. When titles are not confined
                // to the body area, it starts after the highest Title row on the first page
                // instead; titles at 3 and 4 give startY = 5.
                var startY = group.StartingCellIndex;

                if (!outlineElement.Title.IsBodyAreaOnly)
                {
                    if (firstPage.TaggedRows.Where(x => x.Type == RowType.Title).Count() > 0)
                        startY = firstPage.TaggedRows.Where(x => x.Type == RowType.Title).Select(x => x.Index).Max() + 1;
                }

                // A group on a single page needs one line, up to the last cell that page used.
                if (firstPage.Equals(lastPage))
                {
                    BuildLineContent(firstPage, startY, firstPage.LastCellIndex, cellSize);
                    // A null StartingPage marks the group as closed, so a repeated callback
                    // returns early. Clearing the tagged rows stops them from being processed
                    // again.
                    group.StartingPage = null;
                    group.StartingCellIndex = -1;
                    group.StartingPos = 0;
                    lastPage.TaggedRows.Clear();
                    return;
                }

                // A multi-page group draws the first page from startY to the last row and the last
                // page from 0 to its last used cell. The loop below covers every page in between
                // with the full row range.
                BuildLineContent(firstPage, startY, outlineElement.Rows - 1, cellSize);
                BuildLineContent(lastPage, 0, lastPage.LastCellIndex, cellSize);
                for (firstPage = firstPage.Next; firstPage != null; firstPage = firstPage.Next)
                {
                    if (firstPage.Equals(lastPage))
                        break;

                    BuildLineContent(firstPage, 0, outlineElement.Rows - 1, cellSize);
                }
                group.StartingPage = null;
                group.StartingCellIndex = -1;
                group.StartingPos = 0;
                lastPage.TaggedRows.Clear();
            }
        }

        /// <summary>
        /// Draws the band and cell lines for a finished details group. First it closes off the cell
        /// just before the group's start, when the group does not begin at index 0.
        /// </summary>
        protected virtual void OnDetailsGroupDone(MemberGroup group, Page lastPage, Size cellSize)
        {
            var firstPage = group.StartingPage;
            var detailsElement = context.Model.Details;
            var father = detailsElement.Father;
            var lineElement = detailsElement.Cell.Line;

            if (group.StartingCellIndex - 1 >= 0)
                AddRowLine(firstPage, group.StartingCellIndex - 1, cellSize);

            // The band offsets add up from the top of the page. For example, level 10, father 15,
            // level name 8 and name 12 give lines at 10, 25, 33 and 45.
            var levelSize = detailsElement.Level.Size;
            var fatherSize = father.Size + levelSize;
            var levelNameSize = detailsElement.Level.Name.Size + fatherSize;
            var nameSize = levelNameSize + detailsElement.Name.Size;

            var startY = group.StartingCellIndex;

            var nameElement = detailsElement.Name;
            var levelElement = detailsElement.Level;
            var levelNameElement = levelElement.Name;

            var lastY = 0;

            // On a single page, every line runs from the group's start cell to the page's last
            // used cell, and the method returns here.
            if (firstPage.Equals(lastPage))
            {
                lastY = firstPage.LastCellIndex;
                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, levelSize, levelElement.Line);

                if (father.Line.IsEnabled && father.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, fatherSize, father.Line);

                if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, levelNameSize, levelNameElement.Line);

                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, nameSize, nameElement.Line);

                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                    AddRowLineRange(firstPage, startY, lastY, cellSize);

                return;
            }
            else
            {
                // The first page of a multi-page group is drawn from the start cell to the last
                // row.
                lastY = detailsElement.Rows - 1;
                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, levelSize, levelElement.Line);

                if (father.Line.IsEnabled && father.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, fatherSize, father.Line);

                if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, levelNameSize, levelNameElement.Line);

                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                    BuildLineContent(firstPage, startY, lastY, cellSize, nameSize, nameElement.Line);

                if (lineElement.IsEnabled && lineElement.Thickness > 0)
                    AddRowLineRange(firstPage, startY, lastY, cellSize);


                // The last page is drawn from cell 0 to its last used cell. startY stays 0 for the
                // middle pages below.
                lastY = lastPage.LastCellIndex; startY = 0;

                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                    BuildLineContent(lastPage, startY, lastY, cellSize, levelSize, levelElement.Line);

                if (father.Line.IsEnabled && father.Line.Thickness > 0)
                    BuildLineContent(lastPage, startY, lastY, cellSize, fatherSize, father.Line);

                if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                    BuildLineContent(lastPage, startY, lastY, cellSize, levelNameSize, levelNameElement.Line);

                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                    BuildLineContent(lastPage, startY, lastY, cellSize, nameSize, nameElement.Line);

                AddRowLineRange(lastPage, startY, lastY, cellSize);

                // When the last page directly follows the first page, there are no middle pages to
                // draw.
                if (lastPage.Equals(firstPage.Next))
                    return;

                // Each middle page is filled completely, from cell 0 to Rows - 1.
                for (firstPage = firstPage.Next, lastY = detailsElement.Rows - 1; firstPage != null; firstPage = firstPage.Next)
                {
                    if (lastPage.Equals(firstPage))
                        break;

                    if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0)
                        BuildLineContent(firstPage, startY, lastY, cellSize, levelSize, levelElement.Line);

                    if (father.Line.IsEnabled && father.Line.Thickness > 0)
                        BuildLineContent(firstPage, startY, lastY, cellSize, fatherSize, father.Line);

                    if (levelNameElement.Line.IsEnabled && levelNameElement.Line.Thickness > 0)
                        BuildLineContent(firstPage, startY, lastY, cellSize, levelNameSize, levelNameElement.Line);

                    if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0)
                        BuildLineContent(firstPage, startY, lastY, cellSize, nameSize, nameElement.Line);

                    if (lineElement.IsEnabled && lineElement.Thickness > 0)
                        AddRowLineRange(firstPage, startY, lastY, cellSize);
                }
            }

            // Closes the group and clears the tagged rows of the last page, as the outline
            // callback does.
            group.StartingPage = null;
            group.StartingCellIndex = -1;
            group.StartingPos = 0;
            lastPage.TaggedRows.Clear();
        }

        /// <summary>
        /// Splits the chosen level range into groups, builds pages for each group in turn, and
        /// returns the collected pages.
        /// </summary>
        public virtual IEnumerable<Page> Build()
        {
            try
            {
                var outline = context.Model.Outline;
                var ancestors = context.Options.Ancestors;
                var startLevel = context.Options.StartLevel;
                var levelElement = outline.Level;

                var end = context.Options.EndLevel;

                // The number of levels per group. With StartLevel 2 and EndLevel 6 it is 5. With
                // no end level (zero or less) every level is used, and the result is never more
                // than the level count.
                var blockSize = end > 0 ? (end - startLevel + 1) : levelElement.Count;
                if (blockSize > levelElement.Count)
                    blockSize = levelElement.Count;

                var rootGroup = MemberGroup.Create(ancestors, startLevel, blockSize, outline.IsLandscape, null);

                var group = rootGroup;

                Page previous = null;
                OneFamilyPedigreeBuilder pageBuilder = null;
                pageBuilder = new OneFamilyPedigreeBuilder();
                // The callback must be attached before the first group is built, so that each
                // finished group receives its outline lines.
                pageBuilder.GroupDone = OnOutlineGroupDone;

                pageBuilder.SetContext(context);

                // The loop ends when Next yields no group or an empty one, or when the end level
                // is reached.
                while (group != null && group.Count > 0)
                {
                    currentGroup = group;
                    // The page builder is told whether this is the root group. It continues from
                    // the previous group's last page and adds to the shared pages collection.
                    pageBuilder.Build(group, previous, rootGroup.Equals(group), pages);

                    previous = pageBuilder.LastPage;

                    if (end > 0 && group.End >= end)
                        break;

                    // When fewer than blockSize levels remain before the end level, only the
                    // remainder is requested; landscape takes one extra. Example: end 10,
                    // group.End 8 and block 5 give a remainder of 2, or 3 in landscape.
                    if (end > 0 && end - group.End < blockSize)
                    {
                        int remainder = end - group.End;
                        if (remainder < blockSize && outline.IsLandscape)
                            remainder += 1;
                        group = group.Next(remainder);
                    }
                    else
                    {
                        group = group.Next();
                    }
                }
                if (pageBuilder != null)
                {
                    // After the last group, the grid lines of the final page are filled in.
                    pageBuilder.FillLastPageGridLines();
                }
                return pages;
            }
            catch (Exception ex) { throw ex; }

        }
    }
}
