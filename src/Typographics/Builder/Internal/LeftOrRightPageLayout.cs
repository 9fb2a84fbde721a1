/*
 * Builds a page whose header runs as a band down the left or right side. Apply chooses the side
 * from the model's IsLeftOpen, flipped on even pages of a double-sided model. It then cuts the
 * page margins and splits the band from the body with GetHeaderRect. Finally it adds the header
 * border, the header columns from VerticalHeaderBuilder, the optional outer and inner boxes and
 * the page number to the page. The overridden BuildPageNumber reads the side and band that Apply
 * stores in fields, so it depends on Apply having set them first.
 */
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using System.Collections.Generic;
using System.Windows;

namespace LorneTro.Typographics.Builder.Internal
{
    public class LeftOrRightPageLayout: PageLayout
    {
        /// <summary>
        /// Set by Apply for each page and read afterwards by GetHeaderRect and BuildPageNumber.
        /// </summary>
        protected bool isHeaderInLeft;
        /// <summary>
        /// Passed to VerticalHeaderBuilder as the default text direction of the header columns.
        /// </summary>
        protected bool isTextVertical;
        /// <summary>
        /// The header band as cut by GetHeaderRect, before the header border builder adjusts it.
        /// The page number centres on this rectangle.
        /// </summary>
        protected Rect headerRect;

        public virtual LeftOrRightPageLayout SetTextVertical(bool isTextVertical)
        {
            this.isTextVertical = isTextVertical;
            return this;
        }

        /// <summary>
        /// Places the number the same way as the base method, except for the left and right
        /// positions. When the side named by the position is the side where the header band sits,
        /// the number is centred below or above the band instead of at the box corner.
        /// </summary>
        protected override IContent BuildPageNumber(Rect rect, int pageNumber)
        {
            PageNumberElement pageNumberElement = this.Context.Model.PageNumber;

            if (pageNumberElement == null || !pageNumberElement.IsEnabled)
            {
                return null;
            }

            string format = pageNumberElement.Format;
            if (!string.IsNullOrEmpty(format))
            {
                format = string.Format(format, pageNumber);
            }
            else
            {
                format = pageNumber.ToString();
            }

            FontElement font = pageNumberElement.Font;
            Size size = TextRenderer.Measure(format, font, false);
            double y = 0.0;
            if (pageNumberElement.LineSpacing > 1.0)
            {
                y = size.Height * (pageNumberElement.LineSpacing - 1.0) / 2.0;
            }
            // Left and right are swapped on alternative pages before the header-side test. The
            // swapped side therefore decides whether the band or the box corner is used.
            PageNumberPosition enum3 = pageNumberElement.Position;
            if (Context.IsAlternative)
            {
                if (enum3 == PageNumberPosition.BottomLeft)
                {
                    enum3 = PageNumberPosition.BottomRight;
                }
                else if (enum3 == PageNumberPosition.BottomRight)
                {
                    enum3 = PageNumberPosition.BottomLeft;
                }
                else if (enum3 == PageNumberPosition.TopRight)
                {
                    enum3 = PageNumberPosition.TopLeft;
                }
                else if (enum3 == PageNumberPosition.TopLeft)
                {
                    enum3 = PageNumberPosition.TopRight;
                }
            }

            Rect rectangle = rect;
            double left = 0.0;
            double bottom = 0.0;
            switch (enum3)
            {
                case PageNumberPosition.BottomMiddle:
                    left = rectangle.Left + ((rectangle.Width - size.Width) / 2.0);
                    bottom = rectangle.Bottom + y;
                    break;

                case PageNumberPosition.BottomLeft:
                    // Example: for a band from 10 to 40 (width 30) and a number 12 wide, left = 10
                    // + (30 - 12) / 2 = 19.
                    if (isHeaderInLeft)
                    {
                        left = headerRect.Left + ((headerRect.Width - size.Width) / 2.0);
                        bottom = headerRect.Bottom + y;
                    }
                    else
                    {
                        left = rectangle.Left;
                        bottom = rectangle.Bottom + y;
                    }
                    
                    break;

                case PageNumberPosition.BottomRight:
                    if (!isHeaderInLeft)
                    {
                        left = headerRect.Left + ((headerRect.Width - size.Width) / 2.0);
                        bottom = headerRect.Bottom + y;
                    }
                    else
                    {
                        left = rectangle.Right - size.Width;
                        bottom = rectangle.Bottom + y;
                    }
                    
                    break;

                case PageNumberPosition.TopMiddle:
                    left = rectangle.Left + ((rectangle.Width - size.Width) / 2.0);
                    bottom = (rectangle.Top - size.Height) - y;
                    break;

                case PageNumberPosition.TopLeft:
                    if (isHeaderInLeft)
                    {
                        left = headerRect.Left + ((headerRect.Width - size.Width) / 2.0);
                        bottom = (headerRect.Top - size.Height) - y;
                    }
                    else
                    {
                        left = rectangle.Left;
                        bottom = (rectangle.Top - size.Height) - y;
                    }
                    break;

                case PageNumberPosition.TopRight:
                    if (!isHeaderInLeft)
                    {
                        left = headerRect.Left + ((headerRect.Width - size.Width) / 2.0);
                        bottom = (headerRect.Top - size.Height) - y;
                    }
                    else
                    {
                        left = rectangle.Right - size.Width;
                        bottom = (rectangle.Top - size.Height) - y;
                    }
                    
                    break;
            }
            return new TextContent()
                .SetText(format)
                .SetFont(font)
                .SetLocation(new Point(left, bottom));
        }


