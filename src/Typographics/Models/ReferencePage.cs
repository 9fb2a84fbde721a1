/*
 * A page whose reference rows share column widths. Before drawing, it measures every
 * ReferenceNameContent, keeps the widest outline and details sizes, and pushes both to each row so
 * the numbers line up.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
    public class ReferencePage : Page
    {
        double outlineIndexWidth;
        double detailsIndexWidth;

        protected virtual void CalculateIndexSize()
        {
            List<ReferenceNameContent> contents = new List<ReferenceNameContent>();
            foreach (var content in Contents)
            {
                if (content is ReferenceNameContent)
                {
                    var refName = content as ReferenceNameContent;

                    var width = refName.GetOutlineRefSize();
                    // The widths are fields that are never reset, so across repeated renders they
                    // hold the largest value seen so far.
                    if (this.outlineIndexWidth < width)
                    {
                        this.outlineIndexWidth = width;
                    }

                    width = refName.GetDetailsRefSize();
                    if (this.detailsIndexWidth < width)
                    {
                        this.detailsIndexWidth = width;
                    }

                    contents.Add(refName);
                }
            }
            contents.ForEach(x => x.SetSize(outlineIndexWidth, detailsIndexWidth));
        }

        public override void Render(DrawingContext drawingContext)
        {
            // Only the DrawingContext path recalculates; the inherited IContentRenderer overload
            // renders with whatever widths were set last.
            CalculateIndexSize();
            base.Render(drawingContext);
        }
    }
}
