/*
 * Walks a typographic element tree depth-first by double dispatch: a Visit overload calls Accept
 * on the node's sub-elements, and an element's Accept calls back the Visit overload for its own
 * type. The root overload takes a TypographicElement and descends through the margin, boxes,
 * header, footer, reference table, outline, details and watermark in a fixed order. Overloads with
 * empty bodies end the descent at that node. A subclass can override one overload to act on one
 * element type and call the base overload to keep walking its children.
 */
namespace LorneTro.Typographics.Elements
{
	public class TypographicVisitor : ITypographicVisitor
	{
		/// <summary>
		/// Sub-elements are visited in the listed order, so a subclass that collects or renders
		/// during the walk sees the margin first and the watermark last.
		/// </summary>
		public virtual void Visit(TypographicElement model)
		{
			model.Margin.Accept(this);
			model.OuterBox.Accept(this);
			model.InnerBox.Accept(this);
			model.Header.Accept(this);
			model.Footer.Accept(this);
			model.ReferenceTable.Accept(this);
			model.Outline.Accept(this);
			model.Details.Accept(this);
			model.Watermark.Accept(this);
		}

		/// <summary>
		/// Visits the sides in left, top, right, bottom order. Visit(InnerBoxElement) has its own
		/// empty body and does not walk these sides.
		/// </summary>
		public virtual void Visit(BorderElement element)
		{
			element.Left.Accept(this);
			element.Top.Accept(this);
			element.Right.Accept(this);
			element.Bottom.Accept(this);
		}

		public virtual void Visit(InnerBoxElement element)
		{
		}

		public virtual void Visit(TitleElement element)
		{
			element.Line.Accept(this);
			element.Font.Accept(this);
		}

		public virtual void Visit(HeaderElement element)
		{
			element.Border.Accept(this);
			// Columns are visited after the header border, in the collection's enumeration order.
			foreach (HeaderColumnElement element2 in element.Columns)
			{
				element2.Accept(this);
			}
		}

		public virtual void Visit(HeaderColumnElement element)
		{
			element.Content.Accept(this);
			element.AlternativeContent.Accept(this);
		}

		public virtual void Visit(HeaderContentElement element)
		{
			element.Font.Accept(this);
			element.Border.Accept(this);
			element.Glyph.Accept(this);
		}

		public virtual void Visit(OutlineElement element)
		{
			element.Line.Accept(this);
			element.Title.Accept(this);
			element.Level.Accept(this);
			element.Father.Accept(this);
			element.Name.Accept(this);
			element.Annotation.Accept(this);
			element.Pendant.Accept(this);
		}

		public virtual void Visit(DetailsElement element)
		{
			element.Title.Accept(this);
			element.Level.Accept(this);
			element.Father.Accept(this);
			element.Name.Accept(this);
			element.Body.Accept(this);
			element.Cell.Accept(this);
			element.Pendant.Accept(this);
			element.FemalePendant.Accept(this);
		}

		public virtual void Visit(WatermarkElement element)
		{
			element.Content.Accept(this);
			element.AlternativeContent.Accept(this);
		}

		public virtual void Visit(AnnotationElement element) => element.Font.Accept(this);

		public virtual void Visit(BodyElement element)
		{
			element.Font.Accept(this);
			element.Spouse.Accept(this);
			element.Children.Accept(this);
			element.Village.Accept(this);
		}

		public virtual void Visit(SpouseElement element)
		{
			element.Font.Accept(this);
			element.Spouseship.Accept(this);
		}

		public virtual void Visit(SpouseshipElement element) => element.Font.Accept(this);

		public virtual void Visit(ChildrenElement element)
		{
			element.Font.Accept(this);
			element.Index.Accept(this);
			element.FemaleFont.Accept(this);
		}

		public virtual void Visit(NameElement element)
		{
			element.Font.Accept(this);
			element.FemaleFont.Accept(this);
			element.Index.Accept(this);
			element.NextIndex.Accept(this);
			element.Line.Accept(this);
			element.Hang.Accept(this);
			element.PrevIndex.Accept(this);
		}

		public virtual void Visit(HangElement element) => element.Font.Accept(this);

		public virtual void Visit(LevelElement element)
		{
			element.Font.Accept(this);
			element.Line.Accept(this);
			element.Name.Accept(this);
			element.Box.Accept(this);
		}

		public virtual void Visit(LevelNameElement element)
		{
			element.Font.Accept(this);
			element.Line.Accept(this);
		}

		public virtual void Visit(PageNumberElement element) => element.Font.Accept(this);

		public virtual void Visit(MarginElement element)
		{
		}

		public virtual void Visit(PendantElement element)
		{
		}

		/// <summary>
		/// Lines are reached from many parents, and the walk stops here at each one.
		/// </summary>
		public virtual void Visit(LineElement element)
		{
		}

		public virtual void Visit(ReferenceTableElement element)
		{
			element.Title.Accept(this);
			element.Level.Accept(this);
			element.Name.Accept(this);
		}

		/// <summary>
		/// IndexElement's Accept dispatches here, and the empty body ends the descent unless a
		/// subclass acts on index marks.
		/// </summary>
		public virtual void Visit(IndexElement element)
		{
		}

		public virtual void Visit(ContentElement element) => element.Font.Accept(this);

		/// <summary>
		/// An override here is reached through the Font and FemaleFont properties of many parents.
		/// IndexElement is a FontElement, but its own Accept sends it to Visit(IndexElement)
		/// instead.
		/// </summary>
		public virtual void Visit(FontElement element)
		{
		}

		public virtual void Visit(FatherElement element)
		{
			element.Font.Accept(this);
			element.Line.Accept(this);
			element.Index.Accept(this);
		}

		public virtual void Visit(ReferenceTitleElement element) => element.Font.Accept(this);

		public virtual void Visit(ReferenceLevelElement element)
		{
			element.Font.Accept(this);
			element.Name.Accept(this);
		}

		public virtual void Visit(ReferenceNameElement element)
		{
			element.Font.Accept(this);
			element.DetailsIndex.Accept(this);
			element.OutlineIndex.Accept(this);
		}

		public virtual void Visit(LevelBoxElement element)
		{
			element.Border.Accept(this);
			element.Outter.Accept(this);
		}

		public virtual void Visit(SecondaryLevelElement element)
		{
		}

		public virtual void Visit(TabularCellElement element) => element.Line.Accept(this);

		public virtual void Visit(ReferenceLevelNameElement element) => element.Font.Accept(this);

		public virtual void Visit(GlyphElement element)
		{
		}

		public virtual void Visit(BranchElement element)
		{
			element.Font.Accept(this);
			element.Line.Accept(this);
		}

		public virtual void Visit(VillageElement element) => element.Font.Accept(this);
	}
}
