/*
 * Lays out a page with horizontal header and footer strips across the top and bottom of the body.
 * Apply applies the model margin, cuts the header and then the footer out of the remaining
 * rectangle and draws each with its border and a HorizontalHeaderBuilder. It then draws the
 * optional outer and inner boxes around what is left. The innermost rectangle becomes the page's
 * bounds, while the page number is placed relative to bodyRect.
 */
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    public class TopOrBottomPageLayout : PageLayout
    {
        protected bool isTextVertical;

        public virtual TopOrBottomPageLayout SetTextVertical(bool isTextVertical)
        {
            this.isTextVertical = isTextVertical;
            return this;
        }

        public override void Apply(Page page)
        {
            var isAlternative = Context.IsAlternative;
            var model = Context.Model;
            var bounds = Context.Bounds;
            SetMargins(model.Margin, ref bounds);
            var outerBox = model.OuterBox;

            // bodyRect starts as the full area inside the margins, header and footer included, and
            // changes only in the inner-box branch below.
            var bodyRect = bounds;
            var outerRect = bounds;

            var header = model.Header;
            if (header.Size > 0)
            {
                var rect = GetHeaderRect(ref outerRect);

                var borderBuilder = new BorderBuilder()
                        .SetContext(Context)
                        .SetBorder(header.Border)
                        .SetIsAlternative(isAlternative)
                        .SetBounds(rect);

                var contents = borderBuilder
                        .Build();
                // The header text is laid out in the border's inner bounds, not the raw strip.
                page.AddRange(contents);
                rect = borderBuilder.Bounds;
                var contents2 = new HorizontalHeaderBuilder()
                        .SetContext(Context)
                        .SetHeader(header)
                        .SetBounds(rect)
                        .SetTextVertical(isTextVertical)
                        .SetPageNumber(page.Number)
                        .Build();
                page.AddRange(contents2);
            }

            var footer = model.Footer;
            if (footer.Size > 0)
            {
                var rect = GetFooterRect(ref outerRect);

                var borderBuilder = new BorderBuilder()
                        .SetContext(Context)
                        .SetBorder(footer.Border)
                        .SetIsAlternative(isAlternative)
                        .SetBounds(rect);

                var contents = borderBuilder.Build();
                page.AddRange(contents);
                rect = borderBuilder.Bounds;

                var contents2 = new HorizontalHeaderBuilder()
                        .SetContext(Context)
                        .SetHeader(footer)
                        .SetBounds(rect)
                        .SetTextVertical(isTextVertical)
                        .SetPageNumber(page.Number)
                        .Build();
                page.AddRange(contents2);
            }

            if (outerBox.IsEnabled)
            {
                var border = new BoxBuilder()
						.SetContext(Context)
						.SetBounds(outerRect)
						.SetBorder(outerBox)
						.SetIsAlternative(isAlternative);
                var contents = border.Build();
                page.AddRange(contents);
                outerRect = border.Bounds;
            }

            var innerBox = model.InnerBox;
            if (innerBox.IsEnabled)
            {
                // The inner box is inset from the outer box, or from the area left by header and
                // footer, by its margin.
                if (innerBox.Margin > 0)
                {
                    outerRect.Inflate(-innerBox.Margin, -innerBox.Margin);
                }

                var border = new BoxBuilder()
						.SetContext(Context)
						.SetBounds(outerRect)
						.SetBorder(innerBox)
						.SetIsAlternative(isAlternative);
                var contents = border.Build();
                page.AddRange(contents);
                // Without an outer box, the page number is placed against the inner box's outer
                // edge instead of the full area.
                if (outerBox.IsEnabled == false)
                {
                    bodyRect = outerRect;
                }
                outerRect = border.Bounds;
            }

            var pageNumber = BuildPageNumber(bodyRect, page.Number);
            if(pageNumber != null)
            {
                page.Add(pageNumber);
            }
            // The page's content bounds are the innermost rectangle left after all borders.
            page.SetBounds(outerRect);
        }

        /// <summary>
        /// Takes a full-width strip of header.Size from the top and moves the body down by the size
        /// plus the margin, so the margin separates header and body. Example: a body at top 0 with
        /// height 800, size 40 and margin 10 gives a header from 0 to 40 and a body from 50 to 800.
        /// </summary>
        protected virtual Rect GetHeaderRect(ref Rect bodyRect)
        {
            var header = Context.Model.Header;

            var headerSize = header.Size;
            var headerMargin = header.Margin;
            var headerTotalSize = headerSize + headerMargin;

            var rect = new Rect(bodyRect.X, bodyRect.Top, bodyRect.Width, headerSize);

            //shift the body rect
            bodyRect.Offset(0, headerTotalSize);
            bodyRect.Height -= headerTotalSize;

            return rect;
        }

        /// <summary>
        /// Takes footer.Size from the bottom, with the margin between it and the body. Example: a
        /// body from 50 to 800 with size 30 and margin 10 gives a footer from 770 to 800 and a body
        /// from 50 to 760.
        /// </summary>
        protected virtual Rect GetFooterRect(ref Rect bodyRect)
        {
            var footer = Context.Model.Footer;

            var headerSize = footer.Size;
            var headerMargin = footer.Margin;
            var headerTotalSize = headerSize + headerMargin;

            var y = bodyRect.Bottom - headerTotalSize;
            var rect = new Rect(bodyRect.X, y + headerMargin, bodyRect.Width, headerSize);

            bodyRect.Height -= headerTotalSize;

            return rect;
        }

    }
}
