/*
 * Base for page layouts. A layout receives the document context through SetContext and then fills
 * a page in Apply. It can use the shared helpers to cut margins from a rectangle and to build a
 * positioned page number text.
 */
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using System.Windows;

namespace LorneTro.Typographics.Builder.Internal
{
    public abstract class PageLayout
    {
        public abstract void Apply(Page page);

        /// <summary>
        /// Must be set before Apply or either helper runs, since both read Model and IsAlternative
        /// from it without checks.
        /// </summary>
        public virtual DocumentBuilderContext Context { get; protected set; }

        public virtual PageLayout SetContext(DocumentBuilderContext context)
        {
            this.Context = context;
            return this;
        }
        /// <summary>
        /// Builds the page number text, or returns null when the model has no page number element
        /// or it is disabled. Format is used as a string.Format pattern with the number as {0}; an
        /// empty format gives the plain number. A LineSpacing above 1 adds half the extra line
        /// height as a gap from the rectangle: a height of 20 and spacing of 1.5 give a gap of 5.
        /// On alternative pages, left and right positions are swapped.
        /// </summary>
        protected virtual IContent BuildPageNumber(Rect rect, int pageNumber)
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
            // Bottom positions put the text below rect.Bottom; top positions make it end above
            // rect.Top. A position not listed here leaves the location at (0, 0).
            switch (enum3)
            {
                case PageNumberPosition.BottomMiddle:
                    left = rectangle.Left + ((rectangle.Width - size.Width) / 2.0);
                    bottom = rectangle.Bottom + y;
                    break;

                case PageNumberPosition.BottomLeft:
                    left = rectangle.Left;
                    bottom = rectangle.Bottom + y;
                    break;

                case PageNumberPosition.BottomRight:
                    left = rectangle.Right - size.Width;
                    bottom = rectangle.Bottom + y;
                    break;

                case PageNumberPosition.TopMiddle:
                    left = rectangle.Left + ((rectangle.Width - size.Width) / 2.0);
                    bottom = (rectangle.Top - size.Height) - y;
                    break;

                case PageNumberPosition.TopLeft:
                    left = rectangle.Left;
                    bottom = (rectangle.Top - size.Height) - y;
                    break;

                case PageNumberPosition.TopRight:
                    left = rectangle.Right - size.Width;
                    bottom = (rectangle.Top - size.Height) - y;
                    break;
            }
            return new TextContent()
                .SetText(format)
                .SetFont(font)
                .SetLocation(new Point(left, bottom));
        }

        /// <summary>
        /// Shrinks rect by the margins, with left and right swapped on alternative pages; margins
        /// of zero or less are ignored. Example: rect 0,0 600x800 with Left 20, Right 30, Top 10
        /// and Bottom 40 on an alternative page gives X 30, Width 550, Y 10, Height 750.
        /// </summary>
        protected virtual void SetMargins(MarginElement margin, ref Rect rect)
        {
            double left = margin.Left;
            double top = margin.Top;
            double right = margin.Right;
            double bottom = margin.Bottom;
            if (this.Context.IsAlternative)
            {
                double num5 = left;
                left = right;
                right = num5;
            }
            if (left > 0.0)
            {
                rect.X += left;
                rect.Width -= left;
            }
            if (right > 0.0)
            {
                rect.Width -= right;
            }
            if (top > 0.0)
            {
                rect.Y += top;
                rect.Height -= top;
            }
            if (bottom > 0.0)
            {
                rect.Height -= bottom;
            }
        }
    }
}
