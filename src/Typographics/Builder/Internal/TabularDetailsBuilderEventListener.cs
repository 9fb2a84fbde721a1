/*
 * Rules a tabular page layout with separator lines. As leaf nodes are added, it records an
 * ending-of-member tagged row on the node's last page. When building finishes, it walks the pages
 * backward from the last one and adds LineContent items for the father strip, the name strips, the
 * level bands, the cell boundaries and the title, levels and member-ending rows. SetModel and
 * SetCellSize must run before any other member, because every geometry calculation reads model and
 * cellSize. Cells advance along X in portrait (leftward when right-to-left) and along Y in
 * landscape, while level bands stack across the other axis after the father strip. Lines crossing
 * the page are split around tagged rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    /// <summary>
    /// Keeps no per-page state of its own; every line it adds is derived from model, cellSize and
    /// each page's bounds and tagged rows.
    /// </summary>
    class TabularDetailsBuilderEventListener : IBuilderEventListener
    {
        /// <summary>
        /// Layout model set through SetModel; the properties and every drawing method dereference
        /// it, so it must be set before anything else is called.
        /// </summary>
        private TypographicElement model;
        /// <summary>
        /// Size of one cell. Width is the step between cells in portrait and the width of a level
        /// band in landscape; Height plays the opposite roles.
        /// </summary>
        private Size cellSize;

        /// <summary>
        /// Fluent setter that returns this, so it can be chained with SetCellSize on the same
        /// instance.
        /// </summary>
        public virtual IBuilderEventListener SetModel(TypographicElement model)
        {
            this.model = model;
            return this;
        }

        /// <summary>
        /// Fluent setter; the size is read again on every drawing call, so changing it between
        /// calls changes later geometry.
        /// </summary>
        public virtual IBuilderEventListener SetCellSize(Size cellSize)
        {
            this.cellSize = cellSize;
            return this;
        }

        /// <summary>
        /// Taken from the model's IsLeftOpen. In portrait it makes cell positions count leftward
        /// from the page's right edge and flips which side of a row is its trailing edge.
        /// </summary>
        public virtual bool IsRightToLeft
        {
            get
            {
                return model.IsLeftOpen;
            }
        }

        /// <summary>
        /// Swaps the axes: in landscape, cells advance down the page by cellSize.Height and level
        /// bands run across it by cellSize.Width.
        /// </summary>
        public virtual bool IsLandscape
        {
            get
            {
                return model.Details.IsLandscape;
            }
        }

        /// <summary>
        /// Depth of the father strip from the page's starting edge. With a grandpa the strip holds
        /// three bands of Father.Size each, so Size 10 gives 30; without one it gives 10.
        /// </summary>
        protected virtual double GetFatherCellOffset()
        {
            if (model.Details.Father.HasGrandpa)
            {
                return model.Details.Father.Size * 3.0;
            }
            return model.Details.Father.Size;
        }

        /// <summary>
        /// Depth at which the first name strip ends: Name.Size added to the father strip. For
        /// example, Name.Size 5 with a father offset of 10 gives 15.
        /// </summary>
        protected virtual double GetNameCellOffset()
        {
            return model.Details.Name.Size + GetFatherCellOffset();
        }

        /// <summary>
        /// Draws the line under each level band's name strip, at GetNameCellOffset() + i band sizes
        /// for i from 0 to Level.Count - 1, using details.Name.Line. The line is split into
        /// segments that leave out the tagged rows passed in; Finished passes every tagged row
        /// except member endings, so title and levels rows are not crossed.
        /// </summary>
        protected virtual void AddNameCellLines(Page page, IList<TaggedRow> headerlines, bool isEndPage)
        {
            var details = model.Details;
            var title = details.Title;
            var line = details.Name.Line;
            LineContent lc;

            var offset = GetNameCellOffset();
            Point point1, point2;

            var value = offset;
            // With no tagged rows, every band gets one line across the whole page span.
            if (headerlines.Count == 0)
            {
                // Example in portrait: name offset 15, Height 20 and Count 3 give lines at Top +
                // 15, Top + 35 and Top + 55.
                for (int i = 0; i < details.Level.Count; i++)
                {
                    value = offset;
                    if (!this.IsLandscape)
                    {
                        value += cellSize.Height * i;
                        if (this.IsRightToLeft)
                        {
                            point1 = new Point(page.Left, page.Top + value);
                            point2 = new Point(page.Bounds.Right, point1.Y);
                        }
                        else
                        {
                            point1 = new Point(page.Left, page.Top + value);
                            point2 = new Point(page.Bounds.Right, point1.Y);
                        }
                    }
                    else
                    {
                        // In landscape the line is vertical at page.Left + offset + Width * i and
                        // spans from the page top to its bottom.
                        value += cellSize.Width * i;
                        point1 = new Point(page.Left + value, page.Top);
                        point2 = new Point(point1.X, page.Bounds.Bottom);
                    }
                    lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                    page.Add(lc);
                }
                // Returning here keeps the segment logic below, which reads the first and last
                // tagged rows, from running on an empty list.
                return;
            }

            value = offset;

            // Past the return above the list is non-empty, so FirstOrDefault yields its first
            // entry.
            var firstRow = headerlines.FirstOrDefault();
            // Index 0 means the first tagged row sits at the page's starting edge, leaving no
            // leading gap. Otherwise a segment runs from the starting edge (right side when
            // right-to-left, left side otherwise, top in landscape) to that row's near side.
            if (firstRow.Index > 0)
            {
                for (int i = 0; i < details.Level.Count; i++)
                {
                    value = offset;
                    if (!this.IsLandscape)
                    {
                        value += cellSize.Height * i;
                        if (this.IsRightToLeft)
                        {
                            point1 = new Point(firstRow.Bounds.Right, page.Top + value);
                            point2 = new Point(page.Bounds.Right, point1.Y);
                        }
                        else
                        {
                            point1 = new Point(firstRow.Bounds.Left, page.Top + value);
                            point2 = new Point(page.Bounds.Left, point1.Y);
                        }
                    }
                    else
                    {
                        value += cellSize.Width * i;
                        point1 = new Point(page.Left + value, page.Top);
                        point2 = new Point(point1.X, firstRow.Bounds.Top);
                    }
                    lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                    page.Add(lc);
                }
            }

            // Gaps between neighbouring entries get a segment only when their indexes differ by
            // more than one. Prior 3 and row 6 leave cells 4 and 5 to rule, while 3 and 4 are
            // adjacent and get nothing. Neighbours are taken in list order, so gaps come out right
            // when entries are in ascending Index.
            if (headerlines.Count > 1)
            {
                for (int j = 1; j < headerlines.Count; j++)
                {
                    var prior = headerlines[j - 1];
                    var row = headerlines[j];
                    if (row.Index > prior.Index + 1)
                    {
                        for (int i = 0; i < details.Level.Count; i++)
                        {
                            value = offset;
                            if (!this.IsLandscape)
                            {
                                value += cellSize.Height * i;
                                if (this.IsRightToLeft)
                                {
                                    // Right-to-left, the gap runs from prior's left side to row's
                                    // right side, because later cells lie further left.
                                    point1 = new Point(prior.Bounds.Left, page.Top + value);
                                    point2 = new Point(row.Bounds.Right, point1.Y);
                                }
                                else
                                {
                                    point1 = new Point(prior.Bounds.Right, page.Top + value);
                                    point2 = new Point(row.Bounds.Left, point1.Y);
                                }
                            }
                            else
                            {
                                value += cellSize.Width * i;
                                // In landscape the vertical segment runs from prior's bottom down
                                // to row's top.
                                point1 = new Point(page.Left + value, prior.Bounds.Bottom);
                                point2 = new Point(point1.X, row.Bounds.Top);
                            }
                            lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                            page.Add(lc);
                        }
                    }
                }
            }

            // Trailing segment from the last tagged row to the page's far edge, drawn only when
            // that row is not the final cell at Rows - 1.
            var lastRow = headerlines.LastOrDefault();
            if (lastRow != null && lastRow.Index < details.Rows - 1)
            {
                for (int i = 0; i < details.Level.Count; i++)
                {
                    value = offset;
                    if (!this.IsLandscape)
                    {
                        value += cellSize.Height * i;
                        if (this.IsRightToLeft)
                        {
                            point1 = new Point(page.Left, page.Top + value);
                            point2 = new Point(lastRow.Bounds.Left, point1.Y);
                        }
                        else
                        {
                            point1 = new Point(page.Bounds.Right, page.Top + value);
                            point2 = new Point(lastRow.Bounds.Right, point1.Y);
                        }
                    }
                    else
                    {
                        value += cellSize.Width * i;
                        point1 = new Point(page.Left + value, lastRow.Bounds.Bottom);
                        point2 = new Point(point1.X, page.Bounds.Bottom);
                    }
                    lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                    page.Add(lc);
                }
            }
        }

        /// <summary>
        /// Draws the separators between level bands with details.Line. Positions start from
        /// GetFatherCellOffset() and i starts at 1, so Count bands get Count - 1 lines and none at
        /// the first band's top. For example, father offset 10, Height 20 and Count 3 give lines at
        /// 30 and 50. The gap handling matches AddNameCellLines, but Finished passes only title
        /// rows here.
        /// </summary>
        protected virtual void AddColumnLines(Page page, IList<TaggedRow> titles, bool isEndPage)
        {
            var details = model.Details;
            var title = details.Title;
            var line = details.Line;
            LineContent lc;

            var offset = GetFatherCellOffset();
            Point point1, point2;

            var value = offset;
            // No title rows on this page: every separator spans the whole page.
            if (titles.Count == 0)
            {
                for (int i = 1; i < details.Level.Count; i++)
                {
                    value = offset;
                    if (!this.IsLandscape)
                    {
                        value += cellSize.Height * i;
                        if (this.IsRightToLeft)
                        {
                            point1 = new Point(page.Left, page.Top + value);
                            point2 = new Point(page.Bounds.Right, point1.Y);
                        }
                        else
                        {
                            point1 = new Point(page.Left, page.Top + value);
                            point2 = new Point(page.Bounds.Right, point1.Y);
                        }
                    }
                    else
                    {
                        value += cellSize.Width * i;
                        point1 = new Point(page.Left + value, page.Top);
                        point2 = new Point(point1.X, page.Bounds.Bottom);
                    }
                    lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                    page.Add(lc);
                }
                return;
            }

            value = offset;

            var firstRow = titles.FirstOrDefault();
            // Leading segment from the page's starting edge to the first title row, skipped when
            // that row is cell 0.
            if (firstRow.Index > 0)
            {
                for (int i = 1; i < details.Level.Count; i++)
                {
                    value = offset;
                    if (!this.IsLandscape)
                    {
                        value += cellSize.Height * i;
                        if (this.IsRightToLeft)
                        {
                            point1 = new Point(firstRow.Bounds.Right, page.Top + value);
                            point2 = new Point(page.Bounds.Right, point1.Y);
                        }
                        else
                        {
                            point1 = new Point(firstRow.Bounds.Left, page.Top + value);
                            point2 = new Point(page.Bounds.Left, point1.Y);
                        }
                    }
                    else
                    {
                        value += cellSize.Width * i;
                        point1 = new Point(page.Left + value, page.Top);
                        point2 = new Point(point1.X, firstRow.Bounds.Top);
                    }
                    lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                    page.Add(lc);
                }
            }

            // Segments for gaps of at least one untitled cell between neighbouring title rows.
            if (titles.Count > 1)
            {
                for (int j = 1; j < titles.Count; j++)
                {
                    var prior = titles[j - 1];
                    var row = titles[j];
                    if (row.Index > prior.Index + 1)
                    {
                        for (int i = 1; i < details.Level.Count; i++)
                        {
                            value = offset;
                            if (!this.IsLandscape)
                            {
                                value += cellSize.Height * i;
                                if (this.IsRightToLeft)
                                {
                                    point1 = new Point(prior.Bounds.Left, page.Top + value);
                                    point2 = new Point(row.Bounds.Right, point1.Y);
                                }
                                else
                                {
                                    point1 = new Point(prior.Bounds.Right, page.Top + value);
                                    point2 = new Point(row.Bounds.Left, point1.Y);
                                }
                            }
                            else
                            {
                                value += cellSize.Width * i;
                                point1 = new Point(page.Left + value, prior.Bounds.Bottom);
                                point2 = new Point(point1.X, row.Bounds.Top);
                            }
                            lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                            page.Add(lc);
                        }
                    }
                }
            }

            // Trailing segment from the last title row to the far edge, skipped when that row is
            // the final cell.
            var lastRow = titles.LastOrDefault();
            if (lastRow != null && lastRow.Index < details.Rows - 1)
            {
                for (int i = 1; i < details.Level.Count; i++)
                {
                    value = offset;
                    if (!this.IsLandscape)
                    {
                        value += cellSize.Height * i;
                        if (this.IsRightToLeft)
                        {
                            point1 = new Point(page.Bounds.Left, page.Top + value);
                            point2 = new Point(lastRow.Bounds.Left, point1.Y);
                        }
                        else
                        {
                            point1 = new Point(page.Bounds.Right, page.Top + value);
                            point2 = new Point(lastRow.Bounds.Right, point1.Y);
                        }
                    }
                    else
                    {
                        value += cellSize.Width * i;
                        point1 = new Point(page.Left + value, lastRow.Bounds.Bottom);
                        point2 = new Point(point1.X, page.Bounds.Bottom);
                    }
                    lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                    page.Add(lc);
                }
            }
        }

        /// <summary>
        /// Draws the line closing the father strip at GetFatherCellOffset() from the page top
        /// (portrait) or left (landscape), with details.Father.Line. With HasGrandpa set, that
        /// offset is 3 * Father.Size and two more lines follow, each Father.Size nearer the
        /// starting edge. For example, Size 10 gives lines at 30, 20 and 10, dividing the strip
        /// into three bands.
        /// </summary>
        protected virtual void AddFatherCellLines(Page page, IList<TaggedRow> titles, bool isEOF)
        {
            Point point1, point2;

            var details = model.Details;
            var title = details.Title;
            var line = details.Father.Line;
            LineContent lc;

            // With no title rows, or when the title covers only the body area, the line spans the
            // whole page instead of being split around title rows.
            if (titles.Count == 0 || title.IsBodyAreaOnly)
            {
                if (!this.IsLandscape)
                {
                    var value = page.Top + GetFatherCellOffset();
                    double num;
                    // Both portrait directions cover the full width; only the end points are
                    // swapped.
                    if (this.IsRightToLeft)
                    {
                        num = page.Left;
                        point1 = new Point(num, value);
                        point2 = new Point(page.Bounds.Right, point1.Y);
                    }
                    else
                    {
                        num = page.Bounds.Right;
                        point1 = new Point(num, value);
                        point2 = new Point(page.Bounds.Left, point1.Y);
                    }
                }
                else
                {
                    point1 = new Point(GetFatherCellOffset() + page.Left, page.Top);
                    point2 = new Point(point1.X, page.Bounds.Bottom);
                }

                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                page.Add(lc);

                // The grandpa lines reuse the points just added and step them back twice.
                if (details.Father.HasGrandpa)
                {
                    if (!this.IsLandscape)
                    {
                        // Point is a value type, so shifting point1 and point2 does not move the
                        // line already added; each shift produces a new line Father.Size nearer
                        // the page top.
                        point1.Y = point1.Y - details.Father.Size;
                        point2.Y = point2.Y - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);

                        point1.Y = point1.Y - details.Father.Size;
                        point2.Y = point2.Y - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                    }
                    else
                    {
                        // Landscape steps the vertical line Father.Size nearer the page's left
                        // side each time.
                        point1.X = point1.X - details.Father.Size;
                        point2.X = point2.X - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);

                        point1.X = point1.X - details.Father.Size;
                        point2.X = point2.X - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                    }
                }

                return;
            }

            // From here titles is non-empty. The same leading, gap and trailing segments as in
            // AddNameCellLines are drawn, each with its grandpa copies.
            var firstRow = titles.FirstOrDefault();
            // Leading segment before the first title row, skipped when that row is cell 0.
            if (firstRow.Index > 0)
            {
                if (!this.IsLandscape)
                {
                    if (this.IsRightToLeft)
                    {
                        point1 = new Point(firstRow.Bounds.Right, page.Top + GetFatherCellOffset());
                        point2 = new Point(page.Bounds.Right, point1.Y);
                    }
                    else
                    {
                        point1 = new Point(firstRow.Bounds.Left, page.Top + GetFatherCellOffset());
                        point2 = new Point(page.Bounds.Left, point1.Y);
                    }
                }
                else
                {
                    point1 = new Point(GetFatherCellOffset() + page.Left, page.Top);
                    point2 = new Point(point1.X, firstRow.Bounds.Top);
                }
                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                page.Add(lc);
                // Each segment is repeated two more times, stepped back by Father.Size, when a
                // grandpa is present.
                if (details.Father.HasGrandpa)
                {
                    if (!this.IsLandscape)
                    {
                        point1.Y = point1.Y - details.Father.Size;
                        point2.Y = point2.Y - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                        point1.Y = point1.Y - details.Father.Size;
                        point2.Y = point2.Y - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                    }
                    else
                    {
                        point1.X = point1.X - details.Father.Size;
                        point2.X = point2.X - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                        point1.X = point1.X - details.Father.Size;
                        point2.X = point2.X - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                    }
                }
            }

            // Segments across gaps between neighbouring title rows that are more than one index
            // apart.
            if (titles.Count > 1)
            {
                for (int i = 1; i < titles.Count; i++)
                {
                    var prior = titles[i - 1];
                    var row = titles[i];
                    if (row.Index > prior.Index + 1)
                    {
                        if (!this.IsLandscape)
                        {
                            if (this.IsRightToLeft)
                            {
                                point1 = new Point(prior.Bounds.Left, page.Top + GetFatherCellOffset());
                                point2 = new Point(row.Bounds.Right, point1.Y);
                            }
                            else
                            {
                                point1 = new Point(prior.Bounds.Right, page.Top + GetFatherCellOffset());
                                point2 = new Point(row.Bounds.Left, point1.Y);
                            }
                        }
                        else
                        {
                            point1 = new Point(GetFatherCellOffset() + page.Left, prior.Bounds.Bottom);
                            point2 = new Point(point1.X, row.Bounds.Top);
                        }

                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                        if (details.Father.HasGrandpa)
                        {
                            if (!this.IsLandscape)
                            {
                                point1.Y = point1.Y - details.Father.Size;
                                point2.Y = point2.Y - details.Father.Size;
                                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                                page.Add(lc);

                                point1.Y = point1.Y - details.Father.Size;
                                point2.Y = point2.Y - details.Father.Size;
                                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                                page.Add(lc);
                            }
                            else
                            {
                                point1.X = point1.X - details.Father.Size;
                                point2.X = point2.X - details.Father.Size;
                                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                                page.Add(lc);
                                point1.X = point1.X - details.Father.Size;
                                point2.X = point2.X - details.Father.Size;
                                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                                page.Add(lc);
                            }
                        }
                    }
                }
            }

            // Trailing segment after the last title row, unless it is the final cell.
            var lastRow = titles.LastOrDefault();
            if (lastRow != null && lastRow.Index < details.Rows - 1)
            {
                if (!this.IsLandscape)
                {
                    if (this.IsRightToLeft)
                    {
                        point1 = new Point(page.Bounds.Left, page.Top + GetFatherCellOffset());
                        point2 = new Point(lastRow.Bounds.Left, point1.Y);
                    }
                    else
                    {
                        point1 = new Point(page.Bounds.Right, page.Top + GetFatherCellOffset());
                        point2 = new Point(lastRow.Bounds.Right, point1.Y);
                    }
                }
                else
                {
                    point1 = new Point(GetFatherCellOffset() + page.Left, lastRow.Bounds.Bottom);
                    point2 = new Point(point1.X, page.Bounds.Bottom);
                }
                lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                page.Add(lc);
                if (details.Father.HasGrandpa)
                {
                    if (!this.IsLandscape)
                    {
                        point1.Y = point1.Y - details.Father.Size;
                        point2.Y = point2.Y - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);

                        point1.Y = point1.Y - details.Father.Size;
                        point2.Y = point2.Y - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                    }
                    else
                    {
                        point1.X = point1.X - details.Father.Size;
                        point2.X = point2.X - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                        point1.X = point1.X - details.Father.Size;
                        point2.X = point2.X - details.Father.Size;
                        lc = new LineContent().SetElement(line).SetX1(point1).SetX2(point2);
                        page.Add(lc);
                    }
                }
            }
        }

        /// <summary>
        /// Adds all ruling once building is done. The walk starts at lastPage and follows Previous
        /// until it is null; pages is only checked for null and is not iterated. Order within each
        /// page: name lines, father lines, band separators, cell or row boundaries, then title and
        /// levels rows.
        /// </summary>
        public virtual void Finished(IEnumerable<Page> pages, Page lastPage)
        {
            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }

            var page = lastPage;
            // Without a last page there is nothing to rule.
            if (page == null) return;

            var element = model.Details;
            var line = element.Line;
            var level = element.Level;
            var name = element.Name;
            var father = element.Father;
            var cell = element.Cell;

            // eof is true only on the first page visited, which is lastPage itself. Earlier pages
            // rule their whole cell range instead of stopping at LastCellIndex.
            var eof = false;
            do
            {
                var bound = page.Bounds;
                var taggedRows = page.TaggedRows;
                eof = page.Equals(lastPage);
                // Member-ending rows are left out here, so name lines are split only around title
                // and other tagged rows.
                if (name.Line.IsEnabled && name.Line.Thickness > 0)
                {
                    AddNameCellLines(page,
                            taggedRows.Where(x => x.Type != RowType.EndingOfMember).ToList(),
                            eof);
                }
                var titles = taggedRows.Where(x => x.Type == RowType.Title).ToList();
                // Father lines also need a positive Father.Size; a zero-sized strip gets no line.
                if (father.Size > 0 && father.Line.IsEnabled && father.Line.Thickness > 0)
                {
                    AddFatherCellLines(page, titles, eof);
                }
                if (line.IsEnabled && line.Thickness > 0)
                {
                    AddColumnLines(page, titles, eof);
                }

                // Three cases follow. PerRow or Per2Row ruled across the whole page; PerRow or
                // Per2Row ruled only inside the body bands; or any other mode, where only member
                // endings are ruled.
                var isBodyAreaOnly = cell.IsBodyOnly;
                if (!isBodyAreaOnly && (cell.Mode == TabularCellMode.Per2Row || cell.Mode == TabularCellMode.PerRow))
                {
                    // Full-height lines go after each cell that has no tagged row other than a
                    // member ending. On the last page the range ends at LastCellIndex; elsewhere
                    // it ends at Rows - 2, the highest index AddRowLine accepts. For example, Rows
                    // 10 on an earlier page tries cells 0 to 8.
                    var memberRows = taggedRows.Where(x => x.Type != RowType.EndingOfMember).Select(x => x.Index).ToList();
                    var j = eof ? page.LastCellIndex : element.Rows - 2;
                    for (var i = 0; i <= j; i++)
                    {
                        if (!memberRows.Contains(i))
                        {
                            AddRowLine(page, i, cell.Line);
                        }
                    }
                }
                else if (isBodyAreaOnly && (element.Cell.Mode == TabularCellMode.Per2Row || element.Cell.Mode == TabularCellMode.PerRow))
                {
                    // Short lines limited to the body bands go after cell i unless i or i + 1 has
                    // a tagged row or i ends a member. Those boundaries border tagged rows or get
                    // a full row line below. The loop stops before j, so Rows 10 on an earlier
                    // page tries i from 0 to 8.
                    var memberRows1 = taggedRows.Where(x => x.Type != RowType.EndingOfMember).Select(x => x.Index).ToList();
                    var endMemberRows = taggedRows.Where(x => x.Type == RowType.EndingOfMember).Select(x => x.Index).ToList();
                    var j = eof ? page.LastCellIndex : element.Rows - 1;
                    for (var i = 0; i < j; i++)
                    {
                        if (!memberRows1.Contains(i) && !memberRows1.Contains(i+1) && !endMemberRows.Contains(i))
                        {
                            AddCellLine(page, i);
                        }
                    }
                    // Member endings still get a full line along their trailing edge in the cell
                    // line style.
                    taggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList()
                        .ForEach((TaggedRow r) =>
                        {
                            AddRowLine(page, r, cell.Line);
                        });
                }
                else
                {
                    // In other modes only the member endings are ruled, again with the cell line
                    // style.
                    taggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList()
                        .ForEach((TaggedRow r) =>
                        {
                            AddRowLine(page, r, cell.Line);
                        });
                }

                // Each title row is ruled along its trailing edge with the title's own line style.
                if (element.Title.Line.IsEnabled && element.Title.Line.Thickness > 0)
                {
                    taggedRows.Where(x => x.Type == RowType.Title).ToList()
                        .ForEach((TaggedRow titleRow) =>
                        {
                            AddRowLine(page, titleRow, element.Title.Line);
                        });
                }

                // Levels rows get a line on their trailing edge with the level line style.
                if (level.Line.IsEnabled && level.Line.Thickness > 0)
                {
                    taggedRows.Where(x => x.Type == RowType.Levels).ToList()
                        .ForEach((TaggedRow lvlRow) =>
                        {
                            AddRowLine(page, lvlRow, level.Line);
                        });
                }

                // Step back to the previous page; the loop ends once Previous is null.
                page = page.Previous;

            } while (page != null);

            // Rules the empty cells of lastPage after its last filled cell with full-height cell
            // lines, whatever the cell mode. For example, Rows 10 and LastCellIndex 6 give lines
            // after cells 7 and 8. In PerRow or Per2Row mode across the whole page, this continues
            // where that loop stopped.
            for (int i = lastPage.LastCellIndex + 1; i < element.Rows - 1; i++)
            {
                AddRowLine(lastPage, i, cell.Line);
            }
        }

        /// <summary>
        /// Draws the boundary after cell cellIndex once per level band, covering only the part of
        /// the band below its name strip. Each segment starts on band i's name line and ends
        /// Name.Size short of one band step later, which is band i + 1's top at
        /// GetFatherCellOffset() + (i + 1) band sizes.
        /// </summary>
        protected virtual void AddCellLine(Page page, int cellIndex)
        {
            var details = model.Details;
            var r = page.Bounds;
            var line = details.Cell.Line;
            // Returns without drawing when the cell line is disabled or its thickness is zero or
            // negative.
            if (!line.IsEnabled || !(line.Thickness > 0)) return;

            for (var i = 0; i < details.Level.Count; i++)
            {
                var lc = new LineContent();
                var basePoint = GetNameCellOffset();
                if (!this.IsLandscape)
                {
                    var value = r.Top + basePoint + i * cellSize.Height;
                    double num;
                    if (this.IsRightToLeft)
                    {
                        // For example, father offset 10, Name.Size 5, Height 20 and band 1 give a
                        // segment from Top + 35 to Top + 50.
                        num = value + cellSize.Height - details.Name.Size;
                        // Right-to-left counts cells from the right edge: cellIndex 2 with Width
                        // 30 gives Right - 90, the edge after the third cell.
                        var value1 = r.Right - cellSize.Width * (cellIndex + 1);
                        lc.SetX1(new Point(value1, value));
                        lc.SetX2(new Point(value1, num));
                    }
                    else
                    {
                        num = value + cellSize.Height - details.Name.Size;
                        var value1 = r.Left + cellSize.Width * (cellIndex + 1);
                        lc.SetX1(new Point(value1, value));
                        lc.SetX2(new Point(value1, num));
                    }
                }
                else
                {
                    // In landscape the band runs along X by cellSize.Width and the boundary sits
                    // at Top + Height * (cellIndex + 1).
                    var value = r.Left + basePoint + i * cellSize.Width;
                    var num = value + cellSize.Width - details.Name.Size;
                    var value1 = cellSize.Height * (cellIndex + 1) + r.Top;
                    lc.SetX1(new Point(value, value1));
                    lc.SetX2(new Point(num, value1));
                }

                lc.SetElement(line);
                page.Add(lc);
            }
        }

        /// <summary>
        /// Draws a full-length boundary after cell cellIndex across the page bounds. Indexes
        /// outside 0 to Rows - 2 are ignored, so no line goes after the final cell; with Rows 10,
        /// index 9 returns at once.
        /// </summary>
        protected virtual void AddRowLine(Page page, int cellIndex, LineElement lineElement = null)
        {
            var details = model.Details;
            if (cellIndex >= details.Rows - 1 || cellIndex < 0) return;

            // A null style falls back to details.Line; a disabled or zero-thickness style draws
            // nothing.
            if (lineElement == null) lineElement = details.Line;
            if (!lineElement.IsEnabled || lineElement.Thickness == 0) return;

            var r = page.Bounds;
            var lc = new LineContent();
            if (!this.IsLandscape)
            {
                // x is Left + Width * (cellIndex + 1), or the same distance measured from Right
                // when right-to-left; the line spans the page's full height.
                double num = !this.IsRightToLeft ? r.Left + cellSize.Width * (cellIndex + 1) : r.Right - cellSize.Width * (cellIndex + 1);
                lc.SetX1(new Point(num, r.Top));
                lc.SetX2(new Point(num, r.Bottom));
            }
            else
            {
                // In landscape the line is horizontal at Top + Height * (cellIndex + 1), across
                // the full width.
                var value = cellSize.Height * (cellIndex + 1) + r.Top;
                lc.SetX1(new Point(r.Left, value));
                lc.SetX2(new Point(r.Right, value));
            }

            lc.SetElement(lineElement);
            page.Add(lc);
        }

        /// <summary>
        /// Draws a line along a tagged row's trailing edge, taken from its recorded bounds instead
        /// of cellSize. Rows at or past Rows - 1 are skipped as in the index overload, but there is
        /// no lower-bound check here.
        /// </summary>
        protected virtual void AddRowLine(Page page, TaggedRow row, LineElement lineElement = null)
        {
            var details = model.Details;
            if (row.Index >= details.Rows - 1) return;

            if (lineElement == null) lineElement = details.Line;
            if (!lineElement.IsEnabled || lineElement.Thickness == 0) return;

            var lc = new LineContent();
            lc.SetElement(lineElement);
            if (!IsLandscape)
            {
                // Right-to-left cells advance leftward, so their trailing edge is the left side;
                // left-to-right uses the right side, and landscape uses the bottom.
                if (IsRightToLeft)
                {
                    lc.SetX1(row.Bounds.TopLeft);
                    lc.SetX2(row.Bounds.BottomLeft);
                }
                else
                {
                    lc.SetX1(row.Bounds.TopRight);
                    lc.SetX2(row.Bounds.BottomRight);
                }
            }
            else
            {
                lc.SetX1(row.Bounds.BottomLeft);
                lc.SetX2(row.Bounds.BottomRight);
            }

            page.Add(lc);
        }

        /// <summary>
        /// No ruling is done when levels, pages or titles are added; all lines come from Finished.
        /// </summary>
        public virtual void LevelsAdded(Page page)
        {
        }

        /// <summary>
        /// Tags the last cell of each leaf node on the node's last page as a member ending, which
        /// Finished later uses both to rule and to skip boundaries. The bounds are one cell next to
        /// page.Position: to its right when right-to-left, to its left otherwise, and above it in
        /// landscape. The tag covers the page's full height or width.
        /// </summary>
        public virtual void NodeAdded(Node node, Node lastNode)
        {
            var cellMode = model.Details.Cell.Mode;

            if (node.Children.Count == 0)
            {
                var page = node.LastPage;
                Rect bounds;
                if (!this.IsLandscape)
                {
                    if (this.IsRightToLeft)
                    {
                        bounds = new Rect(page.Position, page.Top, cellSize.Width, page.Height);
                    }
                    else
                    {
                        bounds = new Rect(page.Position - cellSize.Width, page.Top, cellSize.Width, page.Height);
                    }
                }
                else
                {
                    bounds = new Rect(page.Left, page.Position - cellSize.Height, page.Width, cellSize.Height);
                }

                // The tag's index is page.LastCellIndex at the moment of the call.
                page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, bounds, RowType.EndingOfMember));
            }
        }

        public virtual void PageAppended(Page page)
        {
        }

        public virtual void TitleAdded(Page page)
        {
        }

        /// <summary>
        /// Group completion triggers no ruling; unlike the other handlers, this one is not virtual.
        /// </summary>
        public void NotifyGroupDone(MemberGroup group, Page lastPage)
        {
        }
    }
}
