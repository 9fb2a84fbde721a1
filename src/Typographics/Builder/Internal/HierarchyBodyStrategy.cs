/*
 * Lays out a member's body text beside its node as vertical columns in a row of cells. It can
 * first place the member's and spouses' avatar images. BodyBuilder turns the member into text
 * rows, and ProcessBlock places as many rows as fit in a block rectangle. It then advances the
 * page's LastCellIndex and Position past the columns it used. When rows or images do not fit, a
 * new page is requested from the page request handler and layout continues there in the same row
 * index. Landscape throws, and SetContext must be called before Execute.
 */
using System.Windows;
using LorneTro.Models;
using System;
using System.IO;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.Elements;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Collections.Generic;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class HierarchyBodyStrategy : IAnnotationStrategy
    {
        private readonly DetailsElement element;
        private readonly Size cellSize;
        private readonly IPageRequestHandler pageRequestHandler;
        private readonly BodyElement bodyElement;
        private readonly FontElement font;
        private bool isLandscape;
        private bool isRightToLeft;
        private DocumentBuilderContext context;
        /// <summary>
        /// The indents are stored as lengths: indent in lines × font size × font family line
        /// spacing. For example, IndentBefore 1, size 20 and spacing 1.2 give 24.
        /// </summary>
        readonly double indentBefore, indentAfter;

        public HierarchyBodyStrategy SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        public HierarchyBodyStrategy(DetailsElement element, Size cellSize, IPageRequestHandler pageRequestHandler, bool isDirectionVertical = false, bool isRightToLeft = false)
        {
            this.isRightToLeft = isRightToLeft;
            this.element = element ?? throw new ArgumentNullException("element");
            this.cellSize = cellSize;
            this.pageRequestHandler = pageRequestHandler;
            this.bodyElement = element.Body;
            this.font = this.bodyElement.Font;
            this.indentBefore = this.bodyElement.IndentBefore * font.FontSize * font.GetTypeface().FontFamily.LineSpacing;
            this.indentAfter = this.bodyElement.IndentAfter * font.FontSize * font.GetTypeface().FontFamily.LineSpacing;
        }

        /// <summary>
        /// Builds the member's text rows and then either lays them out directly or places the
        /// avatars first, depending on StartsWithPicture.
        /// </summary>
        public virtual void Execute(Utils.Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            var member = node.Member;
            ITextRowBuilder textRowBuilder = null;
            if (!isLandscape)
            {
                var height = node.CellBounds.Height;
                // The text height is the cell height less both indents converted to lengths. For
                // example, cell 300 with indents 1 and 0.5 at size 20 and spacing 1.2 leaves 300 −
                // 36 = 264.
                var offset = bodyElement.IndentBefore + bodyElement.IndentAfter;
                if (offset > 0)
                {
                    height -= offset * font.FontSize * font.GetTypeface().FontFamily.LineSpacing;
                }
                // Rows after the first may begin with the father only when the option is on and
                // the member has a parent.
                bool nonTopRowStartsWithFather = node.RowIndex > 0
                    && bodyElement.NonTopRowStartsWithFather
                    && member.Parent != null;
                textRowBuilder = new BodyBuilder(context, bodyElement, height, true)
                    .SetWhitespaceBetweenChildren(false)
                    .SetNonTopRowStartsWithFather(nonTopRowStartsWithFather);
            }
            else
            {
                // Landscape is rejected before any content is added.
                throw new NotSupportedException("目(大五格或吊线式)暂时不支持横排");
            }
            var textRows = textRowBuilder.SetMember(member).Build();
            // Without the picture option, an empty row list adds nothing to the page.
            if (!bodyElement.StartsWithPicture)
            {
                if (textRows.Count > 0)
                {
                    ProcessRows(node, textRows);
                }
            }
            else
            {
                StartsWithImage(node, textRows);
                return;
            }
        }

        /// <summary>
        /// Collects the member's avatar first, then spouse avatars in Ordinal order, skipping
        /// missing ones. Each image is scaled to the cell height and placed from the right edge of
        /// the free block, moving left. A new page is requested when an image no longer fits. The
        /// page's cell index and Position are then moved past the images so the text starts in a
        /// fresh column, and the text rows fill the remaining block and further pages.
        /// </summary>
        private void StartsWithImage(LorneTro.Typographics.Utils.Node node, IList<LorneTro.Typographics.Models.TextRow> textRows)
        {
            var member = node.Member;
            var avatar = member.Avatar?.Value;
            var imageSources = new List<byte[]>();
            if (avatar != null)
            {
                imageSources.Add(avatar);
            }
            var spouses = member.Spouses;
            if (spouses != null && spouses.Count > 0)
            {
                var spouseAvatars = spouses.OrderBy(x => x.Ordinal)
                    .Where(x => x.Avatar != null && x.Avatar.Value != null)
                    .Select(x => x.Avatar.Value)
                    .ToArray();
                imageSources.AddRange(spouseAvatars);
            }
            // With no images at all, this falls back to plain row layout.
            if (imageSources.Count == 0)
            {
                if (textRows.Count > 0)
                {
                    ProcessRows(node, textRows);
                }
                return;
            }
            var cellBounds = node.CellBounds;
            var imageSourceIterator = imageSources.GetEnumerator();
            var templatePage = node.Page;
            var bounds = GetBlockRect(node, node.CellIndex);
            ImageContent lastImage = null;
            var baseCellIndex = node.CellIndex;
            double usedWidth = 0;
            // The outline line thickness is used as a margin above and below each image.
            var distance = element.Line.Thickness;
            while (imageSourceIterator.MoveNext())
            {
                avatar = imageSourceIterator.Current;
                using (MemoryStream ms = new MemoryStream(avatar))
                {
                    BitmapImage imageSource = new BitmapImage();
                    // OnLoad decodes the whole image during EndInit, so the MemoryStream can be
                    // disposed when the using block ends. Freezing lets the bitmap be used across
                    // threads.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.BeginInit();
                    imageSource.StreamSource = ms;
                    imageSource.EndInit();
                    if (imageSource.CanFreeze)
                    {
                        imageSource.Freeze();
                    }

                    // The scale fits the image into the cell height less two line thicknesses and
                    // both indents. For example, cell 300, thickness 2 and indents 24 and 12 leave
                    // 260; a 400×520 image scales by 0.5 to a width of 200.
                    var scale = (cellBounds.Height - 2 * distance - indentBefore - indentAfter) / imageSource.Height;
                    var width = imageSource.Width * scale;
                    // Two more line thicknesses come off the drawn height; in the example above,
                    // 260 − 4 = 256.
                    var height = imageSource.Height * scale - 2 * distance;
                    var left = bounds.Right - width;
                    double top = cellBounds.Top + indentBefore + distance;
                    // Each placed image shrinks the block from its right edge, so the next image
                    // goes further left. When the block is narrower than the image, layout moves
                    // to a new page's block instead.
                    if (bounds.Width < width)
                    {
                        // 需要新页面
                        templatePage = pageRequestHandler.Request(node, templatePage);
                        // On the new page, left equals the block's right edge after the image
                        // width is removed, which is Right − width of the fresh block.
                        bounds = GetBlockRect(templatePage, templatePage.StartCellIndex, node.RowIndex);
                        bounds.Width -= width;
                        left = bounds.Right;
                        // The base is one less than the start cell, so the column count computed
                        // below lands on the last cell the images cover.
                        baseCellIndex = templatePage.StartCellIndex - 1;
                        usedWidth = 0;
                    }
                    else
                    {
                        bounds.Width -= width;
                    }
                    lastImage = new ImageContent(avatar, left, top, width, height);
                    templatePage.Add(lastImage);
                    // 计算需要的列数。
                    var cellLength = !isLandscape ? cellSize.Width : cellSize.Height;
                    var fontLength = font.FontSize * bodyElement.LineSpacing;
                    usedWidth += width;
                    // The image width used so far is counted in text columns of size × LineSpacing
                    // and rounded up. For example, 200 / (20 × 1.5) = 6.67 gives 7.
                    var columns = usedWidth / fontLength;
                    var columns2 = (int)Math.Floor(columns);
                    if (columns > columns2)
                    {
                        columns2++;
                    }
                    // 处理单元格索引，确保建议信息另起一行。
                    var lastCellIndex = baseCellIndex + columns2;
                    // Position is set to the far edge of the cell after lastCellIndex, measured
                    // from the page's right edge in right-to-left layout and from its left or top
                    // otherwise.
                    if (lastCellIndex > templatePage.LastCellIndex)
                    {
                        templatePage.LastCellIndex = lastCellIndex;
                        if (!isLandscape)
                        {
                            if (isRightToLeft)
                            {
                                templatePage.Position = templatePage.Bounds.Right - (lastCellIndex + 1) * cellLength;
                            }
                            else
                            {
                                templatePage.Position = templatePage.Left + (lastCellIndex + 1) * cellLength;
                            }
                        }
                        else
                        {
                            templatePage.Position = templatePage.Top + (lastCellIndex + 1) * cellLength;
                        }
                    }
                }
            }
            // Text starts at the last cell index the images reached, in the block left over beside
            // them.
            var startCellIndex = templatePage.LastCellIndex;
            var remainingRows = new List<TextRow>(textRows);
            // Each pass places what fits and removes it. Any remainder continues on a newly
            // requested page from its start cell.
            do
            {
                var count = ProcessBlock(templatePage, remainingRows, startCellIndex, bounds);
                remainingRows.RemoveRange(0, count);
                if (remainingRows.Count > 0)
                {
                    templatePage = pageRequestHandler.Request(node, templatePage);
                    startCellIndex = templatePage.StartCellIndex;
                    bounds = GetBlockRect(templatePage, startCellIndex, node.RowIndex);
                }
            } while (remainingRows.Count > 0);
        }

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

        /// <summary>
        /// Places up to floor(block width / (size × LineSpacing)) rows, one column each, and adds
        /// them to the page. It then raises the page's LastCellIndex and Position to cover the
        /// columns used, and returns how many rows were placed.
        /// </summary>
        protected virtual int ProcessBlock(Page page, IEnumerable<TextRow> textRows, int cellIndex, Rect blockRect)
        {
            var avaliableTextRows = new List<TextRow>(textRows);
            var multilineElement = this.element.Rows;
            var listContentGroup = new List<IContent>();
            var font = element.Body.Font;
            var multilineTextContent = new MultilineTextContent()
                .SetDirectionVertical(!isLandscape)
                .SetFont(font);
            int maxRowCount = 0;
            double defaultWidth = 0;
            double cellLength = !isLandscape ? cellSize.Width : cellSize.Height;
            // fontLength is the glyph width across the column: the font size when vertical, and
            // size × family line spacing otherwise.
            double fontLength = !isLandscape ? font.FontSize : font.FontSize * font.GetTypeface().FontFamily.LineSpacing;

            defaultWidth = font.FontSize * bodyElement.LineSpacing;
            // For example, a block 200 wide with size 20 and LineSpacing 1.5 has a pitch of 30, so
            // 6 rows fit. A block narrower than one pitch places 0.
            maxRowCount = (int)Math.Floor(blockRect.Width / defaultWidth);
            int readyCount = avaliableTextRows.Count;
            if (readyCount > maxRowCount)
            {
                readyCount = maxRowCount;
            }
            double left, top;
            // The offset centres the glyphs inside each column pitch; in the example above, (30 −
            // 20) / 2 = 5.
            var offset = (defaultWidth - fontLength) / 2;
            if (!isLandscape)
            {
                top = blockRect.Top;
                // Right-to-left starts with the rightmost column of the block and steps left;
                // left-to-right starts at the block's left edge and steps right.
                if (isRightToLeft)
                    left = blockRect.Right - defaultWidth + offset;
                else
                    left = blockRect.X + offset;
            }
            else
            {
                top = blockRect.Top + offset;
                left = blockRect.X;
            }
            for (int i = 0; i < readyCount; i++)
            {
                var row = avaliableTextRows[i];
                multilineTextContent.AddLines(row.Blocks);
                listContentGroup.AddRange(row.Contents);
                // Each row's contents are shifted into place, and all row blocks share one
                // MultilineTextContent.
                row.Offset(left, top);
                if (!isLandscape)
                {
                    if (isRightToLeft)
                        left -= defaultWidth;
                    else
                        left += defaultWidth;
                }
                else
                    top += defaultWidth;
            }
            page.Add(multilineTextContent);
            page.AddRange(listContentGroup);
            var count = 0;
            double needLength = 0;
            // needLength runs from the page's starting edge to the far side of the last written
            // column.
            if (isRightToLeft)
            {
                needLength = page.Bounds.Right - (blockRect.Right - readyCount * defaultWidth);
            }
            else
            {
                needLength = blockRect.Left + readyCount * defaultWidth - page.Left;
            }
            // needLength is converted to whole cells, rounding up. For example, block left 100,
            // page left 0, 6 columns of 30 and cells of 50 give 280 / 50 = 5.6, so 6 cells and
            // lastCellIndex 5.
            var x = needLength / cellLength;
            count = (int)Math.Floor(x);
            if (x > count)
            {
                count++;
            }
            // LastCellIndex and Position only ever move forward here; a shorter block leaves them
            // unchanged.
            var lastCellIndex = count - 1;
            if (lastCellIndex > page.LastCellIndex)
            {
                page.LastCellIndex = lastCellIndex;
                if (!isLandscape)
                {
                    if (isRightToLeft)
                    {
                        page.Position = page.Bounds.Right - ((lastCellIndex + 1) * cellLength);
                    }
                    else
                    {
                        page.Position = page.Left + (lastCellIndex + 1) * cellLength;
                    }
                }
                else
                {
                    page.Position = page.Top + (lastCellIndex + 1) * cellLength;
                }
            }
            return readyCount;
        }

        /// <summary>
        /// Gives the free block on a continuation page, from the given cell to the page's far edge
        /// in the layout direction. It sits in rowIndex's cell row, below the father area and the
        /// leading indent.
        /// </summary>
        protected virtual Rect GetBlockRect(Page page, int cellIndex, int rowIndex)
        {
            double left, width, top, height;
            var fatherSize = this.element.Father.Size;
            if (!isLandscape)
            {
                var cellLength = cellSize.Width;
                if (isRightToLeft)
                {
                    left = page.Left;
                    width = page.Bounds.Right - cellIndex * cellLength - left;
                }
                else
                {
                    left = page.Left + cellIndex * cellLength;
                    width = page.Bounds.Right - left;
                }
                top = page.Top + cellSize.Height * rowIndex + fatherSize + indentBefore;
                // The height is the cell height less the name size.
                height = cellSize.Height - this.element.Name.Size;
            }
            else
            {
                throw new Exception("吊线式不支持横排");
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Gives the first block, which starts at the node's own outer edge rather than at a cell
        /// boundary.
        /// </summary>
        protected virtual Rect GetBlockRect(LorneTro.Typographics.Utils.Node node, int cellIndex)
        {
            double left, width, top, height;
            var fatherSize = this.element.Father.Size;
            var page = node.Page;
            if (!isLandscape)
            {
                var cellLength = cellSize.Width;
                if (isRightToLeft)
                {
                    left = page.Left;
                    // In right-to-left layout the block runs from the page's left edge up to the
                    // node's left side.
                    width = node.Bounds.Left - left;
                }
                else
                {
                    left = node.Bounds.Right;
                    width = page.Bounds.Right - left;
                }
                top = page.Top + cellSize.Height * node.RowIndex + fatherSize + indentBefore;
                // The height is the cell height less the leading indent.
                height = cellSize.Height - indentBefore;
            }
            else
            {
                throw new Exception("吊线式不支持横排");
            }
            // Width and height are clamped to zero when the node already reaches the page edge.
            if (width < 0)
            {
                width = 0;
            }
            if (height < 0)
            {
                height = 0;
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Places the rows in the first block beside the node. Rows that do not fit go to newly
        /// requested pages, each time from the page's start cell in the node's row index.
        /// </summary>
        protected virtual Page ProcessRows(LorneTro.Typographics.Utils.Node node, IEnumerable<TextRow> textRows)
        {
            var page = node.Page;
            int cellIndex = node.CellIndex;
            var avaliableRows = new List<TextRow>(textRows);
            var blockRect = GetBlockRect(node, cellIndex);
            do
            {
                var count = ProcessBlock(page, avaliableRows, cellIndex, blockRect);
                avaliableRows.RemoveRange(0, count);
                if (avaliableRows.Count > 0)
                {
                    page = this.pageRequestHandler.Request(node, page);
                    cellIndex = page.StartCellIndex;
                    blockRect = GetBlockRect(page, cellIndex, node.RowIndex);
                }
            } while (avaliableRows.Count > 0);
            // The last page that received rows is returned.
            return page;
        }
    }
}
