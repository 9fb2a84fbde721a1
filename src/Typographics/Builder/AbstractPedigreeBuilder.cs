/*
 * Lays out a pedigree outline onto pages as a grid of cells, with subclasses supplying Build,
 * LastPage and AppendPage. In portrait each row is a vertical column of cells placed across the
 * page, and in landscape each row is a horizontal band placed down the page. Each page keeps a
 * cursor: LastCellIndex starts at -1, and each title or level row added through ForwordStep moves
 * it on by one, while IsEnded compares it with Element.Rows. CreatePage builds pages for the
 * model's layout and, on the first page, fixes CellSize and creates the strategies. Decoration
 * passes such as AddFatherLines and AddHeadLines then walk back from LastPage through Previous,
 * and indexNextMapping carries next-page index placeholders from AddNextIndex to AddFatherName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Typographics.Utils;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder
{
    abstract class AbstractPedigreeBuilder : IPageBuilder
    {
		/// <summary>
		/// Holds every page half created by CreatePage; a dual page contributes both of its halves.
		/// </summary>
		private readonly PageCollection pages = new PageCollection();
		/// <summary>
		/// Keyed by member Id. AddNextIndex adds an index with no number yet, and AddFatherName
		/// sets that number once a first child of that member is placed. Dictionary.Add throws
		/// ArgumentException if the same Id is added twice.
		/// </summary>
		protected readonly Dictionary<Int32, AnchorableIndexContent> indexNextMapping = new Dictionary<Int32, AnchorableIndexContent>();

		/// <summary>
		/// These strategies are assigned in Initialize. nodeConnectionStrategy is only assigned
		/// when the name line is enabled with a positive thickness.
		/// </summary>
		protected IAnnotationStrategy annotationStrategy;
		protected INodeConnectionStrategy nodeConnectionStrategy;
		protected IFatherNamingStrategy fatherNamingStrategy;
		protected ILevelBuilderFactory levelBuilderFactory;

		#region Properties
		public abstract IList<Page> Build();
		public abstract Page LastPage { get; internal set; }
		/// <summary>
		/// Called with true by AddLevels and AddSecondaryLevels when the current page has no free
		/// row left.
		/// </summary>
		protected abstract Page AppendPage(Boolean disableAppendLevels = false);

		public virtual IAnnotationStrategy AnnotationStrategy
		{
			get { return annotationStrategy; }
		}

		public virtual INodeConnectionStrategy NodeConnectionStrategy
		{
			get { return nodeConnectionStrategy; }
		}

		public virtual IFatherNamingStrategy FatherNamingStrategy
		{
			get { return fatherNamingStrategy; }
		}

		public virtual ILevelBuilderFactory LevelBuilderFactory
		{
			get { return levelBuilderFactory; }
		}

		/// <summary>
		/// Stays null until SetContext runs; Element, IsRightToLeft and CreatePage all depend on
		/// it.
		/// </summary>
		protected virtual DocumentBuilderContext Context { get; private set; }
		protected virtual PageCollection Pages { get { return pages; } }

		/// <summary>
		/// Computed once from the first page's bounds in CreatePage, so every later page uses the
		/// same cell size.
		/// </summary>
		private Size cellSize;

		/// <summary>
		/// 获取格子大小
		/// </summary>
		public virtual Size CellSize { get { return cellSize; } protected set { cellSize = value; } }
		protected virtual Boolean IsLandscape { get { return Element.IsLandscape; } }
		/// <summary>
		/// A left-opening model lays rows out from the right edge toward the left.
		/// </summary>
		protected virtual Boolean IsRightToLeft { get { return Context.Model.IsLeftOpen; } }
		protected virtual OutlineElement Element { get; private set; }
		#endregion

		/// <summary>
		/// Must run before any layout method, because it sets both Context and the Outline element
		/// that every method reads; it returns the builder so calls can be chained.
		/// </summary>
		public virtual AbstractPedigreeBuilder SetContext(DocumentBuilderContext context)
		{
			if(context == null)
				throw new ArgumentNullException("context");

			Context = context;
			Element = context.Model.Outline;
			return this;
		}

		/// <summary>
		/// Explicit interface members forward to the public virtual ones, so an override also takes
		/// effect through IPageBuilder.
		/// </summary>
		IEnumerable<IPage> IPageBuilder.Build()
		{
			return Build();
		}

		IPageBuilder IPageBuilder.SetContext(DocumentBuilderContext context)
		{
			return SetContext(context);
		}

		/// <summary>
		/// Places the next row, LastCellIndex + 1, as a full-height column in portrait. Example:
		/// cell width 30 and LastCellIndex 2 give rowIndex 3; left-to-right gives X = Left + 90,
		/// and right-to-left with Right 600 gives X = 600 - 4*30 = 480, so row 0 sits at 570..600.
		/// In landscape the row is a full-width band at Top + rowIndex * CellSize.Height.
		/// </summary>
		protected virtual Rect GetTitleRect(Page page)
		{
			var title = Element.Title;
			var position = page.Position;
			var pageBounds = page.Bounds;
			var bounds = new Rect();

			var rowIndex = page.LastCellIndex + 1;

			if(IsLandscape == false)
			{
				bounds.Y = page.Top;
				bounds.Height = page.Height;

				bounds.Width = CellSize.Width;

				if(IsRightToLeft)
				{
					bounds.X = pageBounds.Right - (rowIndex + 1) * CellSize.Width;
				}
				else
				{
					bounds.X = pageBounds.Left + (rowIndex) * CellSize.Width;
				}
			}
			else
			{
				var widthOffset = 0d;

				bounds = new Rect(pageBounds.Left - widthOffset,
					pageBounds.Top + (rowIndex) * CellSize.Height,
					pageBounds.Width + widthOffset, CellSize.Height
					);
			}

			return bounds;
		}

		/// <summary>
		/// Writes the father name into a band of height Father.Size at the top of the node's
		/// column, in portrait only. An empty name adds nothing. For a member's first child (Index
		/// 0), it also links the father's earlier outline page and fills the father's pending
		/// next-page index with this page's number.
		/// </summary>
		protected virtual void AddFatherName(Node node)
		{
			if(IsLandscape == true)
				return;

			var member = node.Member;
			var fatherElement = Element.Father;
			if(fatherElement.Size <= 0d)
				return;

			var fatherSize = fatherElement.Size;
			var nodeRect = node.CellBounds;
			var page = node.Page;
			Rect fatherRect = new Rect(nodeRect.X, page.Top, nodeRect.Width, fatherSize);

			var fatherLine = fatherElement.Line;
			if(fatherLine.IsEnabled == true
				&& fatherLine.Thickness > 0)
			{
				// Takes half the line thickness off the band so the text stays clear of the father
				// line that AddFatherLines draws at Top + Size; size 40 with thickness 2 gives a
				// height of 39.
				fatherRect.Height -= fatherLine.Thickness / 2;
			}

			// Portrait defaults to vertical text, and an explicit Vertical or Horizontal
			// TextOrientation overrides the default.
			var vertical = IsLandscape == false;
			if(fatherElement.TextOrientation == TextOrientation.Vertical)
			{
				vertical = true;
			}
			else if(fatherElement.TextOrientation == TextOrientation.Horizontal)
			{
				vertical = false;
			}

			var father = member.Parent;

			string fatherName = this.fatherNamingStrategy.GetName(node);

			if(String.IsNullOrEmpty(fatherName))
				return;

			var fatherContent = new MultilineTextContentBuilder()
				.SetAlignment(fatherElement.Alignment)
				.SetLineAlignment(fatherElement.LineAlignment)
				.SetFont(fatherElement.Font)
				.SetDirectionVertical(vertical)
				.SetRightToLeft(IsRightToLeft)
				.SetText(fatherName)
				.SetBounds(fatherRect)
				.Build();

			page.Add(fatherContent);

			node.Page.AddDebugBox(fatherContent.Bounds);

			if(father != null)
			{
				AnchorableIndexContent prevFatherIndexContent = null;
				// Only the first child links back to the father's page, so siblings on the same
				// column do not repeat the link.
				if(node.Index == 0)
				{
					var fatherPage = Context.GetOutlinePage(father.Id);
					if(fatherPage != null)
					{
						prevFatherIndexContent = CreateFatherIndex(fatherContent, fatherPage.Number);

						if(prevFatherIndexContent != null)
						{
							page.Add(prevFatherIndexContent);
						}
					}
				}

				// TryGetValue replaces the local with the placeholder registered by AddNextIndex
				// for the father, which now learns the page where his children continue.
				if(node.Index == 0
					&& indexNextMapping.TryGetValue(father.Id, out prevFatherIndexContent) == true)
				{
					prevFatherIndexContent.SetNumber(page.Number);
				}
			}
		}

		/// <summary>
		/// Builds the father's page index (optional glyph + page number) and nudges the father text
		/// so the two do not overlap. Returns null when the index is disabled. The index is
		/// positioned against fatherRect, a copy of the bounds taken before the offset, because
		/// Rect is a struct.
		/// </summary>
		protected virtual AnchorableIndexContent CreateFatherIndex(MultilineTextContent fatherContent, Int32 pageNumber)
		{
			var fatherRect = fatherContent.Bounds;
			var fatherElement = Element.Father;
			var indexElement = fatherElement.Index;
			if(indexElement.IsEnabled == false)
				return null;

			var prevMemberIndex = indexElement;
			var text = pageNumber.ToString();
			if(indexElement.Glyph != null)
			{
				text = indexElement.Glyph + text;
			}
			var rectBounds = TextRenderer.GetBounds(text, fatherRect, prevMemberIndex, indexElement.Anchor, false);
			// A bottom anchor moves the text up: Center alignment by half the index height and Far
			// by the full height. With an index height of 12 and Center alignment the text rises
			// 6; Near alignment leaves the text where it is.
			if(indexElement.Anchor == ContentAnchor.Bottom)
			{
				if(fatherElement.Alignment == ContentAlignment.Center)
				{
					fatherContent.Offset(0,
						-rectBounds.Height / 2);
				}
				else if(fatherElement.Alignment == ContentAlignment.Far)
				{
					fatherContent.Offset(0,
						-rectBounds.Height);
				}
			}
			else if(indexElement.Anchor == ContentAnchor.Top)
			{
				if(fatherElement.Alignment == ContentAlignment.Center)
				{
					fatherContent.Offset(0,
						rectBounds.Height / 2);
				}
				else if(fatherElement.Alignment == ContentAlignment.Near)
				{
					fatherContent.Offset(0,
						rectBounds.Height);
				}
			}

			return new AnchorableIndexContent()
				.SetElement(indexElement)
				.SetRelativeRect(fatherRect)
				.SetNumber(pageNumber);
		}

		/// <summary>
		/// Draws a pendant glyph above the node's text and pushes the text down by the pendant
		/// height. The member's own pendant wins unless it is null or 0, in which case the element
		/// glyph is used; if both are missing, nothing is drawn.
		/// </summary>
		protected virtual void AddPendant(Node node)
		{
			var member = node.Member;

			var pendantElement = Element.Pendant;
			if(pendantElement == null || pendantElement.IsEnabled == false)
				return;

			var pendant = member.Pendant;
			if(pendant == null || pendant == 0)
				pendant = pendantElement.Glyph;

			if(pendant == null)
				return;

			var textBounds = node.TextBounds;
			var pendantContent = new PendantContent()
				.SetElement(pendantElement, (char?)pendant)
				.AlignTopCenter(textBounds);
			node.Page.Add(pendantContent);

			var pendantBounds = pendantContent.Bounds;
			// Example: a pendant 10 high moves the text from Y 100 to Y 110, and the node bounds
			// are shifted by the same amount and then grown to include the pendant.
			node.TextBounds = Rect.Offset(textBounds, 0, pendantBounds.Height);

			var bounds = node.Bounds;
			bounds.Offset(0, pendantBounds.Height);
			node.Bounds = Rect.Union(bounds, pendantBounds);
		}

		/// <summary>
		/// Draws the horizontal father line at Top + Father.Size on every page, from the last page
		/// back to the first, in portrait only. The line is drawn only when the size is positive
		/// and the line is enabled with a positive thickness.
		/// </summary>
		protected virtual void AddFatherLines()
		{
			if(IsLandscape == true)
				return;

			var fatherElement = Element.Father;
			if(fatherElement.Size <= 0)
				return;

			var fatherLine = fatherElement.Line;
			if(fatherLine.IsEnabled == false
				|| fatherLine.Thickness <= 0)
				return;

			LineContent line = null;
			var titleElement = Element.Title;

			var y = fatherElement.Size;
			var lastPage = LastPage;
			while(lastPage != null)
			{
				var bounds = lastPage.Bounds;

				var fatherPosition = lastPage.Top + y;
				
				var titleRows = lastPage.TaggedRows.Where(x => x.Type == RowType.Title).ToList();
				// When the title shares the full column height, the line is broken around each
				// title column, so a run of segments replaces the single line.
				if(titleElement.IsBodyAreaOnly == false
					&& titleRows.Count > 0)
				{
					// Right-to-left runs from the page's right edge leftward: each title row ends
					// a segment at its right edge and restarts the run at its left edge. A title
					// in row 0 has no segment before it.
					if(IsRightToLeft)
					{
						TaggedRow titleRow = null;
						var e = titleRows.GetEnumerator();
						double pos = bounds.Right;
						while(e.MoveNext())
						{
							titleRow = e.Current;
							if(titleRow.Index > 0)
							{
								var startPoint = new Point(pos, fatherPosition);
								var endPoint = new Point(titleRow.Bounds.Right, fatherPosition);

								line = new LineContent()
									.SetX1(startPoint)
									.SetX2(endPoint)
									.SetElement(fatherLine);

								lastPage.Add(line);
							}

							pos = titleRow.Bounds.Left;
						}

						// Only the last title decides the closing segment to the far edge; a title
						// in the final row touches that edge, so no segment is drawn.
						if(titleRow != null
							&& titleRow.Index < Element.Rows - 1)
						{
							var startPoint = new Point(pos, fatherPosition);
							var endPoint = new Point(lastPage.Bounds.Left, fatherPosition);

							line = new LineContent()
								.SetX1(startPoint)
								.SetX2(endPoint)
								.SetElement(fatherLine);

							lastPage.Add(line);
						}
					}
					else
					{
						// Example for left-to-right on a page spanning 0..600 with a title at
						// 150..180 in row 5: segments are drawn from 0 to 150 and, if row 5 is not
						// the last row, from 180 to 600.
						TaggedRow titleRow = null;
						var e = titleRows.GetEnumerator();
						double pos = lastPage.Bounds.Left;
						while(e.MoveNext())
						{
							titleRow = e.Current;
							if(titleRow.Index > 0)
							{
								var startPoint = new Point(pos, fatherPosition);
								var endPoint = new Point(titleRow.Bounds.Left, fatherPosition);

								line = new LineContent()
									.SetX1(startPoint)
									.SetX2(endPoint)
									.SetElement(fatherLine);

								lastPage.Add(line);
							}

							pos = titleRow.Bounds.Right;
						}

						if(titleRow != null
							&& titleRow.Index < Element.Rows - 1)
						{
							var startPoint = new Point(pos, fatherPosition);
							var endPoint = new Point(lastPage.Bounds.Right, fatherPosition);

							line = new LineContent()
								.SetX1(startPoint)
								.SetX2(endPoint)
								.SetElement(fatherLine);

							lastPage.Add(line);
						}
					}
				}
				else
				{
					// With no title to avoid, one line spans the whole page width.
					Point startPoint;
					Point endPoint;
					if(IsRightToLeft)
					{
						startPoint = new Point(lastPage.Bounds.Right, fatherPosition);
						endPoint = new Point(lastPage.Left, fatherPosition);
					}
					else
					{
						startPoint = new Point(lastPage.Left, fatherPosition);
						endPoint = new Point(lastPage.Bounds.Right, fatherPosition);
					}

					line = new LineContent()
						.SetX1(startPoint)
						.SetX2(endPoint)
						.SetElement(fatherLine);

					lastPage.Add(line);
				}

				lastPage = lastPage.Previous;
			}
		}
		
		/// <summary>
		/// Draws separator lines for level and title rows on every page, walking back from
		/// LastPage. Level rows in the last row are filtered out, so they get no separator.
		/// </summary>
		protected virtual void AddHeadLines()
		{
			LineElement lineElement;
			LineContent line = null;
			var titleElement = Element.Title;
			var page = LastPage;
			var maxRowIndex = Element.Rows - 1;
			while(page != null)
			{
				var bounds = page.Bounds;
				var levelRows = page.TaggedRows.Where(x => x.Type == RowType.Levels && x.Index < maxRowIndex).ToList();
				var titleRows = page.TaggedRows.Where(x => x.Type == RowType.Title && x.Index <= maxRowIndex).ToList();
				if(IsLandscape == false)
				{
					// In right-to-left portrait the content flows leftward, so level rows get
					// their left edge and title rows get a trailing left line unless in the last
					// row and a leading right line unless in row 0.
					if(IsRightToLeft)
					{
						lineElement = Element.Level.Line;
						if(lineElement.IsEnabled
							&& lineElement.Thickness > 0)
						{
							levelRows.ForEach((row) =>
							{
								line = new LineContent()
									.SetX1(row.Bounds.TopLeft)
									.SetX2(row.Bounds.BottomLeft)
									.SetElement(lineElement);

								page.Add(line);
							});
						}

						lineElement = Element.Title.Line;
						if(lineElement.IsEnabled
							&& lineElement.Thickness > 0)
						{
							titleRows.ForEach((row) =>
								{
									if(row.Index != maxRowIndex)
									{
										line = new LineContent()
											.SetX1(row.Bounds.TopLeft)
											.SetX2(row.Bounds.BottomLeft)
											.SetElement(lineElement);

										page.Add(line);
									}

									if(row.Index > 0)
									{
										line = new LineContent()
											.SetX1(row.Bounds.TopRight)
											.SetX2(row.Bounds.BottomRight)
											.SetElement(lineElement);

										page.Add(line);
									}
								});
						}
					}
					else
					{
						// In left-to-right portrait the edges are mirrored: right edges are
						// trailing and left edges are leading.
						lineElement = Element.Level.Line;
						if(lineElement.IsEnabled
							&& lineElement.Thickness > 0)
						{
							levelRows.ForEach((row) =>
							{
								line = new LineContent()
									.SetX1(row.Bounds.TopRight)
									.SetX2(row.Bounds.BottomRight)
									.SetElement(lineElement);

								page.Add(line);
							});
						}

						lineElement = Element.Title.Line;
						if(lineElement.IsEnabled
							&& lineElement.Thickness > 0)
						{
							titleRows.ForEach((row) =>
							{
								if(row.Index != maxRowIndex)
								{
									line = new LineContent()
										.SetX1(row.Bounds.TopRight)
										.SetX2(row.Bounds.BottomRight)
										.SetElement(lineElement);

									page.Add(line);
								}

								if(row.Index > 0)
								{
									line = new LineContent()
										.SetX1(row.Bounds.TopLeft)
										.SetX2(row.Bounds.BottomLeft)
										.SetElement(lineElement);

									page.Add(line);
								}
							});
						}
					}
				}
				else
				{
					lineElement = Element.Level.Line;
					if(lineElement.IsEnabled
						&& lineElement.Thickness > 0)
					{
						levelRows.ForEach((row) =>
							{
								line = new LineContent()
									.SetX1(row.Bounds.BottomLeft)
									.SetX2(row.Bounds.BottomRight)
									.SetElement(lineElement);

								page.Add(line);
							});
					}

					lineElement = Element.Title.Line;
					if(lineElement.IsEnabled
						&& lineElement.Thickness > 0)
					{
						titleRows.ForEach((row) =>
						{
							if(row.Index != maxRowIndex)
							{
								line = new LineContent()
									.SetX1(row.Bounds.BottomLeft)
									.SetX2(row.Bounds.BottomRight)
									.SetElement(lineElement);

								page.Add(line);
							}

							if(row.Index > 0)
							{
								line = new LineContent()
									.SetX1(row.Bounds.TopLeft)
									.SetX2(row.Bounds.TopRight)
									.SetElement(lineElement);

								page.Add(line);
							}
						});
					}
				}

				page = page.Previous;
			}
		}

		/// <summary>
		/// Advances the page cursor by one row. Position moves by CellSize.Width in landscape
		/// (decreasing for right-to-left) and by CellSize.Height otherwise. LastCellIndex, which
		/// the row placement reads, is always incremented.
		/// </summary>
		protected virtual void ForwordStep(Page page)
		{
			if(IsLandscape == true)
			{
				if(IsRightToLeft == true)
				{
					page.Position -= CellSize.Width;
				}
				else
				{
					page.Position += CellSize.Width;
				}
			}
			else
			{
				page.Position += CellSize.Height;
			}

			page.LastCellIndex++;
		}
		
		/// <summary>
		/// Adds the member's name index next to its text and registers it with Context under the
		/// member Id. Returns null when disabled, otherwise the content, which AddPrevIndex and
		/// AddNextIndex may shift.
		/// </summary>
		protected virtual AnchorableIndexContent AddIndex(Node node)
		{
			var nameElement = Element.Name;
			var indexElement = nameElement.Index;
			if(indexElement.IsEnabled == false)
				return null;

			var prevMemberIndex = indexElement;
			var member = node.Member;
			var textBounds = node.TextBounds;
			var glyphBounds = TextRenderer.GetBounds(Context.GetIndexSampleText(indexElement), textBounds, prevMemberIndex, indexElement.Anchor, false);
			// A top anchor in portrait reserves the glyph height above the text. Example: text at
			// Y 200 with a glyph 14 high moves to Y 214, and the node bounds grow to cover it.
			// Other anchors only grow the node bounds by the glyph box.
			if(indexElement.Anchor == ContentAnchor.Top
				&& IsLandscape == false)
			{
				glyphBounds.Y = textBounds.Y;
				textBounds.Y += glyphBounds.Height;

				node.TextBounds = textBounds;
				node.Bounds = Rect.Union(node.Bounds, textBounds);
			}
			else
			{
				node.Bounds = Rect.Union(node.Bounds, glyphBounds);
			}

			var indexContent = new AnchorableIndexContent()
				.SetElement(indexElement)
				.SetRelativeRect(textBounds);

			node.Page.Add(indexContent);
			// In landscape a node in row 0 is registered as a repeat entry; every other node is
			// registered as a normal outline index.
			if(IsLandscape == false
				|| node.RowIndex != 0)
			{
				Context.PushOutlineIndex(member.Id, indexContent);
			}
			else
			{
				Context.PushRepeatOutlineIndex(member.Id, indexContent);
			}

			return indexContent;
		}

		/// <summary>
		/// When the member already has an outline page in Context, adds an index pointing back to
		/// it (optional glyph + number). A member with no earlier page gets nothing.
		/// </summary>
		protected virtual void AddPrevIndex(Node node, AnchorableIndexContent indexContent)
		{
			var indexElement = Element.Name.PrevIndex;
			if(indexElement.IsEnabled == false)
				return;

			var member = node.Member;
			var prevPage = Context.GetOutlinePage(member.Id);
			if(prevPage == null)
				return;

			Rect glyphRect, textBounds;
			var text = prevPage.Number.ToString();
			if(indexElement.Glyph != null)
			{
				text = indexElement.Glyph + text;
			}
			if(indexElement.Anchor == ContentAnchor.Top
				&& IsLandscape == false)
			{
				textBounds = node.TextBounds;
				glyphRect = TextRenderer.GetBounds(text, textBounds, indexElement, indexElement.Anchor, false);
				glyphRect.Y = textBounds.Y;
				textBounds.Y += glyphRect.Height;

				node.TextBounds = textBounds;
				node.Bounds = Rect.Union(node.Bounds, textBounds);

				// The extra glyph height pushes the text down, so a bottom-anchored name index is
				// moved by the same amount to stay below the text.
				if(indexContent != null
					&& indexContent.Element.Anchor == ContentAnchor.Bottom)
				{
					var relRect = indexContent.RelativeRect;
					relRect.Y += glyphRect.Height;
					indexContent.SetRelativeRect(relRect);
				}
			}
			else
			{
				// In every other case the index is measured against the whole node bounds, which
				// then grow by the glyph box.
				textBounds = node.Bounds;
				glyphRect = TextRenderer.GetBounds(text, textBounds, indexElement, indexElement.Anchor, false);

				node.Bounds = Rect.Union(node.Bounds, glyphRect);
			}

			var indexContent2 = new AnchorableIndexContent()
				.SetElement(indexElement)
				.SetRelativeRect(textBounds)
				.SetNumber(prevPage.Number);

			node.Page.Add(indexContent2);
		}

		/// <summary>
		/// Adds a forward index whose number is unknown yet; it is sized with the context's sample
		/// text and filled later through indexNextMapping.
		/// </summary>
		protected virtual void AddNextIndex(Node node, AnchorableIndexContent indexContent)
		{
			var indexElement = Element.Name.NextIndex;
			if(indexElement.IsEnabled == false)
				return;

			var member = node.Member;

			var text = Context.GetIndexSampleText(indexElement);

			Rect glyphRect, textBounds;
			if(indexElement.Anchor == ContentAnchor.Top
				&& IsLandscape == false)
			{
				textBounds = node.TextBounds;
				glyphRect = TextRenderer.GetBounds(text, textBounds, indexElement, indexElement.Anchor, false);
				glyphRect.Y = textBounds.Y;
				textBounds.Y += glyphRect.Height;

				node.TextBounds = textBounds;
				node.Bounds = Rect.Union(node.Bounds, textBounds);

				if(indexContent != null
					&& indexContent.Element.Anchor == ContentAnchor.Bottom)
				{
					var relRect = indexContent.RelativeRect;
					relRect.Y += glyphRect.Height;
					indexContent.SetRelativeRect(relRect);
				}
			}
			else
			{
				textBounds = node.Bounds;
				glyphRect = TextRenderer.GetBounds(text, textBounds, indexElement, indexElement.Anchor, false);

				node.Bounds = Rect.Union(node.Bounds, glyphRect);
			}

			var indexContent2 = new AnchorableIndexContent()
				.SetElement(indexElement)
				.SetRelativeRect(textBounds);

			node.Page.Add(indexContent2);

			indexNextMapping.Add(member.Id, indexContent2);
		}

		/// <summary>
		/// Adds the evaluated title as one full row and returns its tagged row. Returns null and
		/// uses no row when the text is empty before or after evaluation with Context.GetProperty.
		/// </summary>
		protected virtual TaggedRow AddTitle(Page page)
		{
			var titleElement = Element.Title;
			var text = titleElement.Text;
			if(String.IsNullOrEmpty(text))
				return null;

			if(!String.IsNullOrEmpty(text))
			{
				text = StringEvaluator.Evaluate(text, Context.GetProperty);
			}

			if(String.IsNullOrEmpty(text))
				return null;

			var titleRect = GetTitleRect(page);
			var fatherSize = Element.Father.Size;
			// With IsBodyAreaOnly in portrait, the title starts below the father band so the two
			// do not overlap.
			if(IsLandscape == false && titleElement.IsBodyAreaOnly == true && fatherSize > 0)
			{
				titleRect.Y += fatherSize;
				titleRect.Height -= fatherSize;
			}

			var rect = titleRect;
			var indent = titleElement.Indent;
			if(titleElement.Alignment == ContentAlignment.Near
				&& indent > 0)
			{
				// Indent is counted in lines. Example: indent 2, font size 12 and line spacing 1.2
				// give 28.8, which is taken off the text rect; the tagged row keeps the full
				// titleRect.
				indent *= titleElement.Font.FontSize * titleElement.Font.GetTypeface().FontFamily.LineSpacing;
				rect.Y += indent;
				rect.Height -= indent;
			}

			page.AddDebugBox(titleRect);

			var titleContent = new MultilineTextContentBuilder()
				.SetText(text)
				.SetBounds(rect)
				.SetFont(titleElement.Font)
				.SetLineSpacing(titleElement.LineSpacing)
				.SetLineAlignment(titleElement.LineAlignment)
				.SetAlignment(titleElement.Alignment)
				.SetDirectionVertical(IsLandscape == false)
				.SetRightToLeft(IsRightToLeft)
				.Build();
			page.Add(titleContent);

			ForwordStep(page);

			// Runs after ForwordStep, so the tag carries the index of the row just used.
			var tagged = new TaggedRow(page.LastCellIndex, titleRect, RowType.Title);
			page.TaggedRows.Add(tagged);

			return tagged;
		}

		/// <summary>
		/// Adds one row holding Level.Count level cells for the group, starting at level
		/// group.Start. If the page is full, a new page is appended and the rest of the method
		/// works on it.
		/// </summary>
		protected virtual void AddLevels(Page page, MemberGroup group)
		{
			if(page == null)
				throw new ArgumentNullException("page");
			if(group == null)
				throw new ArgumentNullException("group");

			if(IsEnded(page) == true)
			{
				page = AppendPage(true);
			}

			var levelElement = Element.Level;
			var fatherElement = Element.Father;

			var bounds = page.Bounds;
			double rowX = 0;
			double rowY = 0;
			var fatherSize = fatherElement.Size;
			var rowIndex = page.LastCellIndex + 1;
			var cellWidth = CellSize.Width;
			var cellHeight = CellSize.Height;
			var cellBounds = new Rect();

			if(IsLandscape == false)
			{
				// Portrait cells start below the father band and stack downward, one cell per
				// level.
				rowY = page.Top + fatherSize;

				if(IsRightToLeft)
				{
					rowX = bounds.Right - (rowIndex + 1) * cellWidth;
				}
				else
				{
					rowX = bounds.Left + (rowIndex) * cellWidth;
				}

				cellBounds = new Rect(rowX, rowY, cellWidth, page.Height - fatherSize);
			}
			else
			{
				rowX = bounds.Left;
				rowY = bounds.Top + (rowIndex) * cellHeight + 0 * cellHeight;

				cellBounds = new Rect(rowX, rowY, page.Width, cellHeight);

				page.AddDebugBox(cellBounds);
			}

			for(int i = 0; i < levelElement.Count; i++)
			{
				// Example: group.Start 4 and a Count of 5 give levels 4 to 8.
				int nodeIndex = group.Start + i;

				if(IsLandscape == false)
				{
					rowY = (i * cellHeight) + bounds.Top + fatherSize;
				}
				else
				{
					rowX = bounds.Left + i * cellWidth;
				}

				Rect bounds2 = new Rect(rowX, rowY, cellWidth, cellHeight);

				page.AddDebugBox(bounds2);

				var contents = levelBuilderFactory.Create()
					.SetContext(Context)
					.SetBounds(bounds2)
					.SetLevel(nodeIndex)
					.SetDirectionVertical(IsLandscape == false)
					.SetElement(levelElement)
					.Build();

				if(contents != null)
					page.AddRange(contents);
			}

			// ContentStart becomes the edge just past this row: the row's left edge for
			// right-to-left, its right edge for left-to-right, and its bottom in landscape.
			if(IsLandscape == false)
			{
				page.ContentStart = IsRightToLeft ? rowX : rowX + cellWidth;
			}
			else
			{
				page.ContentStart = rowY + cellHeight;
			}

			ForwordStep(page);
			page.LastGroup = group;

			page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, cellBounds, RowType.Levels));

			// A standalone secondary row follows at once, but only when the secondary levels begin
			// at or before the group's last level.
			var secondElement = levelElement.Secondary;
			if(secondElement.IsEnabled == true
				&& secondElement.IsStandalone == true
				&& secondElement.Start <= (group.End))
			{
				AddSecondaryLevels(page, group);
			}
		}

		/// <summary>
		/// Splits the page into cells. Example for portrait: 600x900 with 20 rows, 5 levels and a
		/// father size of 50 gives 30 x 170. Landscape swaps the roles: width divided by the level
		/// count and height divided by the row count. A zero count yields infinity, since double
		/// division does not throw.
		/// </summary>
		protected virtual Size CalculateCellSize(Rect pageRect)
		{
			var availableWidth = pageRect.Width;
			var availableHeight = pageRect.Height;

			var levelCount = Element.Level.Count;
			var rows = Element.Rows;

			var fatherElement = Element.Father;
			Size size = new Size();
			if(IsLandscape == false)
			{
				size.Width = availableWidth / rows;
				size.Height = (availableHeight - fatherElement.Size) / levelCount;
			}
			else
			{
				size.Width = availableWidth / levelCount;
				size.Height = availableHeight / rows;
			}

			return size;
		}

		/// <summary>
		/// Creates the level factory and the strategies from the current Context and orientation.
		/// CreatePage calls it once, on the first page, after the cell size is known.
		/// </summary>
		protected virtual void Initialize()
		{
			var fatherElement = Element.Father;

			levelBuilderFactory = new LevelBuilderFactory();

			var levelLine = Element.Name.Line;
			if(levelLine.IsEnabled
				&& levelLine.Thickness > 0)
			{
				nodeConnectionStrategy = new DefaultNodeConnectionStrategy()
					.SetContext(Context)
					.SetLandscape(IsLandscape)
					.SetRightToLeft(IsRightToLeft)
					.SetFatherSize(fatherElement.Size)
					.SetLineElement(levelLine);
			}

			fatherNamingStrategy = new FatherNamingStrategy()
				.SetContext(Context)
				.SetFatherElement(Element.Father)
				;

			annotationStrategy = new DefaultAnnotationStrategy(this.Element)
				.SetLandscape(IsLandscape)
				.SetRightToLeft(IsRightToLeft)
				;
		}

		/// <summary>
		/// Moves the cursor to the page's leading edge (right for right-to-left, left otherwise,
		/// top in landscape). Setting LastCellIndex to -1 makes the first row index 0.
		/// </summary>
		protected virtual void InitializePage(Page page)
		{
			if(IsLandscape == false)
			{
				page.ContentStart = IsRightToLeft ? page.Bounds.Right : page.Left;
			}
			else
			{
				page.ContentStart = page.Top;
			}

			page.LastCellIndex = -1;
			page.Position = page.ContentStart;
		}

		/// <summary>
		/// True when fewer than requiredRows rows remain. Example with Rows 20 and LastCellIndex
		/// 18: requiredRows 1 gives 18 &gt;= 19, false (one row left); requiredRows 2 gives 18
		/// &gt;= 18, true.
		/// </summary>
		protected virtual Boolean IsEnded(Page page, Int32 requiredRows = 1)
		{
			return page.LastCellIndex >= (Element.Rows - requiredRows);
		}

		/// <summary>
		/// Adds a row of secondary levels aligned cell-for-cell with the primary row. Cells whose
		/// level falls before the secondary start are left empty.
		/// </summary>
		protected virtual void AddSecondaryLevels(Page page, MemberGroup group)
		{
			if(page == null)
				throw new ArgumentNullException("page");
			if(group == null)
				throw new ArgumentNullException("group");

			if(IsEnded(page) == true)
			{
				page = AppendPage(true);
			}

			var levelElement = Element.Level;
			var secondElement = levelElement.Secondary;

			var fatherElement = Element.Father;

			var bounds = page.Bounds;
			double rowX = 0;
			double rowY = 0;
			var fatherSize = fatherElement.Size;
			var rowIndex = page.LastCellIndex + 1;
			var cellWidth = CellSize.Width;
			var cellHeight = CellSize.Height;
			Rect cellBounds;

			if(IsLandscape == false)
			{
				rowY = page.Top + fatherSize;

				if(IsRightToLeft)
				{
					rowX = bounds.Right - (rowIndex + 1) * cellWidth;
				}
				else
				{
					rowX = bounds.Left + (rowIndex) * cellWidth;
				}

				cellBounds = new Rect(rowX, rowY, cellWidth, page.Height - fatherSize);
			}
			else
			{
				rowX = bounds.Left;
				rowY = bounds.Top + (rowIndex) * cellHeight + 0 * cellHeight;

				cellBounds = new Rect(rowX, rowY, page.Width, cellHeight);
			}

			for(int i = 0; i < levelElement.Count; i++)
			{
				// Example: group.Start 4, Secondary.Start 6 and First 1 give negative values for i
				// = 0 and 1, which are skipped; i = 2 gives 0 + 1 = 1, and i = 4 gives 3.
				int nodeIndex = group.Start + i - secondElement.Start;
				if(nodeIndex >= 0)
				{
					nodeIndex += secondElement.First;
					if(IsLandscape == false)
					{
						rowY = (i * cellHeight) + bounds.Top + fatherSize;
					}
					else
					{
						rowX = bounds.Left + i * cellWidth;
					}

					Rect bounds2 = new Rect(rowX, rowY, cellWidth, cellHeight);

					var contents = levelBuilderFactory.CreateSecondary()
						.SetContext(Context)
						.SetBounds(bounds2)
						.SetLevel(nodeIndex)
						.SetDirectionVertical(IsLandscape == false)
						.SetElement(levelElement)
						.Build();

					if(contents != null)
						page.AddRange(contents);
				}
			}

			if(IsLandscape == false)
			{
				page.ContentStart = IsRightToLeft ? rowX : rowX + cellWidth;
			}
			else
			{
				page.ContentStart = rowY + cellHeight;
			}

			ForwordStep(page);
			page.LastGroup = group;

			page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, cellBounds, RowType.Levels));
		}

		/// <summary>
		/// Creates and registers a page for the model's layout, using the next page number from
		/// Context. For the Middle layout it returns the first half of a dual page, and both halves
		/// are initialized.
		/// </summary>
		protected virtual Page CreatePage()
		{
			int index = Context.GetNextPageNumber();

			Page page = null;
			Page page2 = null;
			switch(Context.Model.Layout)
			{
				case TypographicLayout.LeftOrRight:
					page = new Page();
					page.SetNumber(index);
					new LeftOrRightPageLayout()
						.SetTextVertical(true)
						.SetContext(Context)
						.Apply(page);
					Pages.Add(page);
					Context.Document.Add(page);
					break;
				case TypographicLayout.Middle:
					var dualPage = new DualPage();
					dualPage.SetNumber(index);
					var layout = new MiddlePageLayout();
					layout.SetContext(Context);
					layout.Apply(dualPage);
					// A left-opening book reads the right half first, so First and Last swap
					// sides.
					if(Context.Model.IsLeftOpen == true)
					{
						var first = new Page();
						first.SetNumber(index);
						first.SetBounds(layout.RightRect);
						dualPage.First = first;

						var last = new Page();
						last.SetNumber(index);
						last.SetBounds(layout.LeftRect);
						dualPage.Last = last;
					}
					else
					{
						var first = new Page();
						first.SetNumber(index);
						first.SetBounds(layout.LeftRect);
						dualPage.First = first;

						var last = new Page();
						last.SetNumber(index);
						last.SetBounds(layout.RightRect);
						dualPage.Last = last;
					}
					dualPage.SetBounds(layout.PageRect);
					dualPage.SetNumber(index);
					Pages.Add(dualPage.First);
					Pages.Add(dualPage.Last);
					Context.Document.Add(dualPage);

					page = dualPage.First;
					page2 = dualPage.Last;

					// In double-page mode the second half takes the next number, and the dual page
					// is numbered after it: index 7 gives halves 7 and 8 and a dual page numbered
					// 8.
					if(Context.IsDoublePage == true)
					{
						//Page continue with next index
						page2.SetNumber(page2.Number + 1);
						dualPage.SetNumber(page2.Number);
					}

					break;
				case TypographicLayout.TopOrBottom:
					page = new Page();
					page.SetNumber(index);
					new TopOrBottomPageLayout().SetTextVertical(false).SetContext(Context).Apply(page);
					Pages.Add(page);
					Context.Document.Add(page);
					break;
				default:
					break;
			}

			page.Position = 0;
			page.LastCellIndex = -1;

			// LastPage is null only while the first page is being built, so the cell size comes
			// from that page (the first half for Middle) and stays fixed for the rest of the
			// document.
			if(LastPage == null)
			{
				cellSize = CalculateCellSize(page.Bounds);
				Initialize();
			}

			InitializePage(page);
			if(page2 != null)
			{
				InitializePage(page2);
			}

			return page;
		}
    }
}
