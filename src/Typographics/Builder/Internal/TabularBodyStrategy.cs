/*
 * Places a family member's body text into a table of fixed-size cells and spills onto new pages
 * when the cells run out. Execute builds the text rows for a node's member and, when spouses go to
 * the name cell, splits them into rows before any spouse and one group per spouse. It hands them
 * to ProcessRows and AppendSpouseRows, which both drive ProcessBlock to position as many rows as
 * the current page can hold, add them to the page and advance its LastCellIndex and Position.
 * Leftover rows trigger a page request through the IPageRequestHandler. Vertical text lays rows
 * out as columns across the page, left to right or right to left, while landscape stacks them
 * downward.
 */
using LorneTro.Typographics.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class TabularBodyStrategy : IAnnotationStrategy
    {
        /// <summary>
        /// Holds a spouse and the rows that follow it, starting with the row that carries the
        /// spouse itself.
        /// </summary>
        public class SpouseRowGroup
        {
            private readonly List<TextRow> rows = new List<TextRow>();

            public SpouseRowGroup(Spouse spouse)
            {
                Spouse = spouse;
            }

            public Spouse Spouse { get; }
            public virtual IList<TextRow> Rows => rows;
        }

        protected readonly DetailsElement element;
        protected readonly IPageRequestHandler pageRequestHandler;
        protected readonly BodyElement bodyElement;

        protected DocumentBuilderContext context;
        protected double indentBefore;
        protected double indentAfter;
        protected readonly FontElement font;
        protected bool isLandscape;
        protected bool isRightToLeft;
        protected bool hideNameFromBody;
        /// <summary>
        /// Builds the spouse's name cell; it defaults to BuildSpouseContent and may be replaced, or
        /// set to null, in which case no name cell is drawn but the rows are still placed.
        /// </summary>
        protected Func<Spouse, Rect, IEnumerable<IContent>> spouseFactory;

        /// <summary>
        /// Size of one table cell; for vertical text its Width is the step between cells, in
        /// landscape its Height is.
        /// </summary>
        protected readonly Size cellSize;
        /// <summary>
        /// Distance from the page's top or left edge to where body text begins: the father area
        /// plus the name cell.
        /// </summary>
        protected double bodyOffset;
        /// <summary>
        /// Distance from the page edge to the name cell, where spouse names are drawn.
        /// </summary>
        protected double nameCellOffset;

        public virtual TabularBodyStrategy SetHideNameFromBody(bool hideNameFromBody)
        {
            this.hideNameFromBody = hideNameFromBody;
            return this;
        }

        public virtual TabularBodyStrategy SetNameCellOffset(double nameCellOffset)
        {
            this.nameCellOffset = nameCellOffset;
            return this;
        }

        public virtual TabularBodyStrategy SetSpouseFactory(Func<Spouse, Rect, IEnumerable<IContent>> spouseFactory)
        {
            this.spouseFactory = spouseFactory;
            return this;
        }

        public TabularBodyStrategy(DetailsElement element, Size cellSize, IPageRequestHandler pageRequestHandler,
                                    bool isDirectionVertical = false, bool isRightToLeft = false)
        {
            this.cellSize = cellSize;
            isLandscape = !isDirectionVertical;
            this.isRightToLeft = isRightToLeft;
            this.element = element ?? throw new ArgumentNullException("element");
            this.pageRequestHandler = pageRequestHandler;
            bodyElement = element.Body;

            font = bodyElement.Font;

            spouseFactory = BuildSpouseContent;

            // The father area is one father size wide, or three when a grandpa cell is present.
            // Example: a father size of 20 with a grandpa gives a name cell offset of 60.
            nameCellOffset = element.Father.Size;
            if (element.Father.HasGrandpa)
            {
                nameCellOffset += element.Father.Size * 2;
            }

            // Indents are given in multiples of a text unit: with vertical text the unit is the
            // font size times the font family's line spacing, otherwise the font size alone. They
            // are computed once here, so a later SetLandscape does not recompute them.
            if (!isLandscape)
            {
                var fontFamily = font.FontSize * font.GetTypeface().FontFamily.LineSpacing;
                indentBefore = bodyElement.IndentBefore * fontFamily;
                indentAfter = bodyElement.IndentAfter * fontFamily;
            }
            else
            {
                var fontSize = font.FontSize;
                indentBefore = bodyElement.IndentBefore * fontSize;
                indentAfter = bodyElement.IndentAfter * fontSize;
            }

            // Default body offset; a later SetNameCellOffset does not update it, only
            // SetBodyOffset does.
            bodyOffset = nameCellOffset + element.Name.Size;
        }


        public virtual TabularBodyStrategy SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        public virtual void Execute(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            var member = node.Member;

            // The block width runs along the text direction: the cell's height for vertical text,
            // its width otherwise, minus the name cell and both indents.
            double blockWidth;
            if (!isLandscape)
            {
                blockWidth = node.CellBounds.Height - element.Name.Size - indentBefore - indentAfter;
            }
            else
            {
                blockWidth = node.CellBounds.Width - element.Name.Size - indentBefore - indentAfter;
            }

            var bodyBuilder = new TabularBodyBuilder(context, bodyElement, blockWidth, !isLandscape);
            bodyBuilder.SetHideNameFromBody(hideNameFromBody);
            var textRows = bodyBuilder
				.SetMember(member)
				.Build();
            if (textRows.Count > 0)
            {
                Page page = null;

                // Splitting example: rows A, B, S1, C, S2 become normal rows [A, B] and groups S1
                // [S1, C] and S2 [S2]; only rows before the first spouse row stay in the main
                // body.
                if (element.Body.Spouse.BringToNameCell)
                {
                    var normalRows = new List<TextRow>();
                    var specialGroups = new List<SpouseRowGroup>();

                    SpouseRowGroup currentGroup = null;
                    foreach (var row in textRows)
                    {
                        if (row.Spouse != null)
                        {
                            currentGroup = new SpouseRowGroup(row.Spouse);
                            currentGroup.Rows.Add(row);
                            specialGroups.Add(currentGroup);
                        }
                        else if (currentGroup != null)
                        {
                            currentGroup.Rows.Add(row);
                        }
                        else
                        {
                            normalRows.Add(row);
                        }
                    }

                    // Spouse groups start in the cell after those used by the normal rows, which
                    // is why the page returned here is passed on by reference.
                    page = ProcessRows(node, normalRows);

                    if (specialGroups.Count > 0)
                    {
                        AppendSpouseRows(node, ref page, specialGroups);
                    }
                }
                else
                {
                    page = ProcessRows(node, textRows);
                }
            }
        }

        /// <summary>
        /// Places rows from the start of textRows into cells beginning at cellIndex and returns how
        /// many it placed, which the caller removes before asking for another page. Capacity and
        /// the pitch between rows depend on the cell mode.
        /// </summary>
        protected virtual int ProcessBlock(Page page, IEnumerable<TextRow> textRows, int cellIndex, Rect blockRect)
        {
            var rows = new List<TextRow>(textRows);

            var mode = element.Cell.Mode;
            var totalRowsPerCell = element.Rows;

            var contentList = new List<IContent>();
            var fontElement = element.Body.Font;
            var bodyText = new MultilineTextContent()
				.SetDirectionVertical(!isLandscape)
				.SetFont(fontElement);

            var totalRows = 0;
            double cellWidth = 0;
            var cellSizeWidth = !isLandscape ? cellSize.Width : cellSize.Height;
            var lineHeight = !isLandscape ? fontElement.FontSize :
                fontElement.FontSize * fontElement.GetTypeface().FontFamily.LineSpacing;

            switch (mode)
            {
                // One row per cell; capacity is the number of cells left on the page, Rows minus
                // cellIndex.
                case TabularCellMode.PerRow:
                case TabularCellMode.Averaged:
                    totalRows = totalRowsPerCell - cellIndex;
                    cellWidth = cellSizeWidth;
                    break;
                // Two rows share a cell at half its width, so capacity doubles. Example: 10 cells
                // per page starting at index 4 allows 12 rows at a half-cell pitch.
                case TabularCellMode.Per2Row:
                    totalRows = (totalRowsPerCell - cellIndex) * 2;
                    cellWidth = cellSizeWidth / 2;
                    break;
                // Rows are packed at line pitch, ignoring cell boundaries; capacity is how many
                // pitches fit in the block's extent, rounded down. Example: a 100-high block with
                // a pitch of 15 holds 6 rows.
                case TabularCellMode.PerMember:
                    var count = 0d;
                    if (!isLandscape)
                    {
                        cellWidth = fontElement.FontSize * bodyElement.LineSpacing;
                        count = blockRect.Width / cellWidth;
                    }
                    else
                    {
                        cellWidth = fontElement.FontSize * fontElement.GetTypeface().FontFamily.LineSpacing * bodyElement.LineSpacing;
                        count = blockRect.Height / cellWidth;
                    }

                    totalRows = (int)Math.Floor(count);
                    break;
            }

            var placedRows = rows.Count;
            if (placedRows > totalRows)
            {
                placedRows = totalRows;
            }

            // Centres each line within its pitch: a pitch of 20 and a line height of 12 give an
            // offset of 4.
            var z = (cellWidth - lineHeight) / 2;

            double x;
            double y;
            if (!isLandscape)
            {
                y = blockRect.Top;
                if (isRightToLeft)
                {
                    x = blockRect.Right - cellWidth + z;
                }
                else
                {
                    x = blockRect.X + z;
                }
            }
            else
            {
                y = blockRect.Top + z;
                x = blockRect.X;
            }

            // Rows are moved into place one pitch apart: columns step left or right for vertical
            // text, lines step down for landscape.
            for (var j = 0; j < placedRows; j++)
            {
                var textRow = rows[j];
                bodyText.AddLines(textRow.Blocks);
                contentList.AddRange(textRow.Contents);
                textRow.Offset(x, y);
                if (!isLandscape)
                {
                    if (isRightToLeft)
                    {
                        x -= cellWidth;
                    }
                    else
                    {
                        x += cellWidth;
                    }
                }
                else
                {
                    y += cellWidth;
                }
            }

            page.Add(bodyText);
            page.AddRange(contentList);

            // Converts placed rows back into whole cells consumed, rounding up. Example: Per2Row
            // with 5 rows uses 3 cells; PerMember with 7 rows at a pitch of 15 and 40-wide cells
            // uses 105 / 40 = 2.625, so 3 cells.
            var contentWidth = 0;
            switch (mode)
            {
                case TabularCellMode.PerRow:
                case TabularCellMode.Averaged:
                    contentWidth = placedRows;
                    break;
                case TabularCellMode.Per2Row:
                    contentWidth = placedRows / 2;
                    if (placedRows % 2 > 0) contentWidth++;
                    break;
                case TabularCellMode.PerMember:
                    var cellsUsed = placedRows * cellWidth / cellSizeWidth;
                    contentWidth = (int)cellsUsed;
                    if (cellsUsed > contentWidth) contentWidth++;
                    break;
            }

            var lastCellIndex = cellIndex + contentWidth - 1;
            // LastCellIndex and Position only move forward, so a block ending before earlier
            // content leaves them unchanged. Position is the edge just past the last used cell,
            // measured from the right edge for right-to-left.
            if (lastCellIndex > page.LastCellIndex)
            {
                page.LastCellIndex = lastCellIndex;
                if (!isLandscape)
                {
                    if (isRightToLeft)
                    {
                        page.Position = page.Bounds.Right - (lastCellIndex + 1) * cellSizeWidth;
                    }
                    else
                    {
                        page.Position = page.Left + (lastCellIndex + 1) * cellSizeWidth;
                    }
                }
                else
                {
                    page.Position = page.Top + (lastCellIndex + 1) * cellSizeWidth;
                }
            }

            return placedRows;
        }

        public virtual TabularBodyStrategy SetBodyOffset(double bodyOffset)
        {
            this.bodyOffset = bodyOffset;
            return this;
        }

        /// <summary>
        /// Returns the area for text starting at cellIndex: along the cell direction it runs from
        /// that cell to the far page edge, and across it sits past the father and name cells and
        /// the leading indent. Negative sizes are clamped to zero because Rect rejects them.
        /// </summary>
        protected virtual Rect GetBlockRect(Page page, int cellIndex)
        {
            double cellSize;
            double left;
            double top;
            double width;
            double height;

            var offset = bodyOffset + indentBefore;

            if (!isLandscape)
            {
                cellSize = this.cellSize.Width;
                if (isRightToLeft)
                {
                    left = page.Left;
                    // Right-to-left cells fill from the right edge, so the block keeps page.Left
                    // and ends before the cellIndex cells already used.
                    width = page.Bounds.Right - cellIndex * cellSize - left;
                }
                else
                {
                    left = page.Left + cellIndex * cellSize;
                    width = page.Bounds.Right - left;
                }
                top = page.Top + offset;
                height = this.cellSize.Height - element.Name.Size;
            }
            else
            {
                cellSize = this.cellSize.Height;
                left = page.Left + offset;
                top = page.Top + cellIndex * this.cellSize.Height;
                width = this.cellSize.Width - element.Name.Size;
                height = page.Bounds.Bottom - top;
            }

            if (width < 0) width = 0;
            if (height < 0) height = 0;

            var rect = new Rect(left, top, width, height);

            return rect;
        }

        /// <summary>
        /// Repeats ProcessBlock until all rows are placed, requesting a new page and restarting at
        /// its StartCellIndex whenever rows remain; returns the page the last rows landed on.
        /// </summary>
        protected virtual Page ProcessRows(Node node, IEnumerable<TextRow> textRows)
        {
            var page = node.Page;
            var cellIndex = node.CellIndex;

            var rows = new List<TextRow>(textRows);
            var blockRect = GetBlockRect(page, cellIndex);
            do
            {
                var rowCount = ProcessBlock(page, rows, cellIndex, blockRect);
                //remove resolved rows
                rows.RemoveRange(0, rowCount);

                if (rows.Count > 0)
                {
                    page = pageRequestHandler.Request(node, page);
                    cellIndex = page.StartCellIndex;
                    blockRect = GetBlockRect(page, cellIndex);
                }
            } while (rows.Count > 0);

            return page;
        }

        /// <summary>
        /// The relationship title, when the context supplies one, goes on its own line above the
        /// name, and the text is centred both ways in rect.
        /// </summary>
        protected virtual IEnumerable<IContent> BuildSpouseContent(Spouse spouse, Rect rect)
        {
            var spousePart = element.Body.Spouse;

            var name = spouse.PuMing;
            var title = context.GetSpouseshipName(spouse.Relationship);
            if (!string.IsNullOrEmpty(title))
            {
                name = title + '\n' + name;
            }

            var font2 = spousePart.Font;
            var spouseContent = new MultilineTextContentBuilder()
				.SetFont(font2)
				.SetText(name)
				.SetBounds(rect)
				.SetAlignment(ContentAlignment.Center)
				.SetLineAlignment(ContentAlignment.Center)
				.SetDirectionVertical(!isLandscape)
				.SetRightToLeft(isRightToLeft)
				.Build();

            return new IContent[] { spouseContent };
        }

        /// <summary>
        /// Puts each spouse group into the next free cell after page.LastCellIndex: first the
        /// spouse name cell at nameCellOffset, then the group's rows through the same loop as
        /// ProcessRows. page is updated by reference so each group continues where the previous one
        /// ended and Execute sees the final page.
        /// </summary>
        protected virtual void AppendSpouseRows(Node node, ref Page page, IEnumerable<SpouseRowGroup> groups)
        {
            var mode = element.Cell.Mode;
            var totalRowsPerCell = element.Rows;
            // Here the cell size comes from the node's cell bounds, not from the cellSize field.
            var cellSize = node.CellBounds.Size;

            foreach(var group in groups)
            {
                // When no free cell is left on the page, the group starts on a new one.
                if (page.LastCellIndex >= totalRowsPerCell - 1)
                {
                    page = pageRequestHandler.Request(node, page);
                }

                var cellIndex = page.LastCellIndex + 1;

                if (spouseFactory != null)
                {
                    Rect rect;
                    if (!isLandscape)
                    {
                        if (isRightToLeft)
                        {
                            rect = new Rect(page.Bounds.Right - (cellIndex + 1) * cellSize.Width, page.Top + nameCellOffset
                                            , cellSize.Width, element.Name.Size);
                        }
                        else
                        {
                            rect = new Rect(page.Left + cellIndex * cellSize.Width, page.Top + nameCellOffset, cellSize.Width, element.Name.Size);
                        }
                    }
                    else
                    {
                        rect = new Rect(page.Left + nameCellOffset, page.Top + cellIndex * cellSize.Height, element.Name.Size, cellSize.Height);
                    }

                    var contents = spouseFactory(group.Spouse, rect);
                    page.AddRange(contents);
                    page.AddDebugBox(rect);
                }

                var blockRect = GetBlockRect(page, cellIndex);

                var rows = new List<TextRow>(group.Rows);

                do
                {
                    var rowCount = ProcessBlock(page, rows, cellIndex, blockRect);
                    //remove resolved rows
                    rows.RemoveRange(0, rowCount);

                    if (rows.Count > 0)
                    {
                        page = pageRequestHandler.Request(node, page);
                        cellIndex = page.StartCellIndex;
                        blockRect = GetBlockRect(page, cellIndex);
                    }
                } while (rows.Count > 0);
            }
        }

        /// <summary>
        /// Replaces the flag set by the constructor; indents computed in the constructor are not
        /// refreshed.
        /// </summary>
        public IAnnotationStrategy SetLandscape(bool isLandscape)
        {
            this.isLandscape = isLandscape;
            return this;
        }

        public IAnnotationStrategy SetRightToLeft(bool isRightToLeft)
        {
            this.isRightToLeft = isRightToLeft;
            return this;
        }
    }
}
