/*
 * Turns a border description into a background rectangle and up to four line contents around a
 * rectangle. SetBorder, SetContext and SetBounds must be called before Build. Build reads
 * thicknesses in Init, adds the background over the full bounds, and then draws lines centred on
 * the inset edges. It leaves Bounds shrunk to the area inside the lines. The alternative flag
 * mirrors the left and right sides.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class BorderBuilder
    {
        /// <summary>
        /// Supplies the four side lines and their thicknesses. The background instead comes from
        /// GetElement, which reads the context.
        /// </summary>
        protected BorderElement element;
        protected List<IContent> contents;
        protected DocumentBuilderContext context;
        protected Rect bounds;
        /// <summary>
        /// Thicknesses of the enabled sides and their halves. The half-offsets let each stroke be
        /// centred on its edge.
        /// </summary>
        protected double left, right, top, bottom, leftOffset, rightOffset, topOffset, bottomOffset;
        protected bool isAlternative;

        /// <summary>
        /// Creates a new contents list, so Build must start with this call.
        /// </summary>
        protected virtual void Init()
        {
            this.contents = new List<IContent>();
            var lineElement = element.Left;
            if (lineElement.IsEnabled)
                left = lineElement.Thickness;
            lineElement = element.Right;
            if (lineElement.IsEnabled)
                right = lineElement.Thickness;
            lineElement = element.Top;
            if (lineElement.IsEnabled)
                top = lineElement.Thickness;
            lineElement = element.Bottom;
            if (lineElement.IsEnabled)
                bottom = lineElement.Thickness;
            // With the alternative flag, the left and right thicknesses are swapped. CreateBorders
            // swaps the line elements the same way, so each side's thickness and style stay
            // paired.
            if(isAlternative)
            {
                var temp = left;
                left = right;
                right = temp;
            }
            leftOffset = left / 2;
            topOffset = top / 2;
            bottomOffset = bottom / 2;
            rightOffset = right / 2;
        }

        public virtual BorderBuilder SetBorder(BorderElement element)
        {
            this.element = element;
            return this;
        }

        /// <summary>
        /// Runs before CreateBorders, so the background covers the bounds before they are inset.
        /// </summary>
        protected virtual void FillBackground()
        {
            var element = GetElement();
            if (element.HasBackground)
            {
                var content = new RectContent()
                    .SetBounds(bounds)
                    .SetBackground(element.Background);
                contents.Add(content);
            }
        }

        /// <summary>
        /// Overridable source of the background; this class uses the outer box of the context
        /// model.
        /// </summary>
        protected virtual BorderElement GetElement()
        {
            return context.Model.OuterBox;
        }

        public virtual BorderBuilder SetContext(DocumentBuilderContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            this.context = context;
            return this;
        }

        public virtual BorderBuilder SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual BorderBuilder SetIsAlternative(bool isAlternative)
        {
            this.isAlternative = isAlternative;
            return this;
        }

        public virtual Rect Bounds
        {
            get
            {
                return bounds;
            }
        }

        /// <summary>
        /// 创建左边栏
        /// </summary>
        protected virtual LineContent CreateLeftBorder(LineElement lineElement)
        {
            if(left >= 0 && lineElement.IsEnabled)
            {
                var p1 = new Point(bounds.X, bounds.Top - topOffset);
                var p2 = new Point(bounds.X, bounds.Bottom +  bottomOffset);
                return new LineContent()
                    .SetElement(lineElement)
                    .SetX1(p1)
                    .SetX2(p2);
            }
            return null;
        }

        /// <summary>
        /// 创建右边栏
        /// </summary>
        protected virtual LineContent CreateRightBorder(LineElement lineElement)
        {
            if (right >= 0 && lineElement.IsEnabled)
            {
                var p1 = new Point(bounds.Right, bounds.Top - topOffset);
                var p2 = new Point(bounds.Right, bounds.Bottom + bottomOffset);
                return new LineContent()
                    .SetElement(lineElement)
                    .SetX1(p1)
                    .SetX2(p2);
            }
            return null;
        }

        protected virtual void CreateBorders()
        {
            var lineElement = (LineElement)null;
            // The first inset by half thicknesses puts each edge on the centre line of its stroke.
            // For example, X 0 with a left thickness of 2 moves to 1, so the stroke covers 0 to 2.
            bounds.X += leftOffset;
            bounds.Y += topOffset;
            bounds.Width -= (leftOffset + rightOffset);
            bounds.Height -= (topOffset + bottomOffset);
            LineContent content = null;
            var left = element.Left;
            var right = element.Right;
            if(isAlternative)
            {
                var temp = left;
                left = right;
                right = temp;
            }
            // The left and right lines run from top − topOffset to bottom + bottomOffset, so they
            // cover the corners where they meet the top and bottom lines.
            content = CreateLeftBorder(left);
            if(content != null)
            {
                contents.Add(content);
            }
            content = CreateRightBorder(right);
            if(content != null)
            {
                contents.Add(content);
            }
            lineElement = element.Top;
            // The top line is drawn only when its thickness from Init is positive. It spans the
            // outer width, from X − leftOffset to Right + rightOffset.
            if(top > 0)
            {
                var p1 = new Point(bounds.X - leftOffset, bounds.Top);
                var p2 = new Point(bounds.Right + rightOffset, bounds.Top);
                content = new LineContent()
                    .SetX1(p2)
                    .SetX2(p1)
                    .SetElement(lineElement);
                contents.Add(content);
            }
            lineElement = element.Bottom;
            if (bottom > 0)
            {
                var p1 = new Point(bounds.X - leftOffset, bounds.Bottom);
                var p2 = new Point(bounds.Right + rightOffset, bounds.Bottom);
                content = new LineContent()
                    .SetX1(p1)
                    .SetX2(p2)
                    .SetElement(lineElement);
                contents.Add(content);
            }
            // The second half inset moves the bounds to the inner edge of the strokes; in the
            // example above, X 1 becomes 2. Bounds then reports the free interior.
            bounds.X += leftOffset;
            bounds.Y += topOffset;
            bounds.Width -= (leftOffset + rightOffset);
            bounds.Height -= (topOffset + bottomOffset);
        }
        /// <summary>
        /// Init must precede FillBackground, which writes into the list Init creates. Any later
        /// border line contents are added after the background.
        /// </summary>
        public virtual IList<IContent> Build()
        {
            Init();
            FillBackground();
            CreateBorders();
            return contents;
        }
    }
}
