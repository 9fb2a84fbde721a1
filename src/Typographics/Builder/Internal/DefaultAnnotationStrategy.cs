/*
 * Places a member's annotation text in a cell-sized rectangle beside its node, or below it in
 * landscape, and adds the result to the node's page. The text is the member's own annotation, or
 * the spouses' names when that option is on. Orientation and direction come from the setters,
 * which must be called before Execute.
 */
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using System;
using LorneTro.Models;
using LorneTro.Typographics.Models;
using System.Linq;
using System.Windows;

namespace LorneTro.Typographics.Builder.Internal
{
	public class DefaultAnnotationStrategy : IAnnotationStrategy
	{
		private readonly OutlineElement element;
		private bool isLandscape;
		private bool isRightToLeft;

		public DefaultAnnotationStrategy(OutlineElement element)
		{
			this.element = element;
		}

		public void Execute(Node node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var annotationElement = this.element.Annotation;
			if (!annotationElement.IsEnabled)
			{
				return;
			}
			var member = node.Member;
			string annotation = member.Annotation;
			// Spouses are listed in Ordinal order and joined with "、". If the member has no
			// spouses, the member's own annotation is kept.
			if (annotationElement.ReplaceWithSpouses)
            {
				var spousesOfPuMing = member.Spouses
					.OrderBy(x => x.Ordinal)
					.Select(x => x.PuMing)
					.ToArray();
				if (spousesOfPuMing.Length > 0)
					annotation = String.Join("、", spousesOfPuMing);
            }
			// An empty result, either way, means nothing is added to the page.
			if (String.IsNullOrEmpty(annotation))
			{
				return;
			}
			var contentBuilder = new MultilineTextContentBuilder();
			try
			{
				double left, top, width, height;
				double distance = 0;
				var line = this.element.Line;
				if (line.IsEnabled)
				{
					distance = line.Thickness;
				}
				// In portrait the annotation takes one cell-wide column against the node's outer
				// edge. With right-to-left layout that column is on the node's left, otherwise on
				// its right.
				if (!isLandscape)
				{
					if (isRightToLeft)
                    {
						width = node.CellBounds.Width;
						left = node.Bounds.Left - width;
					}
					else
					{
						left = node.Bounds.Right;
						width = node.CellBounds.Width;
					}
					// Half the line thickness is added at the top and the full thickness is taken
					// off the height, so the text stays inside the strokes. For example, thickness
					// 2 on a cell at top 100 with height 300 gives top 101 and height 298.
					top = node.CellBounds.Top + distance / 2;
					height = node.CellBounds.Height - distance;
				}
				else
				{
					// In landscape the annotation sits directly under the node and uses the whole
					// cell size.
					left = node.CellBounds.Left;
					top = node.Bounds.Bottom;
					width = node.CellBounds.Width;
					height = node.CellBounds.Height;
				}
				var contentBounds = new Rect(left, top, width, height);
				// Text runs vertically in portrait and horizontally in landscape, following the
				// same orientation flag as the placement above.
				var contents = contentBuilder.SetText(annotation)
					.SetBounds(contentBounds)
					.SetFont(annotationElement.Font)
					.SetLineSpacing(annotationElement.LineSpacing)
					.SetAlignment(annotationElement.Alignment)
					.SetDirectionVertical(!isLandscape)
					.SetRightToLeft(isRightToLeft)
					.Build();
				node.Page.Add(contents);
			}
			catch (Exception)
			{
			}
		}

		public IAnnotationStrategy SetLandscape(bool isLandscape)
		{
			this.isLandscape = isLandscape;
			return this;
		}

        public IAnnotationStrategy SetRightToLeft(bool isRightToLeft)
        {
			this.isRightToLeft = isRightToLeft;
			return this;
        }
    }       
}
