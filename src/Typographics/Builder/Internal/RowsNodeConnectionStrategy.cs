/*
 * Connection strategy that draws horizontal guide lines separating the rows of generations shown
 * side by side, instead of parent-to-child links, and does so once per page. In a portrait
 * right-to-left layout it draws levels − 1 lines, one cell height apart, rising from the page
 * bottom; in other layouts it draws nothing. connectedPages keeps every handled page for the life
 * of the instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    /// <summary>
    /// 多代并排连线策略，用于将 <see cref="Node"/> 连线的方案（样式）指定为连线本支并排代数。
    /// </summary>
    internal class RowsNodeConnectionStrategy : INodeConnectionStrategy
    {
#pragma warning disable CS1591

        private readonly int levels;

        private DocumentBuilderContext context;
        private LineElement lineElement;

        private bool isLandscape;
        private bool isRightToLeft;
        private double fatherSize;
        private readonly List<Page> connectedPages = new List<Page>();

        public RowsNodeConnectionStrategy(int levels)
        {
            this.levels = levels;
        }

        public virtual void Execute(Node node)
        {
            Page page = node.Page;
            // The node must be non-null and placed on a page. A page already handled is skipped,
            // so only the first node seen on a page sets its row pitch.
            if (!lineElement.IsEnabled || connectedPages.Contains(page)) return;

            // 左侧连接底部
            if (!isLandscape && isRightToLeft)
            {
                double rowPitch = node.CellBounds.Height;
                for (int i = 1; i < levels; i++)
                {
                    // Example: Bottom 800, cell height 120 and levels 3 give lines at Y 680 and
                    // 560, each from ContentStart to the page's left bound.
                    double sy = page.Bounds.Bottom - i * rowPitch;
                    Point ptX1 = new Point(page.ContentStart, sy);
                    Point ptX2 = new Point(page.Bounds.Left, sy);
                    page.Add(new LineContent().SetElement(lineElement).SetX1(ptX1).SetX2(ptX2));
                }
            }

            // The page is recorded even when nothing was drawn, so later nodes on it return early.
            connectedPages.Add(page);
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
