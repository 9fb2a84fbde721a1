/*
 * Lays out a page whose header runs as a vertical strip down the middle of the body, with a box on
 * either side. Apply shrinks the context bounds by the model margin, builds the optional outer box
 * and splits what remains into left, header and right rectangles through GetHeaderRect. It then
 * adds to the page the header border, the outer and inner box contents, the vertical header text
 * and the page number, in that order. The final body, left and right rectangles are kept in
 * PageRect, LeftRect and RightRect for use after Apply.
 */
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    public class MiddlePageLayout : PageLayout
    {
        /// <summary>
        /// Splits bodyRect into three columns: a centred strip of header.Size width with an equal
        /// gap x on each side. The strip is inset by the header margin at top and bottom, while the
        /// side rectangles keep the full height. Example: a 600-wide body with a 100-wide header
        /// gives x = 250, so the strip spans 250 to 350 from the body's left edge and the right
        /// rectangle starts at 350.
        /// </summary>
        protected virtual Rect GetHeaderRect(Rect bodyRect, out Rect leftRect, out Rect rightRect)
        {
            var header = Context.Model.Header;

            var headerSize = header.Size;
            var headerMargin = header.Margin;

            var x = (bodyRect.Width - headerSize) / 2;

            leftRect = new Rect(bodyRect.Location, new Size(x, bodyRect.Height));

            var rect = new Rect(leftRect.Right, bodyRect.Top + headerMargin, headerSize, bodyRect.Height - 2 * headerMargin);

            rightRect = new Rect(rect.Right, bodyRect.Top, x, bodyRect.Height);

            return rect;
        }

        public virtual Rect LeftRect { get; private set; }
        public virtual Rect RightRect { get; private set; }
        public virtual Rect PageRect { get; private set; }

        public override void Apply(Page page)
        {
            var list = new List<IContent>();
            var model = Context.Model;
            var bounds = Context.Bounds;
            SetMargins(model.Margin, ref bounds);

            var outerBox = model.OuterBox;
            var innerBox = model.InnerBox;


            if (outerBox.IsEnabled)
            {
                var builder = new BoxBuilder()
						.SetContext(Context)
						.SetBounds(bounds)
						.SetBorder(outerBox)
						.SetIsAlternative(Context.IsAlternative);

                list.AddRange(builder.Build());
                // Later steps work inside the box's inner bounds, so the header split and the page
                // number use the space left inside the outer border.
                bounds = builder.Bounds;
            }

            Rect left;
            Rect right;

            var headerRect = GetHeaderRect(bounds, out left, out right);

            //rectangle of bounding box
            if (headerRect.Width > 0)
            {
                var borderBuilder = new BorderBuilder()
						.SetContext(Context)
						.SetBorder(model.Header.Border)
						.SetIsAlternative(Context.IsAlternative)
						.SetBounds(headerRect);
                var contents = borderBuilder.Build();
                // The header border goes straight onto the page, so it is added before the outer
                // and inner box contents collected in list.
                page.AddRange(contents);

                // The header text built near the end of Apply is laid out inside the border's
                // inner bounds, not the raw strip.
                headerRect = borderBuilder.Bounds;
            }

            if (innerBox.IsEnabled)
            {
                if (innerBox.Margin > 0)
                {
                    left.Inflate(-innerBox.Margin, -innerBox.Margin);
                    right.Inflate(-innerBox.Margin, -innerBox.Margin);
                }

                // The left box is built with IsAlternative false and the right one with true, so
                // the two sides can show different border variants.
                var innerBuilder = new BoxBuilder()
						.SetContext(Context)
						.SetBounds(left)
						.SetBorder(innerBox)
						.SetIsAlternative(false);
                list.AddRange(innerBuilder.Build());
                left = innerBuilder.Bounds;

                innerBuilder = new BoxBuilder()
						.SetContext(Context)
						.SetBounds(right)
						.SetBorder(innerBox)
						.SetIsAlternative(true);
                list.AddRange(innerBuilder.Build());
                right = innerBuilder.Bounds;
            }

            if (list.Count > 0)
            {
                page.AddRange(list);
            }

            if (headerRect.Width > 0)
            {
                var contents = new VerticalHeaderBuilder()
						.SetContext(Context)
						.SetHeader(Context.Model.Header)
						.SetBounds(headerRect)
						.SetTextVertical(true)
						.SetPageNumber(page.Number)
						.Build();
                if (contents.Count > 0)
                {
                    page.AddRange(contents);
                }
            }

            var content = BuildPageNumber(bounds, page.Number);
            if(content != null)
            {
                page.Add(content);
            }

            // These rectangles are the areas left after all borders and stay unset until Apply has
            // run.
            PageRect = bounds;
            LeftRect = left;
            RightRect = right;
        }
    }
}
