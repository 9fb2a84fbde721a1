/*
 * Draws one row of a reference list. A name sits at the left of the bounds, vertically centered.
 * Up to two reference numbers, an outline index and a details index, sit in right-aligned columns,
 * each optionally prefixed by its IndexElement glyph. The measuring methods report how wide each
 * number would be. A page collects the widest values and hands them back through SetSize, and
 * Render uses those widths so the columns line up across rows. indexOptions picks which columns
 * are drawn, and the hide flags suppress a column even when it is selected.
 */
using System;
using System.Windows;
using System.Windows.Media;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class ReferenceNameContent : Content
    {

        #region Backing members
        protected ReferenceIndexOptions indexOptions;

        protected Rect bounds;
        protected string text;

        protected ReferenceNameElement element;
        /// <summary>
        /// Scales the gap placed before the outline column in Both mode; the gap is half the
        /// outline font size times this value.
        /// </summary>
        protected double indexSpacing = 1;

        protected string outlineRef;
        protected string detailsRef;

        protected bool hideOutlineIndex;
        protected bool hideDetailsIndex;

        /// <summary>
        /// Column widths set through SetSize, which ReferencePage fills with the widest measured
        /// values on the page. They stay 0 until set.
        /// </summary>
        protected double outlineRefSize;
        protected double detailsRefSize;

        #endregion

        public virtual ReferenceNameElement Element { get => element; }
        public virtual string Text { get => text; }
        public virtual string OutlineRef { get => outlineRef; }
        public virtual string DetailsRef { get => detailsRef; }

        public virtual ReferenceIndexOptions Options => indexOptions;

        public virtual Rect Bounds => bounds;

        public virtual ReferenceNameContent SetText(string text)
        {
            this.text = text;
            return this;
        }

        public virtual ReferenceNameContent SetElement(ReferenceNameElement element)
        {
            this.element = element;
            return this;
        }
        public virtual ReferenceNameContent SetIndexOptions(ReferenceIndexOptions indexOptions)
        {
            this.indexOptions = indexOptions;
            return this;
        }

        public virtual ReferenceNameContent SetIndexSpacing(double indexSpacing)
        {
            this.indexSpacing = indexSpacing;
            return this;
        }

        public virtual ReferenceNameContent SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        /// <summary>
        /// Stores the number as its decimal string. Without a call, the reference stays null and
        /// measuring and rendering treat it as absent.
        /// </summary>
        public virtual ReferenceNameContent SetOutlineRef(int number)
        {
            outlineRef = number.ToString();
            return this;
        }

        public virtual ReferenceNameContent SetDetailsRef(int number)
        {
            detailsRef = number.ToString();
            return this;
        }

        public virtual ReferenceNameContent SetHideOutlineIndex(bool hideOutlineIndex)
        {
            this.hideOutlineIndex = hideOutlineIndex;
            return this;
        }

        public virtual ReferenceNameContent SetHideDetailsIndex(bool hideDetailsIndex)
        {
            this.hideDetailsIndex = hideDetailsIndex;
            return this;
        }

        public virtual ReferenceNameContent SetSize(double outlineRefSize, double detailsRefSize)
        {
            this.outlineRefSize = outlineRefSize;
            this.detailsRefSize = detailsRefSize;
            return this;
        }

        /// <summary>
        /// Returns 0 for an absent reference. Otherwise it returns the width of the glyph plus the
        /// number, measured in the OutlineIndex font. The element must be set, because its
        /// OutlineIndex is read.
        /// </summary>
        public virtual double GetOutlineRefSize()
        {
            if (String.IsNullOrEmpty(outlineRef))
            {
                return 0;
            }

            var indexElement = this.element.OutlineIndex;

            string s = outlineRef;
            if (indexElement.Glyph.HasValue)
            {
                s = indexElement.Glyph.ToString() + s;
            }

            var size = TextRenderer.Measure(s, indexElement, false);

            return size.Width;
        }

        public virtual double GetDetailsRefSize()
        {
            if (String.IsNullOrEmpty(detailsRef))
            {
                return 0;
            }

            var indexElement = this.element.DetailsIndex;

            string s = detailsRef;
            if (indexElement.Glyph.HasValue)
            {
                s = indexElement.Glyph.ToString() + s;
            }

            var size = TextRenderer.Measure(s, indexElement, false);

            return size.Width;
        }



        public virtual double IndexSpacing { get => indexSpacing; }


        public override void Render(IContentRenderer renderer)
        {
            renderer.Render(this);
        }


        public override void Render(DrawingContext drawingContext)
        {
            // Places the name at bounds.X and centers it vertically: bounds height 30 and text
            // height 14 give Y = bounds.Y + 8.
            var font = element.Font;
            var textSize = TextRenderer.Measure(text, font, false);
            var location = new Point(bounds.X, bounds.Y + (bounds.Height - textSize.Height) / 2);
            TextRenderer.Render(drawingContext, text, font, location, false);

            Rect rect;
            // There is no default branch, so any other option draws only the name.
            switch (indexOptions)
            {
                case ReferenceIndexOptions.Both:
                    // The details column is the right-most strip of width detailsRefSize, for
                    // example X 180 for bounds Right 200 and width 20.
                    rect = new Rect(bounds.Right - detailsRefSize, bounds.Top, detailsRefSize, bounds.Height);
                    if (!hideDetailsIndex && !String.IsNullOrEmpty(detailsRef))
                    {
                        DrawGlyph(drawingContext, detailsRef, this.element.DetailsIndex, ref rect);
                    }

                    // A hidden outline skips this step entirely. A hidden or absent details index
                    // still leaves its column space empty.
                    if (!hideOutlineIndex)
                    {
                        // The outline column sits left of whatever rect now holds: the details
                        // text box after DrawGlyph, or the unused details column. With
                        // outlineRefSize 15, FontSize 10 and spacing 1, w is 20, so a rect at X
                        // 180 moves to X 160 with width 20.
                        var w = outlineRefSize + this.element.OutlineIndex.FontSize * indexSpacing / 2;
                        rect.Offset(-w, 0);
                        rect.Width = w;
                        if (!String.IsNullOrEmpty(outlineRef))
                        {
                            DrawGlyph(drawingContext, outlineRef, this.element.OutlineIndex, ref rect);
                        }
                    }

                    break;
                case ReferenceIndexOptions.Details:
                    if (!hideDetailsIndex && !String.IsNullOrEmpty(detailsRef))
                    {
                        rect = new Rect(bounds.Right - detailsRefSize, bounds.Top, detailsRefSize, bounds.Height);
                        DrawGlyph(drawingContext, detailsRef, this.element.DetailsIndex, ref rect);
                    }
                    break;
                case ReferenceIndexOptions.Outline:
                    if (!hideOutlineIndex && !String.IsNullOrEmpty(outlineRef))
                    {
                        rect = new Rect(bounds.Right - outlineRefSize, bounds.Top, outlineRefSize, bounds.Height);
                        DrawGlyph(drawingContext, outlineRef, this.element.OutlineIndex, ref rect);
                    }
                    break;
            }


        }


        /// <summary>
        /// Draws left-aligned at rect.X and vertically centered in rect. It then replaces rect with
        /// the box of the drawn text, so the caller can place the next column against it.
        /// </summary>
        protected virtual void DrawGlyph(DrawingContext drawingContext, string text, IndexElement indexElement, ref Rect rect)
        {
            if (indexElement.Glyph.HasValue)
            {
                text = indexElement.Glyph.ToString() + text;
            }

            var font = indexElement;
            var textSize = TextRenderer.Measure(text, indexElement, false);
            var location = new Point(rect.X, rect.Y + (rect.Height - textSize.Height) / 2);
            TextRenderer.Render(drawingContext, text, font, location, false);

            rect = new Rect(location, textSize);
        }

        public override void Offset(double xOffset, double yOffset)
        {
            bounds.Offset(xOffset, yOffset);
        }

    }
}
