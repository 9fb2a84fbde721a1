/*
 * Draws the ruling lines of a tabular details layout in response to builder callbacks. Cells run
 * along the page in cell-index order, and stacked bands (level, father, level name, name) run
 * across them. NodeAdded records end-of-member cells as tagged rows on each page, and
 * NotifyGroupDone rules the father-band edge across a group's pages. After layout, Finished walks
 * the pages backward from the last one. On each page it adds band boundaries, broken around header
 * rows, plus row and cell dividers chosen by the cell mode, then fills the unused cells of the
 * last page. SetModel and the size setters must run before any callback, because every offset is
 * read from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
	/// <summary>
	/// Listener that turns tagged rows and page positions into LineContent objects added to pages.
	/// All geometry depends on the orientation (IsLandscape) and on the direction (IsRightToLeft).
	/// </summary>
	internal class OneFamilyDetailsBuilderEventListener : IBuilderEventListener
	{
		private TypographicElement model;

		/// <summary>
		/// Size of one cell. In portrait, Width steps from one cell index to the next and Height
		/// steps between level columns. In landscape the roles swap.
		/// </summary>
		private Size cellSize;

		/// <summary>
		/// The four band sizes are summed in the order level, father, level name, name. Each sum
		/// places a band's boundary measured from the page's top edge, or from its left edge in
		/// landscape.
		/// </summary>
		private double levelSize;

		private double fatherSize;

		private double levelNameSize;

		private double nameSize;

		/// <summary>
		/// The setters return this so they can be chained. The model must be set before any other
		/// member runs, because almost every member dereferences it.
		/// </summary>
		public virtual IBuilderEventListener SetModel(TypographicElement model)
		{
			this.model = model;
			return this;
		}

		public virtual OneFamilyDetailsBuilderEventListener SetLevelSize(double levelSize)
		{
			this.levelSize = levelSize;
			return this;
		}

		public virtual OneFamilyDetailsBuilderEventListener SetFatherSize(double fatherSize)
		{
			this.fatherSize = fatherSize;
			return this;
		}

		public virtual OneFamilyDetailsBuilderEventListener SetLevelNameSize(double levelNameSize)
		{
			this.levelNameSize = levelNameSize;
			return this;
		}

		public virtual OneFamilyDetailsBuilderEventListener SetNameSize(double nameSize)
		{
			this.nameSize = nameSize;
			return this;
		}

		public virtual IBuilderEventListener SetCellSize(Size cellSize)
		{
			this.cellSize = cellSize;
			return this;
		}

		/// <summary>
		/// When true, cell index 0 sits at the page's right edge and later indices move leftward.
		/// See for example AddRowLine, which uses Right - Width * (index + 1).
		/// </summary>
		public virtual bool IsRightToLeft => model.IsLeftOpen;

		public virtual bool IsLandscape => model.Details.IsLandscape;

		/// <summary>
		/// Reads the band sizes from the model, not from the configured fields. AddColumnLines and
		/// AddFatherCellLines place lines with it.
		/// </summary>
		protected virtual double GetFatherCellOffset()
		{
			return model.Details.Father.Size + model.Details.Level.Size;
		}

		/// <summary>
		/// Offset of the name band's boundary, built from the configured fields. Example: level 10,
		/// father 12, level name 8, name 15 gives 45.
		/// </summary>
		protected virtual double GetNameCellOffset()
		{
			DetailsElement details = model.Details;
			NameElement name = details.Name;
			FatherElement father = details.Father;
			return nameSize + levelNameSize + fatherSize + levelSize;
		}

		/// <summary>
		/// Draws one band boundary across the whole page at the given offset. It is used when a
		/// page has no header rows to step around. The segment is added once per level, at the same
		/// position each time.
		/// </summary>
		private void AddGridLineAll(Page page, double size, bool isLastPage = false, LineElement lineElement = null)
		{
			// A negative LastCellIndex means no cell is placed on the page yet, so there is
			// nothing to rule.
			if (page.LastCellIndex < 0)
			{
				return;
			}
			Point point;
			Point point2;
			DetailsElement details = model.Details;
			if (lineElement == null)
			{
				lineElement = details.Line;
			}
			for (int i = 0; i < details.Level.Count; i++)
			{
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						// On the last page the line ends at page.Position, the filled extent,
						// instead of the page edge. In right-to-left layout filling starts at the
						// right, so the segment runs from Position to the right edge.
						double position = ((!isLastPage) ? page.Bounds.Left : page.Position);
						point = new Point(position, page.Top + size);
						point2 = new Point(page.Bounds.Right, point.Y);
					}
					else
					{
						double position2 = ((!isLastPage) ? page.Bounds.Right : page.Position);
						point = new Point(page.Bounds.Left, page.Top + size);
						point2 = new Point(position2, point.Y);
					}
				}
				else
				{
					point = new Point(page.Left + size, page.Top);
					double position3 = ((!isLastPage) ? page.Bounds.Bottom : page.Position);
					point2 = new Point(point.X, position3);
				}
				LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
					.SetX2(point2);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Draws the boundary from the page's starting edge up to the first header row's near edge,
		/// so the line stops where the header begins.
		/// </summary>
		private void AddGridLineBefore(Page page, double offset, TaggedRow first, bool isLastPage = false, LineElement lineElement = null)
		{
			Point point;
			Point point2;
			DetailsElement details = model.Details;
			if (lineElement == null)
			{
				lineElement = details.Line;
			}
			for (int i = 0; i < details.Level.Count; i++)
			{
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						point = new Point(first.Bounds.Right, page.Top + offset);
						point2 = new Point(page.Bounds.Right, point.Y);
					}
					else
					{
						point = new Point(first.Bounds.Left, page.Top + offset);
						point2 = new Point(page.Bounds.Left, point.Y);
					}
				}
				else
				{
					point = new Point(page.Left + offset, page.Top);
					point2 = new Point(point.X, first.Bounds.Top);
				}
				LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
					.SetX2(point2);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Draws the boundary across the gap between two non-adjacent header rows. In portrait it
		/// runs from prev's trailing edge to cur's leading edge. In landscape it runs from prev's
		/// bottom to cur's top.
		/// </summary>
		private void AddGridLineBetween(Page page, double offset, TaggedRow prev, TaggedRow cur, bool isLastPage = false, LineElement lineElement = null)
		{
			Point point;
			Point point2;
			DetailsElement details = model.Details;
			if (lineElement == null)
			{
				lineElement = details.Line;
			}
			for (int i = 0; i < details.Level.Count; i++)
			{
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						point = new Point(prev.Bounds.Left, page.Top + offset);
						point2 = new Point(cur.Bounds.Right, point.Y);
					}
					else
					{
						point = new Point(prev.Bounds.Right, page.Top + offset);
						point2 = new Point(cur.Bounds.Left, point.Y);
					}
				}
				else
				{
					point = new Point(page.Left + offset, prev.Bounds.Bottom);
					point2 = new Point(point.X, cur.Bounds.Top);
				}
				LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
					.SetX2(point2);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Draws one boundary segment spanning cells startIndex through endIndex inclusive.
		/// Example, left-to-right with Left 0 and Width 20: start 3 and end 5 give x from 60 to
		/// 120. Right-to-left with Right 400 gives x from 340 to 280.
		/// </summary>
		private void AddGridLine(Page page, int startIndex, int endIndex, double offset, LineElement lineElement)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}
			if (lineElement == null)
			{
				throw new ArgumentNullException("lineElement");
			}
			Point startPoint;
			Point endPoint;
			double top = page.Top + offset;
			double left = page.Left + offset;
			Rect bounds = page.Bounds;
			if (!IsLandscape)
			{
				if (IsRightToLeft)
				{
					double x = bounds.Right - (double)startIndex * cellSize.Width;
					startPoint = new Point(x, top);
					x = bounds.Right - (((double)endIndex + 1.0) * cellSize.Width);
					endPoint = new Point(x, top);
				}
				else
				{
					double x = bounds.Left + (double)startIndex * cellSize.Width;
					startPoint = new Point(x, top);
					x = bounds.Left + (((double)endIndex + 1.0) * cellSize.Width);
					endPoint = new Point(x, top);
				}
			}
			else
			{
				// In landscape the cells step down the page, so the segment runs vertically by
				// Height at the fixed x of page.Left + offset.
				top = bounds.Top + (double)startIndex * cellSize.Height;
				startPoint = new Point(left, top);
				top = bounds.Top + (((double)endIndex + 1.0) * cellSize.Height);
				endPoint = new Point(left, top);
			}
			LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(startPoint).SetX2(endPoint);
			page.Add(lineContent);
		}

		/// <summary>
		/// Draws the boundary from the last header row's trailing edge to the page's far edge. On
		/// the last page the far end is Position instead.
		/// </summary>
		private void AddGridLineAfter(Page page, double offset, TaggedRow last, bool isLastPage = false, LineElement lineElement = null)
		{
			Point point;
			Point point2;
			DetailsElement details = model.Details;
			if (lineElement == null)
			{
				lineElement = details.Line;
			}
			for (int i = 0; i < details.Level.Count; i++)
			{
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						double position = ((!isLastPage) ? page.Bounds.Left : page.Position);
						point = new Point(position, page.Top + offset);
						point2 = new Point(last.Bounds.Left, point.Y);
					}
					else
					{
						double position2 = ((!isLastPage) ? page.Bounds.Right : page.Position);
						point = new Point(position2, page.Top + offset);
						point2 = new Point(last.Bounds.Right, point.Y);
					}
				}
				else
				{
					point = new Point(page.Left + offset, last.Bounds.Bottom);
					point2 = new Point(point.X, page.Bounds.Bottom);
				}
				LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
					.SetX2(point2);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Rules the level band's edge around header rows. With no rows it rules the whole page.
		/// Otherwise it adds a segment before the first row, one across each gap, and one after the
		/// last row. The level-name and name variants below follow the same pattern.
		/// </summary>
		protected virtual void AddLevelCellLines(Page page, IList<TaggedRow> headerlines, bool isLastPage)
		{
			DetailsElement details = model.Details;
			LineElement lineElement = details.Level.Line;
			double size = levelSize;
			if (headerlines.Count == 0)
			{
				AddGridLineAll(page, size, isLastPage, lineElement);
				return;
			}
			TaggedRow taggedRow = headerlines.FirstOrDefault();
			// A first row at index 0 leaves no cells before it, so no leading segment is needed.
			if (taggedRow.Index > 0)
			{
				AddGridLineBefore(page, size, taggedRow, isLastPage, lineElement);
			}
			if (headerlines.Count > 1)
			{
				for (int i = 1; i < headerlines.Count; i++)
				{
					TaggedRow prev = headerlines[i - 1];
					TaggedRow taggedRow2 = headerlines[i];
					// Consecutive indices such as 4 and 5 leave no free cell between them. Indices
					// 4 and 7 leave cells 5 and 6 to rule.
					if (taggedRow2.Index > prev.Index + 1)
					{
						AddGridLineBetween(page, size, prev, taggedRow2, isLastPage, lineElement);
					}
				}
			}
			TaggedRow taggedRow3 = headerlines.LastOrDefault();
			// Rows - 1 is the final cell index. A last row there leaves nothing after it.
			if (taggedRow3 != null && taggedRow3.Index < details.Rows - 1)
			{
				AddGridLineAfter(page, size, taggedRow3, isLastPage, lineElement);
			}
		}

		protected virtual void AddLevelNameCellLines(Page page, IList<TaggedRow> headerlines, bool isLastPage)
		{
			DetailsElement details = model.Details;
			TitleElement title = details.Title;
			LineElement lineElement = details.Level.Name.Line;
			// Level-name edge, placed after the level and father bands. With 10, 12 and 8 it lands
			// at 30.
			double size = levelSize + fatherSize + levelNameSize;
			if (headerlines.Count == 0)
			{
				AddGridLineAll(page, size, isLastPage, lineElement);
				return;
			}
			TaggedRow taggedRow = headerlines.FirstOrDefault();
			if (taggedRow.Index > 0)
			{
				AddGridLineBefore(page, size, taggedRow, isLastPage, lineElement);
			}
			if (headerlines.Count > 1)
			{
				for (int i = 1; i < headerlines.Count; i++)
				{
					TaggedRow prev = headerlines[i - 1];
					TaggedRow taggedRow2 = headerlines[i];
					if (taggedRow2.Index > prev.Index + 1)
					{
						AddGridLineBetween(page, size, prev, taggedRow2, isLastPage, lineElement);
					}
				}
			}
			TaggedRow taggedRow3 = headerlines.LastOrDefault();
			if (taggedRow3 != null && taggedRow3.Index < details.Rows - 1)
			{
				AddGridLineAfter(page, size, taggedRow3, isLastPage, lineElement);
			}
		}

		protected virtual void AddNameCellLines(Page page, IList<TaggedRow> headerlines, bool isLastPage)
		{
			DetailsElement details = model.Details;
			TitleElement title = details.Title;
			LineElement lineElement = details.Name.Line;
			// The name edge is the deepest band boundary, placed from all four configured sizes.
			double nameCellOffset = GetNameCellOffset();
			if (headerlines.Count == 0)
			{
				AddGridLineAll(page, nameCellOffset, isLastPage, lineElement);
				return;
			}
			TaggedRow taggedRow = headerlines.FirstOrDefault();
			if (taggedRow.Index > 0)
			{
				AddGridLineBefore(page, nameCellOffset, taggedRow, isLastPage, lineElement);
			}
			if (headerlines.Count > 1)
			{
				for (int i = 1; i < headerlines.Count; i++)
				{
					TaggedRow prev = headerlines[i - 1];
					TaggedRow taggedRow2 = headerlines[i];
					if (taggedRow2.Index > prev.Index + 1)
					{
						AddGridLineBetween(page, nameCellOffset, prev, taggedRow2, isLastPage, lineElement);
					}
				}
			}
			TaggedRow taggedRow3 = headerlines.LastOrDefault();
			if (taggedRow3 != null && taggedRow3.Index < details.Rows - 1)
			{
				AddGridLineAfter(page, nameCellOffset, taggedRow3, isLastPage, lineElement);
			}
		}

		/// <summary>
		/// Rules the dividers between level columns, Level.Count - 1 of them. Each is offset by the
		/// father offset plus a multiple of the cell size. Example: offset 22, Height 30 and three
		/// levels give lines at 52 and 82. Segments are broken around title rows as in the band
		/// methods.
		/// </summary>
		protected virtual void AddColumnLines(Page page, IList<TaggedRow> titles, bool isEndPage)
		{
			Point point;
			Point point2;
			DetailsElement details = model.Details;
			TitleElement title = details.Title;
			LineElement lineElement = details.Line;
			double fatherCellOffset = GetFatherCellOffset();
			// No title rows on the page, so each divider spans the full page.
			if (titles.Count == 0)
			{
				for (int i = 1; i < details.Level.Count; i++)
				{
					double num = fatherCellOffset;
					if (!IsLandscape)
					{
						num += cellSize.Height * (double)i;
						point = new Point(page.Left, page.Top + num);
						point2 = new Point(page.Bounds.Right, point.Y);
					}
					else
					{
						num += cellSize.Width * (double)i;
						point = new Point(page.Left + num, page.Top);
						double position = ((!isEndPage) ? page.Bounds.Bottom : page.Position);
						point2 = new Point(point.X, position);
					}
					LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
						.SetX2(point2);
					page.Add(lineContent);
				}
				return;
			}
			double num2 = fatherCellOffset;
			TaggedRow taggedRow = titles.FirstOrDefault();
			if (taggedRow.Index > 0)
			{
				for (int j = 1; j < details.Level.Count; j++)
				{
					num2 = fatherCellOffset;
					if (!IsLandscape)
					{
						num2 += cellSize.Height * (double)j;
						if (IsRightToLeft)
						{
							point = new Point(taggedRow.Bounds.Right, page.Top + num2);
							point2 = new Point(page.Bounds.Right, point.Y);
						}
						else
						{
							point = new Point(taggedRow.Bounds.Left, page.Top + num2);
							point2 = new Point(page.Bounds.Left, point.Y);
						}
					}
					else
					{
						num2 += cellSize.Width * (double)j;
						point = new Point(page.Left + num2, page.Top);
						point2 = new Point(point.X, taggedRow.Bounds.Top);
					}
					LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
						.SetX2(point2);
					page.Add(lineContent);
				}
			}
			if (titles.Count > 1)
			{
				for (int j = 1; j < titles.Count; j++)
				{
					TaggedRow taggedRow2 = titles[j - 1];
					TaggedRow taggedRow3 = titles[j];
					// Adjacent title rows leave no gap, so nothing is drawn between them.
					if (taggedRow3.Index <= taggedRow2.Index + 1)
					{
						continue;
					}
					for (int k = 1; k < details.Level.Count; k++)
					{
						num2 = fatherCellOffset;
						if (!IsLandscape)
						{
							num2 += cellSize.Height * (double)k;
							if (IsRightToLeft)
							{
								point = new Point(taggedRow2.Bounds.Left, page.Top + num2);
								point2 = new Point(taggedRow3.Bounds.Right, point.Y);
							}
							else
							{
								point = new Point(taggedRow2.Bounds.Right, page.Top + num2);
								point2 = new Point(taggedRow3.Bounds.Left, point.Y);
							}
						}
						else
						{
							num2 += cellSize.Width * (double)k;
							point = new Point(page.Left + num2, taggedRow2.Bounds.Bottom);
							point2 = new Point(point.X, taggedRow3.Bounds.Top);
						}
						LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
							.SetX2(point2);
						page.Add(lineContent);
					}
				}
			}
			TaggedRow taggedRow4 = titles.LastOrDefault();
			// Stops when there is no last row or it already sits on the final cell.
			if (taggedRow4 == null || taggedRow4.Index >= details.Rows - 1)
			{
				return;
			}
			for (int l = 1; l < details.Level.Count; l++)
			{
				num2 = fatherCellOffset;
				if (!IsLandscape)
				{
					num2 += cellSize.Height * (double)l;
					if (IsRightToLeft)
					{
						point = new Point(page.Bounds.Left, page.Top + num2);
						point2 = new Point(taggedRow4.Bounds.Left, point.Y);
					}
					else
					{
						point = new Point(page.Bounds.Right, page.Top + num2);
						point2 = new Point(taggedRow4.Bounds.Right, point.Y);
					}
				}
				else
				{
					num2 += cellSize.Width * (double)l;
					point = new Point(page.Left + num2, taggedRow4.Bounds.Bottom);
					point2 = new Point(point.X, page.Bounds.Bottom);
				}
				LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
					.SetX2(point2);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Rules the empty tail of the last page, after LastCellIndex. It adds row dividers, then a
		/// band boundary segment for each enabled band.
		/// </summary>
		internal virtual void FillLastPageWithGridlines(Page lastPage)
		{
			DetailsElement details = model.Details;
			LineElement lineElement = details.Cell.Line;
			// A disabled cell line or one with no thickness skips every tail line, the band
			// segments included.
			if (!lineElement.IsEnabled || lineElement.Thickness <= 0.0)
			{
				return;
			}
			int rows = details.Rows;
			// Example: LastCellIndex 7 and Rows 12 give dividers after cells 8, 9 and 10, and band
			// segments spanning cells 8 to 11.
			int num = lastPage.LastCellIndex + 1;
			int endIndex = rows - 1;
			AddRowLines(lastPage, num, endIndex, lineElement);
			lineElement = details.Level.Line;
			double size = details.Level.Size;
			double num2 = size;
			// Offsets are cumulative, taken from the model's sizes. A band of size 0 adds no
			// offset and draws nothing.
			if (size > 0.0 && lineElement.IsEnabled && lineElement.Thickness > 0.0)
			{
				AddGridLine(lastPage, num, endIndex, num2, lineElement);
			}
			lineElement = details.Father.Line;
			size = details.Father.Size;
			num2 += size;
			if (size > 0.0 && lineElement.IsEnabled && lineElement.Thickness > 0.0)
			{
				AddGridLine(lastPage, num, endIndex, num2, lineElement);
			}
			lineElement = details.Level.Name.Line;
			size = details.Level.Name.Size;
			num2 += size;
			if (size > 0.0 && lineElement.IsEnabled && lineElement.Thickness > 0.0)
			{
				AddGridLine(lastPage, num, endIndex, num2, lineElement);
			}
			lineElement = details.Name.Line;
			size = details.Name.Size;
			num2 += size;
			if (size > 0.0 && lineElement.IsEnabled && lineElement.Thickness > 0.0)
			{
				AddGridLine(lastPage, num, endIndex, num2, lineElement);
			}
		}

		/// <summary>
		/// Rules the father band's edge around title rows, or the whole page when there are no
		/// titles or titles cover only the body area.
		/// </summary>
		protected virtual void AddFatherCellLines(Page page, IList<TaggedRow> titles, bool isEOF)
		{
			Point point;
			Point point2;
			DetailsElement details = model.Details;
			TitleElement title = details.Title;
			LineElement lineElement = details.Father.Line;
			double size = levelSize + fatherSize;
			if (titles.Count == 0 || title.IsBodyAreaOnly)
			{
				AddGridLineAll(page, size, isEOF, lineElement);
				return;
			}
			TaggedRow taggedRow = titles.FirstOrDefault();
			if (taggedRow.Index > 0)
			{
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						// The leading and gap segments are placed with GetFatherCellOffset, from
						// the model's sizes. The trailing segment uses the configured levelSize +
						// fatherSize.
						point = new Point(taggedRow.Bounds.Right, page.Top + GetFatherCellOffset());
						point2 = new Point(page.Bounds.Right, point.Y);
					}
					else
					{
						point = new Point(taggedRow.Bounds.Left, page.Top + GetFatherCellOffset());
						point2 = new Point(page.Bounds.Left, point.Y);
					}
				}
				else
				{
					point = new Point(GetFatherCellOffset() + page.Left, page.Top);
					point2 = new Point(point.X, taggedRow.Bounds.Top);
				}
				LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
					.SetX2(point2);
				page.Add(lineContent);
			}
			if (titles.Count > 1)
			{
				for (int i = 1; i < titles.Count; i++)
				{
					TaggedRow taggedRow2 = titles[i - 1];
					TaggedRow taggedRow3 = titles[i];
					if (taggedRow3.Index <= taggedRow2.Index + 1)
					{
						continue;
					}
					if (!IsLandscape)
					{
						if (IsRightToLeft)
						{
							point = new Point(taggedRow2.Bounds.Left, page.Top + GetFatherCellOffset());
							point2 = new Point(taggedRow3.Bounds.Right, point.Y);
						}
						else
						{
							point = new Point(taggedRow2.Bounds.Right, page.Top + GetFatherCellOffset());
							point2 = new Point(taggedRow3.Bounds.Left, point.Y);
						}
					}
					else
					{
						point = new Point(GetFatherCellOffset() + page.Left, taggedRow2.Bounds.Bottom);
						point2 = new Point(point.X, taggedRow3.Bounds.Top);
					}
					LineContent lineContent = new LineContent().SetElement(lineElement).SetX1(point)
						.SetX2(point2);
					page.Add(lineContent);
				}
			}
			TaggedRow taggedRow4 = titles.LastOrDefault();
			if (taggedRow4 != null && taggedRow4.Index < details.Rows - 1)
			{
				AddGridLineAfter(page, size, taggedRow4, isEOF, lineElement);
			}
		}

		/// <summary>
		/// Final pass once all pages exist. A null pages argument throws. A null lastPage ends the
		/// pass without drawing. Pages are reached through Previous links from lastPage, not by
		/// enumerating pages.
		/// </summary>
		public virtual void Finished(IEnumerable<Page> pages, Page lastPage)
		{
			if (pages == null)
			{
				throw new ArgumentNullException("pages");
			}
			Page page = lastPage;
			if (page == null)
			{
				return;
			}
			DetailsElement details = model.Details;
			LineElement lineElement = details.Cell.Line;
			LevelElement level = details.Level;
			NameElement name = details.Name;
			FatherElement father = details.Father;
			bool isLast = false;
			// Runs for lastPage and each page before it. isLast is true only on the first pass.
			do
			{
				Rect bounds = page.Bounds;
				IList<TaggedRow> taggedRows = page.TaggedRows;
				isLast = page.Equals(lastPage);
				lineElement = name.Line;
				if (nameSize > 0f && lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					// The name band steps around every tagged row except end-of-member markers.
					AddNameCellLines(page, taggedRows.Where((TaggedRow x) => x.Type != RowType.EndingOfMember).ToList(), isLast);
				}
				// The father, level-name and level bands step around title rows only.
				List<TaggedRow> list = taggedRows.Where((TaggedRow x) => x.Type == RowType.Title).ToList();
				lineElement = father.Line;
				if (fatherSize > 0f && lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					AddFatherCellLines(page, list, isLast);
				}
				lineElement = level.Name.Line;
				if (levelNameSize > 0f && lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					AddLevelNameCellLines(page, list, isLast);
				}
				lineElement = level.Line;
				if (levelSize > 0f && lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					AddLevelCellLines(page, list, isLast);
				}
				lineElement = details.Cell.Line;
				int maxRowIndex = details.Rows - 1;
				if (lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					bool isBodyOnly = details.Cell.IsBodyOnly;
					if (!isBodyOnly)
					{
						// Per2Row and PerMember draw a full divider after each cell that has no
						// non-ending tagged row.
						if (details.Cell.Mode == TabularCellMode.Per2Row || details.Cell.Mode == TabularCellMode.PerMember)
						{
							List<int> members = taggedRows.Where((TaggedRow x) => x.Type != RowType.EndingOfMember).Select((TaggedRow x) => x.Index).ToList();
							// The last page stops at its final placed cell. Earlier pages run
							// through Rows - 2, so no divider sits after the final cell.
							int num = (isLast ? page.LastCellIndex : (details.Rows - 2));
							for (int j = 0; j <= num; j++)
							{
								if (!members.Contains(j))
								{
									AddRowLine(page, j);
								}
							}
						}
						else
						{
							// Other modes draw dividers only along end-of-member rows, skipping
							// any row on the final cell.
							taggedRows.Where((TaggedRow x) => x.Type == RowType.EndingOfMember && x.Index < maxRowIndex).ToList().ForEach(delegate(TaggedRow r)
							{
								AddRowLine(page, r);
							});
						}
					}
					else
					{
						// Body-only cells get partial cell lines in the body instead of full
						// dividers, then the same end-of-member dividers.
						if (details.Cell.Mode == TabularCellMode.Per2Row || details.Cell.Mode == TabularCellMode.PerMember)
						{
							List<int> members2 = taggedRows.Where((TaggedRow x) => x.Type != RowType.EndingOfMember).Select((TaggedRow x) => x.Index).ToList();
							List<int> endings = taggedRows.Where((TaggedRow x) => x.Type == RowType.EndingOfMember).Select((TaggedRow x) => x.Index).ToList();
							int num2 = (isLast ? page.LastCellIndex : (details.Rows - 1));
							for (int k = 0; k < num2; k++)
							{
								// A cell is ruled only when neither it nor the next cell is a
								// tagged member and it is not an ending. Example: members {3}, no
								// endings and a range of 6 give lines after cells 0, 1, 4 and 5.
								if (!members2.Contains(k) && !members2.Contains(k + 1) && !endings.Contains(k))
								{
									AddCellLine(page, k);
								}
							}
						}
						taggedRows.Where((TaggedRow x) => x.Type == RowType.EndingOfMember && x.Index < maxRowIndex).ToList().ForEach(delegate(TaggedRow r)
						{
							AddRowLine(page, r);
						});
					}
				}
				lineElement = details.Title.Line;
				if (lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					// Title rows get their own divider, drawn with the title line element.
					taggedRows.Where((TaggedRow x) => x.Type == RowType.Title && x.Index < maxRowIndex).ToList().ForEach(delegate(TaggedRow titleRow)
					{
						AddRowLine(page, titleRow, lineElement);
					});
				}
				lineElement = level.Line;
				if (levelSize > 0f && lineElement.IsEnabled && lineElement.Thickness > 0.0)
				{
					taggedRows.Where((TaggedRow x) => x.Type == RowType.Levels && x.Index < maxRowIndex).ToList().ForEach(delegate(TaggedRow levelRow)
					{
						AddRowLine(page, levelRow, level.Line);
					});
				}
				page = page.Previous;
			}
			while (page != null);
			// Only the one-family type fills the last page's tail, after all per-page lines exist.
			if (model.Type == TypographicType.OneFamily)
			{
				FillLastPageWithGridlines(lastPage);
			}
		}

		/// <summary>
		/// Draws a divider after cellIndex inside the body of each level column only. It starts
		/// below the name offset and stops Name.Size short of the column's end. Example: Top 0,
		/// offset 45, Height 60, Name.Size 15, level 1 gives y 105 to 150.
		/// </summary>
		protected virtual void AddCellLine(Page page, int cellIndex)
		{
			DetailsElement details = model.Details;
			Rect bounds = page.Bounds;
			LineElement lineElement = details.Cell.Line;
			for (int i = 0; i < details.Level.Count; i++)
			{
				double x;
				double y;
				LineContent lineContent = new LineContent();
				if (!IsLandscape)
				{
					y = bounds.Top + GetNameCellOffset() + (double)i * cellSize.Height;
					if (IsRightToLeft)
					{
						double y2 = y + cellSize.Height - details.Name.Size;
						x = bounds.Right - cellSize.Width * (double)(cellIndex + 1);
						lineContent.SetX1(new Point(x, y));
						lineContent.SetX2(new Point(x, y2));
					}
					else
					{
						double y2 = y + cellSize.Height - details.Name.Size;
						x = bounds.Left + cellSize.Width * (double)(cellIndex + 1);
						lineContent.SetX1(new Point(x, y));
						lineContent.SetX2(new Point(x, y2));
					}
				}
				else
				{
					x = bounds.Left + GetNameCellOffset() + (double)i * cellSize.Width;
					double x2 = x + cellSize.Width - details.Name.Size;
					y = cellSize.Height * (double)(cellIndex + 1) + bounds.Top;
					lineContent.SetX1(new Point(x, y));
					lineContent.SetX2(new Point(x2, y));
				}
				lineContent.SetElement(lineElement);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Full-height dividers after cells startIndex through endIndex - 1. The end is exclusive,
		/// so endIndex itself gets no divider.
		/// </summary>
		protected virtual void AddRowLines(Page page, int startIndex, int endIndex, LineElement lineElement = null)
		{
			DetailsElement details = model.Details;
			if (lineElement == null)
			{
				lineElement = details.Cell.Line;
			}
			Rect bounds = page.Bounds;
			for (int i = startIndex; i < endIndex; i++)
			{
				LineContent lineContent = new LineContent();
				if (!IsLandscape)
				{
					double num = (IsRightToLeft ? (bounds.Right - cellSize.Width * (double)(i + 1)) : (bounds.Left + cellSize.Width * (double)(i + 1)));
					lineContent.SetX1(new Point(num, bounds.Top));
					lineContent.SetX2(new Point(num, bounds.Bottom));
				}
				else
				{
					double num = cellSize.Height * (double)(i + 1) + bounds.Top;
					lineContent.SetX1(new Point(bounds.Left, num));
					lineContent.SetX2(new Point(bounds.Right, num));
				}
				lineContent.SetElement(lineElement);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Full divider after one cell. Indices outside 0 to LastCellIndex are ignored.
		/// </summary>
		protected virtual void AddRowLine(Page page, int cellIndex, LineElement lineElement = null)
		{
			DetailsElement details = model.Details;
			if (cellIndex <= page.LastCellIndex && cellIndex >= 0)
			{
				if (lineElement == null)
				{
					lineElement = details.Cell.Line;
				}
				Rect bounds = page.Bounds;
				LineContent lineContent = new LineContent();
				if (!IsLandscape)
				{
					double num = (IsRightToLeft ? (bounds.Right - cellSize.Width * (double)(cellIndex + 1)) : (bounds.Left + cellSize.Width * (double)(cellIndex + 1)));
					lineContent.SetX1(new Point(num, bounds.Top));
					lineContent.SetX2(new Point(num, bounds.Bottom));
				}
				else
				{
					double num = cellSize.Height * (double)(cellIndex + 1) + bounds.Top;
					lineContent.SetX1(new Point(bounds.Left, num));
					lineContent.SetX2(new Point(bounds.Right, num));
				}
				lineContent.SetElement(lineElement);
				page.Add(lineContent);
			}
		}

		/// <summary>
		/// Divider along a tagged row's trailing edge, using the row's stored bounds instead of
		/// computing them from the cell index.
		/// </summary>
		protected virtual void AddRowLine(Page page, TaggedRow row, LineElement lineElement = null)
		{
			DetailsElement details = model.Details;
			// Only the upper bound is checked. Rows past the page's last placed cell are skipped.
			if (row.Index <= page.LastCellIndex)
			{
				if (lineElement == null)
				{
					lineElement = details.Cell.Line;
				}
				LineContent lineContent = new LineContent();
				lineContent.SetElement(lineElement);
				// The trailing edge is the left side in right-to-left layout, the right side in
				// left-to-right layout, and the bottom in landscape.
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						lineContent.SetX1(row.Bounds.TopLeft);
						lineContent.SetX2(row.Bounds.BottomLeft);
					}
					else
					{
						lineContent.SetX1(row.Bounds.TopRight);
						lineContent.SetX2(row.Bounds.BottomRight);
					}
				}
				else
				{
					lineContent.SetX1(row.Bounds.BottomLeft);
					lineContent.SetX2(row.Bounds.BottomRight);
				}
				page.Add(lineContent);
			}
		}

		public virtual void LevelsAdded(Page page)
		{
		}

		/// <summary>
		/// With a single level, or when the node has no children, marks the cell just before
		/// page.Position on the node's last page as the end of a member. Finished later draws
		/// dividers at these markers.
		/// </summary>
		public virtual void NodeAdded(Node node, Node lastNode)
		{
			DetailsElement details = model.Details;
			TabularCellMode mode = details.Cell.Mode;
			if (details.Level.Count == 1 || node.Children.Count == 0)
			{
				Page page = node.LastPage;
				Rect bounds;
				if (!IsLandscape)
				{
					if (IsRightToLeft)
					{
						bounds = new Rect(page.Position, page.Top, cellSize.Width, page.Height);
					}
					else
					{
						// In left-to-right layout the finished cell occupies the width just before
						// Position. In right-to-left layout it starts at Position.
						bounds = new Rect(page.Position - cellSize.Width, page.Top, cellSize.Width, page.Height);
					}
				}
				else
				{
					bounds = new Rect(page.Left, page.Position - cellSize.Height, page.Width, cellSize.Height);
				}
				// The marker takes LastCellIndex as its index, which the Finished filters compare
				// against Rows - 1.
				page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, bounds, RowType.EndingOfMember));
			}
		}

		public virtual void PageAppended(Page page)
		{
		}

		public virtual void TitleAdded(Page page)
		{
		}

		/// <summary>
		/// Draws a full-height divider after cellIndex with the details line. LastLinedIndex only
		/// ever moves up here, so it records the highest index lined so far.
		/// </summary>
		protected virtual void AddFullCellLine(Page page, int cellIndex)
		{
			LineElement lineElement = model.Details.Line;
			if (lineElement != null && lineElement.IsEnabled && lineElement.Thickness > 0.0)
			{
				Rect bounds = page.Bounds;
				LineContent lineContent = null;
				if (!IsLandscape)
				{
					// Example: Left 0, Width 20 and cellIndex 4 put the line at x 100. Right 400
					// in right-to-left layout puts it at 300.
					double num = (IsRightToLeft ? (bounds.Right - cellSize.Width * (double)(cellIndex + 1)) : (bounds.Left + (double)(cellIndex + 1) * cellSize.Width));
					lineContent = new LineContent();
					lineContent.SetX1(new Point(num, bounds.Top));
					lineContent.SetX2(new Point(num, bounds.Bottom));
					lineContent.SetElement(lineElement);
					page.Add(lineContent);
				}
				else
				{
					double num = bounds.Top + cellSize.Height * (double)(cellIndex + 1);
					lineContent = new LineContent();
					lineContent.SetX1(new Point(bounds.X, num));
					lineContent.SetX2(new Point(bounds.Right, num));
					lineContent.SetElement(lineElement);
					page.Add(lineContent);
				}
				if (cellIndex > page.LastLinedIndex)
				{
					page.LastLinedIndex = cellIndex;
				}
			}
		}

		/// <summary>
		/// Rules the cells between the previous node and this one. Nothing happens without a
		/// previous node. Only AddFullCellLine advances LastLinedIndex, so partial cell lines
		/// resume after the last full divider.
		/// </summary>
		protected virtual void AddPreviousNodeLines(Node node, Node lastNode)
		{
			DetailsElement details = model.Details;
			TabularCellMode mode = details.Cell.Mode;
			if (lastNode == null)
			{
				return;
			}
			Page page = node.Page;
			// PerMember and Averaged only close the cell before the node with a full divider.
			if (mode == TabularCellMode.PerMember || mode == TabularCellMode.Averaged)
			{
				if (node.CellIndex > 0)
				{
					AddFullCellLine(page, node.CellIndex - 1);
				}
			}
			else
			{
				Page current = lastNode.Page;
				// Walks Next links from the previous node's page to this node's page, so this
				// node's page must be reachable that way. Each earlier page gets partial lines
				// through Rows - 2.
				while (!current.Equals(page))
				{
					for (int i = current.LastLinedIndex + 1; i < details.Rows - 1; i++)
					{
						AddCellLine(current, i);
					}
					current = current.Next;
				}
				// Example: LastLinedIndex 2 and CellIndex 6 give partial lines after cells 3 and
				// 4, then a full divider after cell 5.
				for (int j = page.LastLinedIndex + 1; j <= node.CellIndex - 2; j++)
				{
					AddCellLine(page, j);
				}
				if (node.CellIndex > 0)
				{
					AddFullCellLine(page, node.CellIndex - 1);
				}
			}
		}

		/// <summary>
		/// Rules the father-band edge for a member group. The first segment runs from the group's
		/// starting position to the page edge, and every page after the starting page gets a
		/// full-width segment. A null group or lastPage throws.
		/// </summary>
		public void NotifyGroupDone(MemberGroup group, Page lastPage)
		{
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}
			if (lastPage == null)
			{
				throw new ArgumentNullException("lastPage");
			}
			Page page = lastPage;
			if (page == null && !IsLandscape)
			{
				return;
			}
			DetailsElement details = model.Details;
			LineElement line = details.Line;
			LevelElement level = details.Level;
			NameElement name = details.Name;
			FatherElement father = details.Father;
			bool isEnd = false;
			Page startingPage = group.StartingPage;
			// The father band's edge lies below the level band.
			double size = level.Size + father.Size;
			Point point;
			Point point2;
			if (!IsLandscape)
			{
				if (IsRightToLeft)
				{
					// This segment's y and far edge come from lastPage's Top and Bounds, but the
					// segment is added to the group's starting page.
					point = new Point(group.StartingPos, page.Top + size);
					point2 = new Point(page.Bounds.Left, point.Y);
				}
				else
				{
					point = new Point(page.Bounds.Right, page.Top + size);
					point2 = new Point(group.StartingPos, point.Y);
				}
			}
			else
			{
				point = new Point(page.Left + size, page.Top);
				double position = ((!isEnd) ? page.Bounds.Bottom : page.Position);
				point2 = new Point(point.X, position);
			}
			LineContent lineContent = new LineContent();
			lineContent.SetX1(point).SetX2(point2).SetElement(line);
			group.StartingPage.Add(lineContent);
			// Follows Next from the starting page until it is null, including any pages after
			// lastPage.
			page = group.StartingPage.Next;
			while (page != null)
			{
				Rect bounds = page.Bounds;
				IList<TaggedRow> taggedRows = page.TaggedRows;
				isEnd = page.Equals(lastPage);
				point = new Point(bounds.Left, bounds.Top + size);
				point2 = new Point(bounds.Right, bounds.Top + size);
				lineContent = new LineContent();
				lineContent.SetX1(point).SetX2(point2).SetElement(line);
				page.Add(lineContent);
				page = page.Next;
			}
		}
	}
}
