/*
 * Draws the separator lines of a tabular details layout onto already built pages, working in both
 * orientations and in both reading directions. While nodes are added, NodeAdded tags each
 * childless node's last page with an EndingOfMember row. Finished then walks the pages backwards
 * from the last page. On each page it draws name, father and level offset lines as segments in the
 * gaps between tagged rows, then per-cell or per-member dividers chosen by the cell mode, then
 * title and level row lines. SetModel and SetCellSize must be called first, because every geometry
 * calculation reads the model and cellSize.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal {
    /// <summary>
    /// Listens to builder events and turns the details model plus a fixed cell size into
    /// LineContent items added to each Page.
    /// </summary>
    internal class NotFullTabularDetailsBuilderEventListener : IBuilderEventListener {
        /// <summary>
        /// Source of every setting read here; a call made before SetModel dereferences null.
        /// </summary>
        private TypographicElement model;

        // The size of a basic tabular cell.
        private Size cellSize;

        /// <summary>
        /// Fluent setter, so configuration can be chained with SetCellSize.
        /// </summary>
        public virtual IBuilderEventListener SetModel(TypographicElement model) {
            this.model = model;
            return this;
        }

        public virtual IBuilderEventListener SetCellSize(Size cellSize) {
            this.cellSize = cellSize;
            return this;
        }
        #region Properties

        /// <summary>
        /// Right-to-left is taken from the model's IsLeftOpen flag. It flips where cell boundaries
        /// are measured from: bounds.Right instead of bounds.Left.
        /// </summary>
        public virtual bool IsRightToLeft {
            get { return model.IsLeftOpen; }
        }

        public virtual bool IsLandscape {
            get { return model.Details.IsLandscape; }
        }
        #endregion
        #region AddPageLines
        /**
         * Get the offset of father cell.
         */
        protected virtual double GetFatherCellOffset() {
            // The father band starts at the page edge, so its separating line sits at the band's
            // own size from Top (portrait) or Left (landscape).
            return model.Details.Father.Size;
        }

        /**
         * Get the offset of name cell.
         */
        protected virtual double GetNameCellOffset() {
            var d = model.Details;
            var n = d.Name;
            var f = d.Father;
            // The name band follows the father band, so its first line sits at the sum of both
            // sizes; e.g. Father.Size 10 and Name.Size 15 give 25.
            return n.Size + f.Size;
        }

        /// <summary>
        /// Draws one line per level at name offset + level index × cell height (portrait) or × cell
        /// width (landscape). The lines are broken around the given tagged rows so they don't run
        /// through them; on the end page the open side stops at page.Position instead of the page
        /// edge.
        /// </summary>
        protected virtual void AddNameCellLines(Page page, IList<TaggedRow> headerlines, bool isEndPage) {
            DetailsElement d = model.Details;
            LineElement lineElement = d.Name.Line;

            LineContent lc;
            double n = GetNameCellOffset();
            Point s, e;
            // The offset of current line from bounds.Left or Top
            double of = n;

            // With no tagged rows each level line spans the page; on the end page it is cut at
            // page.Position, the point where content stops.
            if (headerlines.Count == 0) {
                for (int i = 0; i < d.Level.Count; i++) {
                    of = n;
                    if (!IsLandscape) {
                        of += cellSize.Height * i;
                        if (IsRightToLeft) {
                            double x = isEndPage ? page.Position : page.Left;
                            s = new Point(x, page.Top + of);
                            e = new Point(page.Bounds.Right, s.Y);
                        } else {
                            s = new Point(page.Left, page.Top + of);
                            double x = isEndPage ? page.Position : page.Bounds.Right;
                            e = new Point(x, s.Y);
                        }
                    } else {
                        of += cellSize.Width * i;
                        s = new Point(page.Left + of, page.Top);
                        double y = isEndPage ? page.Position : page.Bounds.Bottom;
                        e = new Point(s.X, y);
                    }
                    lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                    page.Add(lc);
                }
                return;
            }

            // Reset of the offset before the gap passes; each loop below sets it again per level.
            of = n; // Reset

            TaggedRow firstLabel = headerlines.FirstOrDefault();
            // A gap exists before the first tagged row only if it is not at cell 0; the segment
            // runs from that row's edge back to the start edge of the page.
            if (firstLabel.Index > 0) {
                for (int i = 0; i < d.Level.Count; i++) {
                    of = n;
                    if (!IsLandscape) {
                        of += cellSize.Height * i;
                        if (IsRightToLeft) {
                            s = new Point(firstLabel.Bounds.Right, page.Top + of);
                            e = new Point(page.Bounds.Right, s.Y);
                        } else {
                            s = new Point(firstLabel.Bounds.Left, page.Top + of);
                            e = new Point(page.Bounds.Left, s.Y);
                        }
                    } else {
                        of += cellSize.Width * i;
                        s = new Point(page.Left + of, page.Top);
                        e = new Point(s.X, firstLabel.Bounds.Top);
                    }
                    lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                    page.Add(lc);
                }
            }

            if (headerlines.Count > 1) {
                for (int i = 1; i < headerlines.Count; i++) {
                    TaggedRow pl = headerlines[i - 1];
                    TaggedRow @cl = headerlines[i];
                    // Adjacent rows (e.g. indexes 3 and 4) leave no space, so no segment is drawn.
                    // Indexes 3 and 6 give a segment from the edge of row 3 to the facing edge of
                    // row 6.
                    if (@cl.Index > pl.Index + 1) {
                        for (int j = 0; j < d.Level.Count; j++) {
                            of = n;
                            if (!IsLandscape) {
                                of += cellSize.Height * j;
                                if (IsRightToLeft) {
                                    s = new Point(pl.Bounds.Left, page.Top + of);
                                    e = new Point(@cl.Bounds.Right, s.Y);
                                } else {
                                    s = new Point(pl.Bounds.Right, page.Top + of);
                                    e = new Point(@cl.Bounds.Left, s.Y);
                                }
                            } else {
                                of += cellSize.Width * j;
                                s = new Point(page.Left + of, pl.Bounds.Bottom);
                                e = new Point(s.X, @cl.Bounds.Top);
                            }
                            lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                            page.Add(lc);
                        }
                    }
                }
            }

            TaggedRow lastLabel = headerlines.LastOrDefault();
            // A trailing segment is needed only when the last tagged row is not the final cell
            // (index Rows - 1); it runs from that row out to the far edge or to page.Position on
            // the end page.
            if (lastLabel != null && lastLabel.Index < d.Rows - 1) {
                for (int i = 0; i < d.Level.Count; i++) {
                    of = n;
                    if (!IsLandscape) {
                        of += cellSize.Height * i;
                        if (IsRightToLeft) {
                            double x = isEndPage ? page.Position : page.Left;
                            s = new Point(x, page.Top + of);
                            e = new Point(lastLabel.Bounds.Left, s.Y);
                        } else {
                            double x = isEndPage ? page.Position : page.Bounds.Right;
                            s = new Point(x, page.Top + of);
                            e = new Point(lastLabel.Bounds.Right, s.Y);
                        }
                    } else {
                        of += cellSize.Width * i;
                        s = new Point(page.Left + of, lastLabel.Bounds.Bottom);
                        double y = isEndPage ? page.Position : page.Bounds.Bottom;
                        e = new Point(s.X, y);
                    }
                    lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                    page.Add(lc);
                }
            }
        }

        /// <summary>
        /// Same gap-splitting scheme as AddNameCellLines, but measured from the father offset and
        /// using the details Line element. Callers pass only title rows.
        /// </summary>
        protected virtual void AddColumnLines(Page page, IList<TaggedRow> titles, bool isEndPage) {
            DetailsElement d = model.Details;
            LineElement lineElement = d.Line;

            LineContent lc;
            double n = GetFatherCellOffset();
            Point s, e;
            // The offset of current line from bounds.Left or Top
            double of = n;

            if (titles.Count == 0) {
                // Starts at level 1, so a line is drawn between levels but none at offset n
                // itself, where AddFatherCellLines draws the father line.
                for (int i = 1; i < d.Level.Count; i++) {
                    of = n;
                    if (!IsLandscape) {
                        of += cellSize.Height * i;
                        if (IsRightToLeft) {
                            double x = isEndPage ? page.Position : page.Left;
                            s = new Point(x, page.Top + of);
                            e = new Point(page.Bounds.Right, s.Y);
                        } else {
                            s = new Point(page.Left, page.Top + of);
                            double x = isEndPage ? page.Position : page.Bounds.Right;
                            e = new Point(x, s.Y);
                        }
                    } else {
                        of += cellSize.Width * i;
                        s = new Point(page.Left + of, page.Top);
                        double y = isEndPage ? page.Position : page.Bounds.Bottom;
                        e = new Point(s.X, y);
                    }
                    lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                    page.Add(lc);
                }
                return;
            }

            of = n; // Reset

            TaggedRow firstTitle = titles.FirstOrDefault();
            if (firstTitle.Index > 0) {
                for (int i = 1; i < d.Level.Count; i++) {
                    of = n;
                    if (!IsLandscape) {
                        of += cellSize.Height * i;
                        if (IsRightToLeft) {
                            s = new Point(firstTitle.Bounds.Right, page.Top + of);
                            e = new Point(page.Bounds.Right, s.Y);
                        } else {
                            s = new Point(firstTitle.Bounds.Left, page.Top + of);
                            e = new Point(page.Bounds.Left, s.Y);
                        }
                    } else {
                        of += cellSize.Width * i;
                        s = new Point(page.Left + of, page.Top);
                        e = new Point(s.X, firstTitle.Bounds.Top);
                    }
                    lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                    page.Add(lc);
                }
            }

            if (titles.Count > 1) {
                for (int i = 1; i < titles.Count; i++) {
                    TaggedRow pl = titles[i - 1];
                    TaggedRow cl = titles[i];
                    if (cl.Index > pl.Index + 1) {
                        for (int j = 1; j < d.Level.Count; j++) {
                            of = n;
                            if (!IsLandscape) {
                                of += cellSize.Height * j;
                                if (IsRightToLeft) {
                                    s = new Point(pl.Bounds.Left, page.Top + of);
                                    e = new Point(cl.Bounds.Right, s.Y);
                                } else {
                                    s = new Point(pl.Bounds.Right, page.Top + of);
                                    e = new Point(cl.Bounds.Left, s.Y);
                                }
                            } else {
                                of += cellSize.Width * j;
                                s = new Point(page.Left + of, pl.Bounds.Bottom);
                                e = new Point(s.X, cl.Bounds.Top);
                            }
                            lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                            page.Add(lc);
                        }
                    }
                }
            }

            TaggedRow lastTitle = titles.LastOrDefault();
            // Unlike the name pass, this trailing segment always runs to the page bounds and does
            // not use the end-page position.
            if (lastTitle != null && lastTitle.Index < d.Rows - 1) {
                for (int i = 1; i < d.Level.Count; i++) {
                    of = n;
                    if (!IsLandscape) {
                        of += cellSize.Height * i;
                        if (IsRightToLeft) {
                            s = new Point(page.Bounds.Left, page.Top + of);
                            e = new Point(lastTitle.Bounds.Left, s.Y);
                        } else {
                            s = new Point(page.Bounds.Right, page.Top + of);
                            e = new Point(lastTitle.Bounds.Right, s.Y);
                        }
                    } else {
                        of += cellSize.Width * i;
                        s = new Point(page.Left + of, lastTitle.Bounds.Bottom);
                        var y = page.Bounds.Bottom;
                        e = new Point(s.X, y);
                    }
                    lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                    page.Add(lc);
                }
            }
        }

        /// <summary>
        /// Draws the single line that closes the father band, split around title rows in the same
        /// way as the level lines.
        /// </summary>
        protected virtual void AddFatherCellLines(Page page, IList<TaggedRow> titles, bool isEOF) {
            Point s, e;
            DetailsElement detailsElement = model.Details;
            TitleElement titleElement = detailsElement.Title;
            LineElement lineElement = detailsElement.Father.Line;

            LineContent lc;
            // A title marked as body-area-only does not reach into the father band, so the line is
            // drawn unbroken as if there were no titles.
            if (titles.Count == 0 || titleElement.IsBodyAreaOnly) {
                if (!IsLandscape) {
                    double y1 = page.Top + GetFatherCellOffset();
                    if (IsRightToLeft) {
                        double x = isEOF ? page.Position : page.Left;
                        s = new Point(x, y1);
                        e = new Point(page.Bounds.Right, s.Y);
                    } else {
                        double x = isEOF ? page.Position : page.Bounds.Right;
                        s = new Point(x, y1);
                        e = new Point(page.Bounds.Left, s.Y);
                    }
                } else {
                    s = new Point(GetFatherCellOffset() + page.Left, page.Top);
                    var bottom = isEOF ? page.Position : page.Bounds.Bottom;
                    e = new Point(s.X, bottom);
                }

                lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                page.Add(lc);
                return;
            }

            TaggedRow firstTitle = titles.FirstOrDefault();
            // Segment before the first title, drawn only when that title is not at cell 0.
            if (firstTitle.Index > 0) {
                if (!IsLandscape) {
                    if (IsRightToLeft) {
                        s = new Point(firstTitle.Bounds.Right, page.Top + GetFatherCellOffset());
                        e = new Point(page.Bounds.Right, s.Y);
                    } else {
                        s = new Point(firstTitle.Bounds.Left, page.Top + GetFatherCellOffset());
                        e = new Point(page.Bounds.Left, s.Y);
                    }
                } else {
                    s = new Point(GetFatherCellOffset() + page.Left, page.Top);
                    e = new Point(s.X, firstTitle.Bounds.Top);
                }
                lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                page.Add(lc);
            }

            if (titles.Count > 1) {
                for (int i = 1; i < titles.Count; i++) {
                    TaggedRow pl = titles[i - 1];
                    TaggedRow cl = titles[i];
                    // Only titles separated by at least one untitled cell leave a gap to draw
                    // across.
                    if (cl.Index > pl.Index + 1) {
                        if (!IsLandscape) {
                            if (IsRightToLeft) {
                                s = new Point(pl.Bounds.Left, page.Top + GetFatherCellOffset());
                                e = new Point(cl.Bounds.Right, s.Y);
                            } else {
                                s = new Point(pl.Bounds.Right, page.Top + GetFatherCellOffset());
                                e = new Point(cl.Bounds.Left, s.Y);
                            }
                        } else {
                            s = new Point(GetFatherCellOffset() + page.Left, pl.Bounds.Bottom);
                            e = new Point(s.X, cl.Bounds.Top);
                        }
                        lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                        page.Add(lc);
                    }
                }
            }

            TaggedRow lastTitle = titles.LastOrDefault();
            // Trailing segment after the last title when cells follow it; only the landscape
            // branch stops at page.Position on the end page.
            if (lastTitle != null && lastTitle.Index < detailsElement.Rows - 1) {
                if (!IsLandscape) {
                    if (IsRightToLeft) {
                        s = new Point(page.Bounds.Left, page.Top + GetFatherCellOffset());
                        e = new Point(lastTitle.Bounds.Left, s.Y);
                    } else {
                        s = new Point(page.Bounds.Right, page.Top + GetFatherCellOffset());
                        e = new Point(lastTitle.Bounds.Right, s.Y);
                    }
                } else {
                    s = new Point(GetFatherCellOffset() + page.Left, lastTitle.Bounds.Bottom);
                    double y = isEOF ? page.Position : page.Bounds.Bottom;
                    e = new Point(s.X, y);
                }
                lc = new LineContent().SetElement(lineElement).SetX1(s).SetX2(e);
                page.Add(lc);
            }
        }
        #endregion
        #region IBuilderEventListener Members

        /// <summary>
        /// Final pass that draws every page's lines after building is complete. Lines are skipped
        /// whenever their element is disabled or has no positive thickness.
        /// </summary>
        public virtual void Finished(IEnumerable<Page> pages, Page lastPage) {
            if (pages == null) {
                throw new System.ArgumentNullException("pages");
            }

            // A null lastPage means nothing was laid out, so there is nothing to draw.
            Page page = lastPage;
            if (page == null) {
                return;
            }

            DetailsElement details = model.Details;
            LineElement lineElement = details.Line;
            LevelElement levelElement = details.Level;
            NameElement nameElement = details.Name;
            FatherElement fatherElement = details.Father;
            TabularCellElement cellElement = details.Cell;

            bool isLast = false;
            // Pages are visited from lastPage backwards through Previous until a page has no
            // predecessor, so every page chained before lastPage gets its lines. A null lastPage
            // has already returned above.
            do {
                Rect pageBounds = page.Bounds;
                IList<TaggedRow> taggedRows = page.TaggedRows;
                // Only lastPage counts as the end page, so only its open edges are cut at
                // page.Position and only its cell loop stops at LastCellIndex.
                isLast = page.Equals(lastPage);

                if (nameElement.Line.IsEnabled && nameElement.Line.Thickness > 0.0) {
                    // Ending-of-member marks are left out here, so name lines are broken only
                    // around titles, levels and other real rows.
                    AddNameCellLines(page, taggedRows.Where(x=>x.Type!=RowType.EndingOfMember).ToList(), isLast);
                }

                // Father and column lines are split around title rows only.
                List<TaggedRow> titles = taggedRows.Where(x => x.Type == RowType.Title).ToList();

                if (fatherElement.Size > 0
                    && fatherElement.Line.IsEnabled
                    && fatherElement.Line.Thickness > 0.0) {
                    AddFatherCellLines(page, titles, isLast);
                }

                if (lineElement.IsEnabled && lineElement.Thickness > 0.0) {
                    AddColumnLines(page, titles, isLast);
                }

                bool isBodyOnly = cellElement.IsBodyOnly;
                if (!isBodyOnly) {
                    // Per2Row and the enum's zero value share one branch. They draw a full divider
                    // at every cell boundary that is not a tagged row, up to LastCellIndex on the
                    // end page or Rows - 1 elsewhere.
                    if (cellElement.Mode == TabularCellMode.Per2Row
                        || cellElement.Mode == default(TabularCellMode)) {
                        List<int> members = taggedRows
                            .Where(x => x.Type != RowType.EndingOfMember)
                            .Select(x => x.Index).ToList();

                        int count = isLast ? page.LastCellIndex : details.Rows - 1;
                        for (int i = 0; i < count; i++) {
                            // A tagged row at this index already takes the place of a plain
                            // divider, so it is skipped.
                            if (members.Contains(i)) continue;
                            AddRowLine(page, i, cellElement.Line);
                        }
                    } else {
                        // In the other modes, dividers appear only where a member ends, drawn
                        // along the edge of each ending mark.
                        taggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList()
                            .ForEach(r => AddRowLine(page, r, cellElement.Line));
                    }
                } else {
                    if (details.Cell.Mode == TabularCellMode.Per2Row
                        || details.Cell.Mode == default(TabularCellMode)) {
                        List<int> members = taggedRows
                            .Where(x => x.Type != RowType.EndingOfMember)
                            .Select(x => x.Index).ToList();

                        List<int> endings = taggedRows
                            .Where(x => x.Type == RowType.EndingOfMember)
                            .Select(x => x.Index).ToList();

                        for (int i = 0; i < (isLast ? page.LastCellIndex : details.Rows - 1); i++) {
                            // Short body-only dividers are skipped next to a member row on either
                            // side (i or i + 1) and at member endings. Endings get a full-height
                            // line just below.
                            if (members.Contains(i) || members.Contains(i + 1)) continue;
                            if (endings.Contains(i)) continue;

                            AddCellLine(page, i);
                        }

                        taggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList()
                            .ForEach(r => AddRowLine(page, r, cellElement.Line));

                    } else {
                        taggedRows.Where(x => x.Type == RowType.EndingOfMember).ToList()
                            .ForEach(r => AddRowLine(page, r, cellElement.Line));
                    }
                }

                // Title and level rows get their own line elements, drawn along each row's edge
                // after the cell dividers.
                if (details.Title.Line.IsEnabled && details.Title.Line.Thickness > 0.0) {
                    taggedRows
                        .Where(x => x.Type == RowType.Title).ToList()
                        .ForEach(titleRow => AddRowLine(page, titleRow, details.Title.Line));
                }

                if (levelElement.Line.IsEnabled && levelElement.Line.Thickness > 0.0) {
                    taggedRows
                        .Where(x => x.Type == RowType.Levels).ToList()
                        .ForEach(level => AddRowLine(page, level, levelElement.Line));
                }
                // Moves backwards through the page chain; the loop ends at the first page, which
                // has no Previous.
                page = page.Previous;
            } while (page != null);
        }

        /// <summary>
        /// Draws short dividers after cell cellIndex inside each level band, leaving the name and
        /// father bands clear. Portrait LTR example: Left 0, width 20, cellIndex 2 gives x = 60.
        /// </summary>
        protected virtual void AddCellLine(Page page, int cellIndex) {
            DetailsElement d = model.Details;
            Rect bounds = page.Bounds;
            LineElement lineElement = d.Cell.Line;

            if (lineElement.IsEnabled && lineElement.Thickness > 0.0) {
                for (int i = 0; i < d.Level.Count; i++) {
                    LineContent v = new LineContent();

                    if (!IsLandscape) {
                        // Each level band starts after the name offset and is one cell height
                        // deep.
                        double y1 = bounds.Top + GetNameCellOffset() + i * cellSize.Height;
                        if (IsRightToLeft) {
                            // The segment is cellHeight − Name.Size long, so a gap of the name
                            // band's size is left in each level band.
                            double y2 = y1 + cellSize.Height - d.Name.Size;
                            // In RTL, cells are counted leftwards from the right bound, so the
                            // boundary after cell 2 with width 20 is at Right − 60.
                            double x = bounds.Right - cellSize.Width * (cellIndex + 1);
                            v.SetX1(new System.Windows.Point(x, y1));
                            v.SetX2(new System.Windows.Point(x, y2));
                        } else {
                            double y2 = y1 + cellSize.Height - d.Name.Size;
                            double x = bounds.Left + cellSize.Width * (cellIndex + 1);
                            v.SetX1(new System.Windows.Point(x, y1));
                            v.SetX2(new System.Windows.Point(x, y2));
                        }
                    } else {
                        // Landscape swaps the axes: level bands step along x by cell width, and
                        // the divider is horizontal at y = Top + cellHeight × (cellIndex + 1).
                        double x1 = bounds.Left + GetNameCellOffset() + i * cellSize.Width;
                        double x2 = x1 + cellSize.Width - d.Name.Size;
                        double y = cellSize.Height * (cellIndex + 1) + bounds.Top;
                        v.SetX1(new System.Windows.Point(x1, y));
                        v.SetX2(new System.Windows.Point(x2, y));
                    }
                    v.SetElement(lineElement);
                    page.Add(v);
                }
            }
        }

        /**
         * Row index start from 0
         */

        protected virtual void AddRowLine(Page page, int cellIndex, LineElement lineElement = null) {
            DetailsElement d = model.Details;

            // Only boundaries between cells are drawn: index 0 to Rows − 2. The boundary after the
            // last cell, or a negative index, is ignored.
            if (cellIndex >= (d.Rows - 1) || cellIndex < 0) return;
            // With no element given, the details' general line style is used.
            if (lineElement == null) lineElement = d.Line;
            if (!lineElement.IsEnabled || lineElement.Thickness == 0.0) return;

            var v = new LineContent();
            Rect bounds = page.Bounds;
            if (!IsLandscape) {
                // Full-height divider at the end of cell cellIndex, measured from the right bound
                // in RTL and from the left bound otherwise.
                double x = IsRightToLeft
                    ? bounds.Right - cellSize.Width * (cellIndex + 1)
                    : bounds.Left + cellSize.Width * (cellIndex + 1);
                v.SetX1(new Point(x, bounds.Top));
                v.SetX2(new Point(x, bounds.Bottom));
            } else {
                double y = cellSize.Height * (cellIndex + 1) + bounds.Top;
                v.SetX1(new Point(bounds.Left, y));
                v.SetX2(new Point(bounds.Right, y));
            }

            v.SetElement(lineElement);
            page.Add(v);
        }

        protected virtual void AddRowLine(Page page, TaggedRow row, LineElement lineElement = null) {
            DetailsElement d = model.Details;

            // A row at the last cell has no following boundary, so nothing is drawn.
            if (row.Index >= (d.Rows - 1)) return;
            if (lineElement == null) lineElement = d.Line;
            if (!lineElement.IsEnabled || lineElement.Thickness == 0.0) return;

            var v = new LineContent();
            v.SetElement(lineElement);
            // The line follows the row's trailing edge: its left edge in RTL, its right edge in
            // LTR, and its bottom edge in landscape.
            if (!IsLandscape) {
                if (IsRightToLeft) {
                    v.SetX1(row.Bounds.TopLeft);
                    v.SetX2(row.Bounds.BottomLeft);
                } else {
                    v.SetX1(row.Bounds.TopRight);
                    v.SetX2(row.Bounds.BottomRight);
                }
            } else {
                v.SetX1(row.Bounds.BottomLeft);
                v.SetX2(row.Bounds.BottomRight);
            }
            page.Add(v);
        }

        public virtual void LevelsAdded(Page page) {

        }

        /// <summary>
        /// Leaf nodes (no children) mark the end of a member. The mark is one cell wide or high,
        /// placed just before page.Position on the node's last page, and tagged with that page's
        /// LastCellIndex.
        /// </summary>
        public virtual void NodeAdded(Node node, Node lastNode) {
            var cellMode = model.Details.Cell.Mode;
            if (node.Children.Count == 0) {
                Page page = node.LastPage;
                // Add ending of member mark
                var rect = IsLandscape
                    ? new Rect(page.Left, page.Position - cellSize.Height, page.Width, cellSize.Height)
                    : new Rect(IsRightToLeft ? page.Position : page.Position - cellSize.Width, page.Top,
                               cellSize.Width, page.Height)
                    ;
                page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, rect, RowType.EndingOfMember));
            }
        }

        public virtual void PageAppended(Page page) {

        }

        public virtual void TitleAdded(Page page) {

        }

        #endregion

        #region AddNodeLines Methods

        /// <summary>
        /// Full-span divider after cell cellIndex using the details Line. It also records the
        /// highest index lined so far on the page.
        /// </summary>
        protected virtual void AddFullCellLine(Page page, int cellIndex) {
            LineElement lineElement = model.Details.Line;
            if (lineElement == null || !lineElement.IsEnabled || lineElement.Thickness <= 0.0) return;

            Rect bounds = page.Bounds;
            LineContent v = null;
            if (!IsLandscape) {
                double x = IsRightToLeft
                    ? bounds.Right - cellSize.Width * (cellIndex + 1)
                    : bounds.Left + ((cellIndex + 1) * cellSize.Width);
                v = new LineContent();
                v.SetX1(new Point(x, bounds.Top));
                v.SetX2(new Point(x, bounds.Bottom));
                v.SetElement(lineElement);
                page.Add(v);
            } else {
                double y = bounds.Top + (cellIndex + 1) * cellSize.Height;
                v = new LineContent();
                v.SetX1(new Point(bounds.X, y));
                v.SetX2(new Point(bounds.Right, y));
                v.SetElement(lineElement);
                page.Add(v);
            }
            // LastLinedIndex keeps the highest full-lined index, which the short-line passes in
            // AddPreviousNodeLines continue from.
            if (cellIndex > page.LastLinedIndex) {
                page.LastLinedIndex = cellIndex;
            }
        }

        /**
         * Add previous node lines.
         */

        protected virtual void AddPreviousNodeLines(Node node, Node lastNode) {
            // Fills in the lines between the previous node and this one, and closes the cell just
            // before this node.
            DetailsElement d = model.Details;
            TabularCellMode cellMode = d.Cell.Mode;
            // With no previous node there is nothing before this one to separate.
            if (lastNode == null) return;

            Page page = node.Page;
            // PerMember and Averaged modes draw only one full divider, before the node's first
            // cell; a node at cell 0 needs none.
            if (cellMode == TabularCellMode.PerMember || cellMode == TabularCellMode.Averaged) {
                if (node.CellIndex > 0)
                    AddFullCellLine(page, node.CellIndex - 1);
            } else {
                Page it = lastNode.Page;
                // Each page from the previous node's page up to, but not including, this node's
                // page gets short dividers from just after its last full line to its final
                // boundary.
                while (!it.Equals(page)) {
                    for (int i = it.LastLinedIndex + 1; i < d.Rows - 1; i++) {
                        AddCellLine(it, i);
                    }
                    it = it.Next;
                }

                // On the node's own page short dividers stop two cells before the node, since the
                // boundary at CellIndex − 1 gets a full line. Example: LastLinedIndex 1, CellIndex
                // 5 gives short lines at 2 and 3 and a full line at 4.
                for (int i = page.LastLinedIndex + 1; i <= (node.CellIndex - 2); i++) {
                    AddCellLine(page, i);
                }

                if (node.CellIndex > 0)
                    AddFullCellLine(page, node.CellIndex - 1);
            }
        }
        #endregion

        public void NotifyGroupDone(MemberGroup group, Page lastPage) {
        }


    }
}
