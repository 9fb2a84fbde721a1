/*
 * Builds one page. Starting from context.Bounds, it removes the model margins and lets
 * LeftHeaderBuilder split off the side header. It then draws the outer and inner boxes, each of
 * which shrinks the body area. Finally it creates a TPage whose bounds are the innermost area,
 * holding every decoration plus an optional page number. SetContext must be called before Create,
 * since it also picks the header side, and Create resets bounds on each call so margins are never
 * applied twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class LeftHeaderPageFactory
    {
#pragma warning disable CS1591

        private int pageNumber;
        private DocumentBuilderContext context;
        private Rect bounds;
        private bool isHeaderInLeft;

        protected virtual void SetMargins()
        {
            MarginElement m = context.Model.Margin;
            double marginLeft = m.Left;
            double marginTop = m.Top;
            double marginRight = m.Right;
            double marginBottom = m.Bottom;
            // On alternative pages the left and right margins swap, and only positive margins
            // apply. Example: bounds (0,0,600,800) with Left 30, Right 20, Top 40, Bottom 50 gives
            // (30,40,550,710); when swapped, X becomes 20 with the same width.
            if (context.IsAlternative)
            {
                double temp = marginLeft;
                marginLeft = marginRight;
                marginRight = temp;
            }

            if (marginLeft > 0)
            {
                bounds.X += marginLeft;
                bounds.Width -= marginLeft;
            }
            if (marginRight > 0)
            {
                bounds.Width -= marginRight;
            }
            if (marginTop > 0)
            {
                bounds.Y += marginTop;
                bounds.Height -= marginTop;
            }
            if (marginBottom > 0)
            {
                bounds.Height -= marginBottom;
            }
        }

        public virtual LeftHeaderPageFactory SetPageNumber(int pageNumber)
        {
            this.pageNumber = pageNumber;
            return this;
        }

        public virtual LeftHeaderPageFactory SetContext(DocumentBuilderContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));

            // The header sits on the IsLeftOpen side, flipped for alternative pages.
            bool left = context.Model.IsLeftOpen;
            if (context.IsAlternative)
            {
                left = !left;
            }
            isHeaderInLeft = left;
            return this;
        }

        protected virtual IContent CreatePageNumberContent(Rect bounds)
        {
            PageNumberElement p = context.Model.PageNumber;
            if (p == null || !p.IsEnabled) return null;

            string text = p.Format;
            // Format is a composite format string receiving pageNumber as {0}; an empty Format
            // shows the plain number.
            if (!string.IsNullOrEmpty(text)) text = string.Format(text, pageNumber);
            else text = pageNumber.ToString();

            FontElement font = p.Font;
            Size size = TextRenderer.Measure(text, font, false);

            double delta = 0.0;
            // Line spacing above 1 moves the number away from the rectangle by half the extra
            // height: height 20 with spacing 1.5 gives delta 5.
            if (p.LineSpacing > 1) delta = size.Height * (p.LineSpacing - 1) / 2;

            PageNumberPosition position = p.Position;
            // Alternative pages mirror the left and right positions; the middle positions stay as
            // they are.
            if (context.IsAlternative)
            {
                if (position == PageNumberPosition.BottomLeft) position = PageNumberPosition.BottomRight;
                else if (position == PageNumberPosition.BottomRight) position = PageNumberPosition.BottomLeft;
                else if (position == PageNumberPosition.TopRight) position = PageNumberPosition.TopLeft;
                else if (position == PageNumberPosition.TopLeft) position = PageNumberPosition.TopRight;
            }

            double x = 0.0, y = 0.0;
            Rect pageRect = bounds;
            // Bottom positions place the text just below the rectangle, top positions just above
            // it; an unlisted position leaves the location at (0,0).
            switch (position)
            {
                case PageNumberPosition.BottomMiddle:
                    x = pageRect.Left + (pageRect.Width - size.Width) / 2;
                    y = pageRect.Bottom + delta;
                    break;
                case PageNumberPosition.BottomLeft:
                    x = pageRect.Left;
                    y = pageRect.Bottom + delta;
                    break;
                case PageNumberPosition.BottomRight:
                    x = pageRect.Right - size.Width;
                    y = pageRect.Bottom + delta;
                    break;
                case PageNumberPosition.TopMiddle:
                    x = pageRect.Left + (pageRect.Width - size.Width) / 2;
                    y = pageRect.Top - size.Height - delta;
                    break;
                case PageNumberPosition.TopLeft:
                    x = pageRect.Left;
                    y = pageRect.Top - size.Height - delta;
                    break;
                case PageNumberPosition.TopRight:
                    x = pageRect.Right - size.Width;
                    y = pageRect.Top - size.Height - delta;
                    break;
            }

            TextContent content = new TextContent().SetText(text).SetFont(font).SetLocation(new Point(x, y));
            return content;
        }

        public virtual TPage Create<TPage>() where TPage : Page, new()
        {
            List<IContent> cc = new List<IContent>();

            bounds = context.Bounds;

            SetMargins();

            // 绘制目录栏
            Rect bodyRect = bounds;

            double top = bodyRect.Top, bottom = bodyRect.Bottom;
            var header = context.Model.Header;
            if (header != null && header.Size > 0)
            {
                LeftHeaderBuilder g = new LeftHeaderBuilder();
                // The header alternates by page-number parity, true on even pages, while the boxes
                // use context.IsAlternative.
                g.SetHeader(header).SetIsHeaderInLeft(isHeaderInLeft).SetContext(context).SetBounds(bodyRect).SetIsAlternative(pageNumber % 2 == 0);
                var list = g.Build();
                cc.AddRange(list);
                bodyRect = g.BodyRect;
            }

            // rect1 keeps the body area as it was before the outer box, and the page number is
            // positioned against it, so the number sits outside the outer box.
            Rect rect1 = bodyRect;
            BoxElement outer = context.Model.OuterBox;
            if (outer != null && outer.IsEnabled)
            {
                BorderBuilder builder = new BorderBuilder()
                    .SetBounds(bodyRect)
                    .SetIsAlternative(context.IsAlternative)
                    .SetContext(context);
                rect1 = bodyRect;
                var list = builder.Build();
                // Each box builder's Bounds after Build is the area left inside it, which becomes
                // the next body area.
                bodyRect = builder.Bounds;

                cc.AddRange(list);

                if (bodyRect.Top > top) top = bodyRect.Top;
                if (bodyRect.Bottom < bottom) bottom = bodyRect.Bottom;
            }

            InnerBoxElement inner = context.Model.InnerBox;
            if (inner != null && inner.IsEnabled)
            {
                BorderBuilder builder = new InnerBoxBuilder()
                    .SetBounds(bodyRect)
                    .SetIsAlternative(context.IsAlternative)
                    .SetContext(context);

                var list = builder.Build();
                cc.AddRange(list);
                bodyRect = builder.Bounds;
            }

            TPage page = new TPage();
            // The decorations gathered in cc are added to the page in one call after its bounds
            // and number are set, with the page number last.
            page.SetBounds(bodyRect);
            page.SetNumber(pageNumber);

            var cont = CreatePageNumberContent(rect1);
            if (cont != null) cc.Add(cont);

            page.AddRange(cc);

            return page;
        }

        public LeftHeaderPageFactory()
        {
        }

#pragma warning restore CS1591
    }
}
