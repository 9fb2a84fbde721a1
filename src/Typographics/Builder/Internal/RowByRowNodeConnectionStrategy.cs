/*
 * Draws, for each node shown in details, a short connector from the node's connection point to the
 * edge of its cell, styled by the line element. In portrait the line runs straight from the top
 * connection point to the cell's top edge. In landscape it runs horizontally from the left
 * connection point to the cell's left edge. The setters return the strategy for chaining, and
 * SetLineElement refuses null.
 */
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class RowByRowNodeConnectionStrategy : INodeConnectionStrategy
    {
        protected DocumentBuilderContext context;

        protected LineElement lineElement;

        protected bool isLandscape;

        protected bool isRightToLeft;

        protected double fatherSize;

        public virtual void Execute(Node node)
        {
            // Nodes hidden from details get no line.
            if (node.HideFromDetails)
            {
                return;
            }

            var page = node.Page;
            Point p1;
            Point p2;
            if (!isLandscape)
            {
                p1 = node.TopConnectionPoint;
                // Keeping p1's X makes the line straight. For example, a point at (120, 80) over a
                // cell whose top is 100 gives a line from (120, 80) to (120, 100).
                p2 = new Point(p1.X, node.CellBounds.Top);
            }
            else
            {
                p1 = node.LeftConnectionPoint;
                p2 = new Point(node.CellBounds.Left, p1.Y);
            }

            // The line is added to the node's own page.
            page.Add(new LineContent()
                .SetX1(p1)
                .SetX2(p2)
                .SetElement(lineElement));
        }

        public virtual INodeConnectionStrategy SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            return this;
        }

        public virtual INodeConnectionStrategy SetLandscape(bool isLandscape)
        {
            this.isLandscape = isLandscape;
            return this;
        }

        public virtual INodeConnectionStrategy SetRightToLeft(bool isRightToLeft)
        {
            this.isRightToLeft = isRightToLeft;
            return this;
        }

        public virtual INodeConnectionStrategy SetLineElement(LineElement lineElement)
        {
            this.lineElement = lineElement ?? throw new System.ArgumentNullException("lineElement");
            return this;
        }

        public virtual INodeConnectionStrategy SetFatherSize(double fatherSize)
        {
            this.fatherSize = fatherSize;
            return this;
        }
    }
}