        public override void Apply(Page page)
        {
            // Single-sided models keep the header on one side. Otherwise even page numbers take
            // the opposite side, so facing pages mirror each other.
            bool isHeaderInLeft = Context.Model.IsLeftOpen;
            if (!Context.Model.IsSingleSided)
            {
                if (page.Number % 2 == 0)
                {
                    isHeaderInLeft = !isHeaderInLeft;
                }
            }
            this.isHeaderInLeft = isHeaderInLeft;


            bool isAlternative = this.Context.IsAlternative;
            TypographicElement model = this.Context.Model;
            Rect bounds = this.Context.Bounds;
            this.SetMargins(model.Margin, ref bounds);
            BoxElement outerBox = model.OuterBox;
            // boxRect keeps the area left after the margins, header band included, as the
            // reference rectangle for the page number.
            Rect boxRect = bounds;
            // GetHeaderRect cuts the header band out of bodyRect, which then holds the body
            // area.
            Rect bodyRect = bounds;
            Rect headerBandRect = this.GetHeaderRect(ref bodyRect);
            // Stored before headerBandRect is replaced by the border builder's Bounds, so the page
            // number uses the band as cut.
            this.headerRect = headerBandRect;

            BorderBuilder headerBuilder = new BorderBuilder()
                .SetContext(this.Context)
                .SetBorder(model.Header.Border)
                .SetIsAlternative(isAlternative)
                .SetBounds(headerBandRect);
            IList<IContent> list = headerBuilder.Build();

            page.AddRange(list);
            // The header columns are laid into the Bounds reported by the border builder, not into
            // the raw band.
            headerBandRect = headerBuilder.Bounds;
            IList<IContent> list2 = new VerticalHeaderBuilder()
                .SetContext(this.Context)
                .SetHeader(model.Header)
                .SetBounds(headerBandRect)
                .SetTextVertical(isTextVertical)
                .SetPageNumber(page.Number)
                .Build();
            page.AddRange(list2);
            if (outerBox.IsEnabled)
            {
                BorderBuilder builder2 = new BoxBuilder()
                    .SetContext(this.Context)
                    .SetBounds(bodyRect)
                    .SetBorder(outerBox)
                    .SetIsAlternative(isAlternative);
                IList<IContent> list3 = builder2.Build();
                page.AddRange(list3);
                bodyRect = builder2.Bounds;
            }

            InnerBoxElement innerBox = model.InnerBox;
            if (innerBox.IsEnabled)
            {
                // The inner box is inset by its margin on all four sides. The inset starts from
                // the body, or from the outer box's reported bounds when the outer box is enabled.
                if (innerBox.Margin > 0.0)
                {
                    bodyRect.Inflate(-innerBox.Margin, -innerBox.Margin);
                }
                BorderBuilder builder3 = new BoxBuilder()
                    .SetContext(this.Context)
                    .SetBounds(bodyRect)
                    .SetBorder(innerBox)
                    .SetIsAlternative(isAlternative);
                IList<IContent> list4 = builder3.Build();
                page.AddRange(list4);
                // Without an outer box, the page number is placed against the inner box's inset
                // rectangle instead of the margin area.
                if (!outerBox.IsEnabled)
                {
                    boxRect = bodyRect;
                }
                bodyRect = builder3.Bounds;
            }
            IContent item = this.BuildPageNumber(boxRect, page.Number);
            if (item != null)
            {
                page.Add(item);
            }
            // The final bodyRect is the body area inside both boxes, and it becomes the bounds
            // for the page text.
            page.SetBounds(bodyRect);
        }

        /// <summary>
        /// Cuts a band of Size width from the left or right of bodyRect and removes Size plus
        /// Margin from the body, so the margin is left as a gap between band and body. Example:
        /// body X=10, Width=200, Size 30, Margin 5. A left band spans 10 to 40 and the body becomes
        /// 45 to 210. A right band spans 180 to 210 and the body becomes 10 to 175.
        /// </summary>
        protected virtual Rect GetHeaderRect(ref Rect bodyRect)
        {
            HeaderElement header = this.Context.Model.Header;
            double size = header.Size;
            double margin = header.Margin;
            Rect rect;
            double headerExtent = size + margin;
            if (this.isHeaderInLeft)
            {
                rect = new Rect(bodyRect.X, bodyRect.Y, size, bodyRect.Height);
                bodyRect.X += headerExtent;
                bodyRect.Width -= headerExtent;
            }
            else
            {
                rect = new Rect(bodyRect.Right - size, bodyRect.Y, size, bodyRect.Height);
                bodyRect.Width -= headerExtent;
            }

            return rect;
        }
    }
}
