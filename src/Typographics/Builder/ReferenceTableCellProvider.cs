/*
 * Hands out cells for the index table. SetBounds divides a page area into columns, and Get takes
 * slices from the top of the current column. When the column is too short, Get moves to the next
 * one, and when none is left it asks the page factory for a new page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder
{
    class ReferenceTableCellProvider :
        IReferenceTableCellProvider
    {
        public virtual IReferenceTableCellProvider SetCellWidth(double cellWidth)
        {
            this.cellWidth = cellWidth;
            return this;
        }

        public virtual IReferenceTableCellProvider SetBounds(Rect bounds)
        {
            var columnSpacing = element.ColumnSpacing;
            var padding = element.Padding;
            // Padding shrinks the area on every side, and only when it is positive.
            if (padding > 0)
            {
                bounds.Inflate(-padding, -padding);
            }
            var columns = element.Columns;
            var rects = new LinkedList<Rect>();
            for (int i = 0; i < columns; i++)
            {
                // For a 600 wide area with cell width 135 and spacing 10, left-to-right columns
                // start at 0, 145, 290 and 435, and right-to-left ones at 465, 320, 175 and 30.
                double x = 0;
                if (isRightToLeft)
                {
                    x = bounds.Right - (i + 1) * cellWidth - (i) * columnSpacing;
                }
                else
                {
                    x = bounds.Left + i * (cellWidth + columnSpacing);
                }
                var rect = new Rect(x, bounds.Top, cellWidth, bounds.Height);
                rects.AddLast(rect);
            }
            current = rects.First;
            return this;
        }

        public ReferenceTableCellProvider(
            ReferenceTableElement element,
            Func<Page> pageFactory,
            bool isRightToLeft = false)
        {
            this.element = element;
            this.pageFactory = pageFactory;
            this.isRightToLeft = isRightToLeft;
        }

        private Rect GetRect(double size)
        {
            var value = current.Value;
            var ret = new Rect(
                value.X,
                value.Y,
                value.Width,
                size
                );
            // Rect is a struct, so the shrunken copy has to be written back to the node, or the
            // column would never fill.
            value.Y += size;
            value.Height -= size;
            current.Value = value;
            return ret;
        }

        public virtual Rect Get(double size, double? nextSize = null)
        {
            var requiredSize = size;
            if (nextSize.HasValue)
            {
                requiredSize += nextSize.Value;
            }
            // nextSize only decides whether to move on; only size is taken. After a move, the
            // slice is taken without another height check.
            if (current.Value.Height >= requiredSize)
            {
                return GetRect(size);
            }
            if (current.Next != null)
            {
                current = current.Next;
            }
            else
            {
                var page = pageFactory();
                SetBounds(page.Bounds);
            }

            return GetRect(size);
        }

        private LinkedListNode<Rect> current;
        private readonly ReferenceTableElement element;
        private readonly Func<Page> pageFactory;
        private readonly bool isRightToLeft;
        private double cellWidth;
    }
}
