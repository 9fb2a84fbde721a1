/*
 * Draws the connecting lines of a tree layout for one parent node and its children, adding
 * LineContent items to the Page objects the nodes are placed on. Execute works in a fixed order: a
 * stub above a first-row node, then a link from the parent to its first child, then a bar spanning
 * all children, and finally a stub from each later sibling to that bar. When the children fall on
 * several pages, the bar is split across those pages. Orientation comes from isLandscape and
 * isRightToLeft, set through the chaining setters. SetLineElement must be called before Execute,
 * because Execute reads lineElement first.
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
    internal class DefaultNodeConnectionStrategy : INodeConnectionStrategy
    {
#pragma warning disable CS1591
        protected DocumentBuilderContext context;

        protected LineElement lineElement;
        /// <summary>
        /// False lays children below the parent, joined through top and bottom connection points;
        /// true joins each child's left connection point to the parent's right connection point.
        /// </summary>
        protected bool isLandscape;
        protected bool isRightToLeft;
        protected double fatherSize;

        public virtual void Execute(Node node)
        {
            // The enabled check comes before the null check, so with lines disabled a null node
            // simply returns.
            if (!lineElement.IsEnabled) return;
            if (node == null) throw new ArgumentNullException(nameof(node));

            {
                // 连接本支第一个的上方
                if (!isLandscape && node.RowIndex == 0 && node.Page != null)
                {
                    // Portrait only: a vertical stub at the same X from the node's top connection
                    // point to its cell's top edge, for a row-0 node that is on a page.
                    Point ptX1 = node.TopConnectionPoint;
                    Point ptX2 = new Point(ptX1.X, node.CellBounds.Top);
                    LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                    node.Page.Add(content);
                }
            }

            // 连接子代
            if (node.Children.Count == 0) return;
            Node firstChild = node.Children.First;

            // 连接第一个子代
            if (!isLandscape)
            {
                // Portrait: one segment from the first child's top connection point to the
                // parent's bottom connection point, added to the parent's page.
                Point ptX1 = firstChild.TopConnectionPoint;
                Point ptX2 = node.BottomConnectionPoint;
                LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                node.Page.Add(content);
            }
            else if (node.Children.Count > 1)
            {
                // Landscape with several children: two horizontal pieces meeting at the first
                // child's cell left X, one at the child's height and one at the parent's height;
                // the vertical bar drawn further down joins them.
                Point ptX1 = firstChild.LeftConnectionPoint;
                Point ptX2 = new Point(firstChild.CellBounds.X, ptX1.Y);
                LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                node.Page.Add(content);

                ptX1 = node.RightConnectionPoint;
                ptX2 = new Point(firstChild.CellBounds.X, ptX1.Y);
                content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                node.Page.Add(content);
            }
            else
            {
                // Landscape with one child: a direct segment from the child's left connection
                // point to the parent's right connection point.
                Point ptX1 = firstChild.LeftConnectionPoint;
                Point ptX2 = node.RightConnectionPoint;
                LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                node.Page.Add(content);
            }

            // 连接子代分组
            List<IGrouping<Page, Node>> groups = node.Children.Where(x => x.Page != null).GroupBy(x => x.Page).ToList();
            Node lastChild = null;
            IGrouping<Page, Node> firstGroup = groups.First();
            Page currentPage = firstGroup.Key;

            // 连接第一组子代
            if (groups.Count == 1)
            {
                // All children on one page: the bar runs from the first child to the last, at the
                // first child's cell top in portrait or cell left in landscape. Example, portrait:
                // first child top X 100, last child top X 300, first cell Y 50 gives a line from
                // (100,50) to (300,50).
                lastChild = firstGroup.Last();
                Point ptX1, ptX2;
                if (!isLandscape)
                {
                    ptX1 = new Point(firstChild.TopConnectionPoint.X, firstChild.CellBounds.Y);
                    ptX2 = new Point(lastChild.TopConnectionPoint.X, ptX1.Y);
                }
                else
                {
                    ptX1 = new Point(firstChild.CellBounds.X, firstChild.LeftConnectionPoint.Y);
                    ptX2 = new Point(ptX1.X, lastChild.LeftConnectionPoint.Y);
                }
                LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                currentPage.Add(content);
            }
            else if (groups.Count > 1)
            {
                double x, y;
                if (!isLandscape)
                {
                    // Children over several pages: on the first page the bar runs from the first
                    // child to the page edge, which is the right of Bounds, or Left when
                    // right-to-left.
                    Point ptX1 = new Point(firstChild.TopConnectionPoint.X, firstChild.CellBounds.Y);
                    x = isRightToLeft ? currentPage.Left : currentPage.Bounds.Right;
                    Point ptX2 = new Point(x, ptX1.Y);
                    LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                    currentPage.Add(content);
                }
                else
                {
                    Point ptX1 = new Point(firstChild.CellBounds.X, firstChild.LeftConnectionPoint.Y);
                    // Landscape: the bar runs down to the bottom of the first page.
                    y = currentPage.Bounds.Bottom;
                    Point ptX2 = new Point(ptX1.X, y);
                    LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                    currentPage.Add(content);
                }

                // 连接最后一组子代
                {
                    // On the last page the bar joins the page's ContentStart to the last child.
                    IGrouping<Page, Node> lastGroup = groups.Last();
                    currentPage = lastGroup.Key;
                    if (currentPage != null)
                    {
                        lastChild = lastGroup.Last();
                        Point ptX1, ptX2;
                        double x1, y1;
                        if (!isLandscape)
                        {
                            // In portrait ContentStart is used as the X coordinate of the far end,
                            // in landscape as its Y; y1 keeps the last child's row and is reused
                            // for the middle pages.
                            y1 = lastChild.CellBounds.Y;
                            x1 = lastChild.TopConnectionPoint.X;
                            y = currentPage.ContentStart;
                            ptX2 = new Point(y, y1);
                        }
                        else
                        {
                            x1 = lastChild.CellBounds.X;
                            y1 = lastChild.LeftConnectionPoint.Y;
                            y = currentPage.ContentStart;
                            ptX2 = new Point(x1, y);
                        }

                        ptX1 = new Point(x1, y1);
                        LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                        currentPage.Add(content);

                        // 连接中间组
                        Page endPage = node.Children.Last().Page;
                        // 左边到右边
                        currentPage = firstChild.Page.Next;
                        // Walks from the page after the first child's page towards endPage, the
                        // last child's page, drawing a continuation of the bar across each page in
                        // between.
                        while (!currentPage.Equals(endPage))    // 避开最后一组
                        {
                            if (!isLandscape)
                            {
                                if (isRightToLeft)
                                {
                                    // Portrait: the continuation spans from ContentStart to the
                                    // page's left or right bound at the last child's row y1.
                                    ptX1 = new Point(currentPage.ContentStart, y1);
                                    ptX2 = new Point(currentPage.Bounds.Left, y1);
                                }
                                else
                                {
                                    ptX1 = new Point(currentPage.ContentStart, y1);
                                    ptX2 = new Point(currentPage.Bounds.Right, y1);
                                }
                            }
                            else
                            {
                                double x2;
                                // Landscape: keeps the first child's horizontal offset within its
                                // page. Example: cell Left 120 on a page whose Left is 20 gives
                                // offset 100, so on a middle page with Left 520 the line sits at X
                                // 620, from ContentStart to Bottom.
                                x2 = currentPage.Bounds.Left + (firstChild.CellBounds.Left - firstChild.Page.Bounds.Left);
                                ptX1 = new Point(x2, currentPage.ContentStart);
                                ptX2 = new Point(x2, currentPage.Bounds.Bottom);
                            }
                            LineContent content1 = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                            currentPage.Add(content1);

                            currentPage = currentPage.Next;
                            // Stops if the page chain ends before endPage is reached.
                            if (currentPage == null) break;
                        }
                    }
                }
            }

            // 连接后代
            for (Node temp = firstChild.NextSibling; temp != null; temp = temp.NextSibling)
            {
                // Each sibling after the first gets a stub from its top (portrait) or left
                // (landscape) connection point to its cell edge, on the sibling's own page, so it
                // meets the bar; the first child was linked earlier.
                Point ptX1, ptX2;
                if (!isLandscape)
                {
                    ptX1 = temp.TopConnectionPoint;
                    ptX2 = new Point(ptX1.X, temp.CellBounds.Top);
                }
                else
                {
                    ptX1 = temp.LeftConnectionPoint;
                    ptX2 = new Point(temp.CellBounds.X, ptX1.Y);
                }

                LineContent content = new LineContent().SetX1(ptX1).SetX2(ptX2).SetElement(lineElement);
                temp.Page.Add(content);
            }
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
            // Only the line element rejects null, and Execute reads it on every call.
            this.lineElement = lineElement ?? throw new ArgumentNullException(nameof(lineElement));
            return this;
        }

        public virtual INodeConnectionStrategy SetFatherSize(double fatherSize)
        {
            this.fatherSize = fatherSize;
            return this;
        }
#pragma warning restore CS1591
    }
}
