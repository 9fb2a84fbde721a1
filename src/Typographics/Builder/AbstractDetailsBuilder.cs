/*
 * Lays out a tabular details section across pages. It creates pages for the model's layout mode
 * and sizes the cells from the first page. It sets up the shared strategies once and moves a
 * per-page cursor forward as title, level and secondary level rows are added. CreatePage registers
 * each page in Pages and Context.Document, and on the first page it computes the cell size and
 * calls Initialize before resetting the cursor. The row methods find the next row rectangle from
 * LastCellIndex, render into it, advance with ForwordStep and tag the row. SetContext must run
 * first, since Context and Element come from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using LorneTro.Typographics.Builder.Internal;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder
{
    /// <summary>
    /// Abstract base that subclasses finish by supplying LastPage, AppendPage and Build; it answers
    /// page requests through Request and implements IPageBuilder explicitly.
    /// </summary>
    internal abstract class AbstractDetailsBuilder : IPageRequestHandler, IPageBuilder
    {
        /// <summary>
        /// Holds every Page made by CreatePage; in the Middle layout both halves of a spread are
        /// added, while the DualPage itself goes only into Context.Document.
        /// </summary>
        private readonly PageCollection pages = new PageCollection();

        /// <summary>
        /// 前置键索引。
        /// </summary>
        protected readonly Dictionary<int, AnchorableIndexContent> indexNextMapping = new Dictionary<int, AnchorableIndexContent>();

        /// <summary>
        /// These strategy fields stay null until Initialize runs, which CreatePage triggers only
        /// while LastPage is null, so the getters below return null before the first page exists.
        /// </summary>
        protected IBuilderEventListener eventListener;
        protected IAnnotationStrategy annotationStrategy;
        protected INodeConnectionStrategy nodeConnectionStrategy;
        protected IFatherNamingStrategy fatherNamingStrategy;
        protected ILevelBuilderFactory levelBuilderFactory;
        /// <summary>
        /// Written directly by CreatePage, bypassing the protected CellSize setter, before
        /// Initialize hands the size to the listener and the annotation strategy.
        /// </summary>
        private Size cellSize;

        /// <summary>
        /// Gets the current page.
        /// </summary>
        public abstract Page LastPage { get; internal set; }

        /// <summary>
        /// Appends a new page.
        /// </summary>
        protected abstract Page AppendPage(bool diableAppendLevels = false);

        /// <summary>
        /// Builds the pages.
        /// </summary>
        public abstract IList<Page> Build();

        /// <summary>
        /// Gets the annotation strategy.
        /// </summary>
        public virtual IAnnotationStrategy AnnotationStrategy
        {
            get
            {
                return annotationStrategy;
            }
        }
        #region NEW PROPERTIES 23.04.11

        /// <summary>
        /// Gets or sets the contect.
        /// </summary>
        protected virtual DocumentBuilderContext Context { get; private set; }

        /// <summary>
        /// Gets the NodeConnectionStrategy.
        /// </summary>
        public virtual INodeConnectionStrategy NodeConnectionStrategy
        {
            get
            {
                return nodeConnectionStrategy;
            }
        }

        /// <summary>
        /// Gets the FatherNamingStrategy.
        /// </summary>
        public virtual IFatherNamingStrategy FatherNamingStrategy
        {
            get
            {
                return fatherNamingStrategy;
            }
        }

        /// <summary>
        /// Gets Pages.
        /// </summary>
        protected virtual PageCollection Pages
        {
            get { return pages; }
        }

        /// <summary>
        /// Gets or sets CellSize.
        /// </summary>
        public virtual Size CellSize
        {
            get { return cellSize; }
            protected set { cellSize = value; }
        }

        /// <summary>
        /// Gets the details element.
        /// </summary>
        /// <value>
        /// The details element.
        /// </value>
        public virtual DetailsElement Element { get; private set; }

        /// <summary>
        /// Gets if landscape.
        /// </summary>
        protected virtual bool IsLandscape
        {
            // Reads Element, which SetContext takes from Context.Model.Details, so this needs a
            // context whose model has details.
            get { return Element.IsLandscape; }
        }

        /// <summary>
        /// Gets if right to left.
        /// </summary>
        protected virtual bool IsRightToLeft
        {
            // Right-to-left flow is taken from the model's IsLeftOpen flag.
            get { return Context.Model.IsLeftOpen; }
        }

        /// <summary>
        /// Gets LevelBuilderFactory。
        /// </summary>
        public virtual ILevelBuilderFactory LevelBuilderFactory
        {
            get
            {
                return levelBuilderFactory;
            }
        }
        #endregion

        /// <summary>
        /// 設置Context`.
        /// </summary>
        /// <param name="context">The context.</param>
        public virtual AbstractDetailsBuilder SetContext(DocumentBuilderContext context)
        {
            // A null context throws; Element becomes null when the model or its Details is
            // missing.
            Context = context ?? throw new ArgumentNullException(nameof(context));
            Element = context.Model?.Details;
            return this;
        }

        /// <summary>
        /// Initializes the strategies.
        /// </summary>
        protected virtual void Initialize()
        {
            // Both the listener and the annotation strategy read CellSize here, so the cell size
            // has to be computed before this runs, as CreatePage does.
            eventListener = new TabularDetailsBuilderEventListener();
            eventListener.SetModel(Context.Model).SetCellSize(CellSize);

            FatherElement fe = Element.Father;
            double fatherSize = fe.Size;
            // With a grandpa the father band is three times the father size, e.g. 10 becomes 30;
            // CalculateCellSize and GetLevelRect repeat this rule and must agree with it.
            if (fe.HasGrandpa)
            {
                fatherSize += 2 * fatherSize;
            }

                levelBuilderFactory = new TabularLevelBuilderFactory();

            nodeConnectionStrategy = new DefaultNodeConnectionStrategy()
                .SetContext(Context)
                .SetLandscape(IsLandscape)
                .SetRightToLeft(IsRightToLeft)
                .SetFatherSize(fatherSize)
                .SetLineElement(Element.Line);

            fatherNamingStrategy = new FatherNamingStrategy().SetContext(Context).SetFatherElement(Element.Father);

            // The body strategy gets this builder as a collaborator and a vertical flag that is
            // true in portrait, where text runs vertically.
            annotationStrategy = new TabularBodyStrategy(Element, CellSize, this, !IsLandscape, IsRightToLeft).SetContext(Context);
        }

        /// <summary>
        /// Determines whether builder is ended.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>true or false.</returns>
        protected virtual bool IsEnded(Page page)
        {
            // LastCellIndex starts at -1, so with Rows = 20 the page ends once index 19 is filled,
            // that is after 20 rows.
            return page.LastCellIndex >= Element.Rows - 1;
        }

        /// <summary>
        /// Creates a new page.
        /// </summary>
        protected virtual Page CreatePage()
        {
            // One number is taken per call; in the Middle layout both halves start with this same
            // number.
            int pageNumber = Context.GetNextPageNumber();
            Page page = null;
            Page evenPage = null;

            switch (Context.Model.Layout)
            {
            // A single page whose layout uses vertical text.
            case TypographicLayout.LeftOrRight:
                page = new Page();
                page.SetNumber(pageNumber);

                new LeftOrRightPageLayout().SetTextVertical(true).SetContext(Context).Apply(page);

                Pages.Add(page);
                Context.Document.Add(page);
                break;

            // A two-sided spread: the layout supplies the page rectangle plus left and right half
            // rectangles for the two halves.
            case TypographicLayout.Middle:
                var dual = new DualPage();
                dual.SetNumber(pageNumber);

                var layout = new MiddlePageLayout();

                layout.SetContext(Context);
                layout.Apply(dual);

                // For a left-opening book the first half takes the right rectangle, so reading
                // starts on the right.
                if (Context.Model.IsLeftOpen)
                {
                    var p1 = new Page();
                    p1.SetNumber(pageNumber);
                    p1.SetBounds(layout.RightRect);
                    dual.First = p1;

                    var p2 = new Page();
                    p2.SetNumber(pageNumber);
                    p2.SetBounds(layout.LeftRect);
                    dual.Last = p2;
                }
                else
                {
                    var p1 = new Page();
                    p1.SetNumber(pageNumber);
                    p1.SetBounds(layout.LeftRect);
                    dual.First = p1;

                    var p2 = new Page();
                    p2.SetNumber(pageNumber);
                    p2.SetBounds(layout.RightRect);
                    dual.Last = p2;
                }

                // Bounds and number of the spread are set after the halves are made.
                dual.SetBounds(layout.PageRect);
                dual.SetNumber(pageNumber);

                Pages.Add(dual.First);
                Pages.Add(dual.Last);

                Context.Document.Add(dual);

                evenPage = dual.Last;
                page = dual.First;

                // In double-page numbering the second half and the spread move up by one, e.g. 5
                // gives first 5, last 6 and spread 6.
                if (Context.IsDoublePage)
                {
                    evenPage.SetNumber(evenPage.Number + 1);
                    dual.SetNumber(evenPage.Number);
                }
                break;

            // A single page whose layout uses horizontal text.
            case TypographicLayout.TopOrBottom:
                page = new Page();
                page.SetNumber(pageNumber);
                new TopOrBottomPageLayout().SetTextVertical(false).SetContext(Context).Apply(page);
                Pages.Add(page);
                Context.Document.Add(page);
                break;
            }

            // No LastPage means this is the first page, so its bounds fix the cell size for every
            // later page and the strategies are built once.
            if (LastPage == null)
            {
                cellSize = CalculateCellSize(page.Bounds);
                Initialize();
            }

            // Both halves of a spread get a fresh cursor; single-page layouts leave evenPage null.
            InitializePage(page);

            if (evenPage != null)
            {
                InitializePage(evenPage);
            }

            return page;
        }

        /// <summary>
        /// Calculates the size of the cell.
        /// </summary>
        /// <param name="pageRect">The page rect.</param>
        /// <returns></returns>
        protected virtual Size CalculateCellSize(Rect pageRect)
        {
            // Portrait divides the width by rows and the height, less the father band, by levels.
            // For example, width 600 with 20 rows gives 30; height 800, a father size of 10
            // tripled to 30, and 5 levels give (800-30)/5 = 154. Landscape swaps the two axes.
            double pageHeight = pageRect.Height;
            double pageWidth = pageRect.Width;

            int levels = Element.Level.Count;
            int rows = Element.Rows;

            FatherElement fe = Element.Father;
            Size size = new Size();

            double fatherSize = fe.Size;
            if (fe.HasGrandpa)
            {
                fatherSize += fatherSize * 2;
            }

            if (!IsLandscape)
            {
                size.Width = pageWidth / rows;
                size.Height = (pageHeight - fatherSize) / levels;
            }
            else
            {
                size.Width = (pageWidth - fatherSize) / levels;
                size.Height = (pageHeight) / rows;
            }

            return size;
        }

        /// <summary>
        /// Initializes the specified page.
        /// </summary>
        /// <param name="page">The page.</param>
        protected virtual void InitializePage(Page page)
        {
            // Portrait right-to-left pages start at the right edge and other portrait pages at the
            // left edge; landscape pages start at the top.
            if (!IsLandscape)
            {
                page.ContentStart = IsRightToLeft ? page.Bounds.Right : page.Left;
            }
            else
            {
                page.ContentStart = page.Top;
            }

            // An index of -1 marks an empty page, so the first row GetNextRowRect returns is row
            // 0.
            page.LastCellIndex = -1;
            page.Position = page.ContentStart;
        }

        /// <summary>
        /// Forwords the step.
        /// </summary>
        /// <param name="page">The page.</param>
        protected virtual void ForwordStep(Page page)
        {
            // Moves Position one cell width, leftward when right-to-left, or one cell height in
            // landscape, then bumps LastCellIndex. The two must move together because row
            // rectangles are derived from LastCellIndex.
            if (!IsLandscape)
            {
                if (IsRightToLeft)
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
        /// Determines whether the page is requested.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="last">The last.</param>
        /// <returns>next page.</returns>
        public virtual Page Request(Node node, Page last)
        {
            // Outside the Middle layout an existing next page is reused; otherwise a page is
            // appended and recorded as the node's last page.
            if (Context.Model.Layout != TypographicLayout.Middle)
            {
                if (last.Next != null)
                {
                    last = last.Next;
                }
                else
                {
                    last = AppendPage();
                    node.LastPage = last;
                }

                return last;
            }

            // In the Middle layout a page other than the node's last page returns its existing
            // successor as-is; only the node's own last page causes a new page to be appended.
            if (!last.Equals(node.LastPage))
            {
                return last.Next;
            }

            last = AppendPage();
            node.LastPage = last;
            return last;
        }

        #region IPageBuilder

        /// <summary>
        /// Exposes the subclass's IList&lt;Page&gt; result through the interface's
        /// IEnumerable&lt;IPage&gt;.
        /// </summary>
        IEnumerable<IPage> IPageBuilder.Build()
        {
            return Build();
        }

        /// <summary>
        /// Sets the context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>
        /// A <see cref="IPageBuilder"/> that has been set.
        /// </returns>
        IPageBuilder IPageBuilder.SetContext(DocumentBuilderContext context)
        {
            // Returns this same builder, so interface callers can chain calls.
            return SetContext(context);
        }

        #endregion
        

        #region Components

        /// <summary>
        /// Gets the row rect.
        /// </summary>
        protected virtual Rect GetNextRowRect(Page page)
        {
            // Rows are placed by index LastCellIndex + 1. In portrait left-to-right, x = Left +
            // width × row. In portrait right-to-left, x = Right − (row + 1) × width; with Right
            // 600 and width 30, row 0 starts at 570. Landscape rows span the full width at Top +
            // row × height.
            Rect rect = page.Bounds;
            Rect rowRect;

            int currentRow = page.LastCellIndex + 1;

            if (!IsLandscape)
            {
                if (IsRightToLeft)
                {
                    rowRect = new Rect(page.Bounds.Right - (currentRow + 1) * CellSize.Width, page.Top, cellSize.Width, rect.Height);
                }
                else
                {
                    rowRect = new Rect(page.Left + CellSize.Width * currentRow, page.Top, cellSize.Width, rect.Height);
                }
            }
            else
            {
                rowRect = new Rect(page.Left, page.Top + currentRow * CellSize.Height, page.Width, CellSize.Height);
            }

            return rowRect;
        }

        /// <summary>
        /// Gets the title rect.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="rowRect">The row rect.</param>
        /// <returns></returns>
        protected virtual Rect GetTitleRect(Page page, out Rect rowRect)
        {
            TitleElement title = Element.Title;

            rowRect = GetNextRowRect(page);
            Rect titleRect = rowRect;

            FatherElement father = Element.Father;
            double indent = Element.Title.Indent;
            double size = father.Size;

            // When the title covers only the body area, both rectangles skip the father band,
            // which here is the plain father size without the grandpa tripling. The shift is along
            // Y in portrait and along X in landscape.
            if (title.IsBodyAreaOnly && size > 0)
            {
                if (!IsLandscape)
                {
                    titleRect.Y += size;
                    titleRect.Height -= size;

                    rowRect.Y += size;
                    rowRect.Height -= size;
                }
                else
                {
                    titleRect.X += size;
                    titleRect.Width -= size;

                    rowRect.X += size;
                    rowRect.Width -= size;
                }
            }

            // Indent shrinks only the title rectangle; rowRect keeps the full row for tagging. In
            // portrait it counts lines of font size times the family's line spacing; in landscape
            // it is indent × font size, e.g. 2 × 12 = 24.
            if (indent > 0)
            {
                if (!IsLandscape)
                {
                    size = indent * title.Font.FontSize * title.Font.GetTypeface().FontFamily.LineSpacing;
                    titleRect.Y += size;
                    titleRect.Height -= size;
                }
                else
                {
                    size = indent * title.Font.FontSize;
                    titleRect.X += size;
                    titleRect.Width -= size;
                }
            }

            return titleRect;
        }

        /// <summary>
        /// Adds the title.
        /// </summary>
        protected virtual void AddTitle(Page page)
        {
            TitleElement title = Element.Title;
            string text = title.Text;

            // Empty title text adds nothing. The text is then expanded with Context.GetProperty,
            // and an empty result also skips the row, so no row is used.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (!string.IsNullOrEmpty(text))
            {
                text = StringEvaluator.Evaluate(text, Context.GetProperty);
            }

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Rect rowRect;
            Rect textRect = GetTitleRect(page, out rowRect);

            // Draws the title bounds as a debug box on the page.
            page.AddDebugBox(textRect);

            MultilineTextContent content = new MultilineTextContentBuilder()
                .SetText(text)
                .SetBounds(textRect)
                .SetFont(title.Font)
                .SetLineSpacing(title.LineSpacing)
                .SetLineAlignment(title.LineAlignment)
                .SetAlignment(title.Alignment)
                .SetDirectionVertical(!IsLandscape)
                .SetRightToLeft(IsRightToLeft)
                .Build();

            page.Add(content);

            // After the step LastCellIndex equals the row index rowRect was computed for, so the
            // tagged row and the rectangle match.
            ForwordStep(page);

            page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, rowRect, RowType.Title));

            // The body starts after the title, so later content begins at the new Position and the
            // start index skips the title row.
            page.ContentStart = page.Position;
            page.StartCellIndex += 1;

            eventListener.TitleAdded(page);
        }

        /// <summary>
        /// Gets the level rect.
        /// </summary>
        /// <param name="rowRect">The row rect.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        protected virtual Rect GetLevelRect(Rect rowRect, int index)
        {
            // Level cells are offset past the father band, tripled with a grandpa. In portrait
            // they stack down the row: with Top 50, offset 30 and height 154, index 2 gives 50 +
            // 30 + 308 = 388. In landscape they run across it.
            double offsetValue = Element.Father.Size;

            if (Element.Father.HasGrandpa)
            {
                offsetValue += 2 * offsetValue;
            }

            if (!IsLandscape)
            {
                double top = index * CellSize.Height + rowRect.Top + offsetValue;
                return new Rect(rowRect.Left, top, rowRect.Width, CellSize.Height);
            }

            double y = rowRect.Left + offsetValue + index * cellSize.Width;
            return new Rect(y, rowRect.Top, cellSize.Width, rowRect.Height);
        }

        /// <summary>
        /// Adds the levels.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="group">The group.</param>
        protected virtual void AddLevels(Page page, MemberGroup group)
        {
            LevelElement level = Element.Level;
            Rect rowRect = GetNextRowRect(page);

            // Each row shows Level.Count consecutive levels starting at group.Start, one per cell.
            for (int i = 0; i < level.Count; i++)
            {
                int currentLevel = group.Start + i;
                Rect rect = GetLevelRect(rowRect, i);
                page.AddDebugBox(rect);
                IEnumerable<IContent> contents = levelBuilderFactory.Create()
                    .SetContext(Context)
                    .SetBounds(rect)
                    .SetLevel(currentLevel)
                    .SetDirectionVertical(!IsLandscape)
                    .SetElement(level)
                    .Build();

                // A null result from the level builder skips that cell but keeps its position.
                if (contents != null)
                {
                    page.AddRange(contents);
                }
            }

            ForwordStep(page);
            page.LastGroup = group;
            page.TaggedRows.Add(new TaggedRow(page.LastCellIndex, rowRect, RowType.Levels));

            eventListener.LevelsAdded(page);

            // A levels row in the first two rows, e.g. index 1 after a title at 0, becomes part of
            // the header, so ContentStart moves past it.
            if (page.LastCellIndex <= 1)
            {
                page.ContentStart = page.Position;
                page.StartCellIndex += 1;
            }

            SecondaryLevelElement sse = level.Secondary;

            // A standalone secondary row follows only if it is enabled and its start falls within
            // this group; added within the first three rows, it also joins the header.
            if (sse.IsEnabled && sse.IsStandalone && sse.Start <= group.End)
            {
                if (AddSecondaryLevels(page, group) != null)
                {
                    if (page.LastCellIndex <= 2)
                    {
                        page.ContentStart = page.Position;
                        page.StartCellIndex += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Requests and adds secondary levels.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="group">The group.</param>
        /// <returns></returns>
        protected virtual TaggedRow AddSecondaryLevels(Page page, MemberGroup group)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            LevelElement levelElement = Element.Level;
            SecondaryLevelElement secondary = levelElement.Secondary;

            Rect rowRect = GetNextRowRect(page);
            TaggedRow taggedRow;

            for (int i = 0; i < levelElement.Count; i++)
            {
                // Maps a cell to a secondary level: group.Start + i − secondary.Start, skipped if
                // negative, then offset by secondary.First. With Start 10, secondary.Start 12 and
                // First 1, i = 0 gives −2 and is skipped, while i = 3 gives 1 + 1 = 2.
                int level = group.Start + i - secondary.Start;

                // Only non-negative results need to be rendered.
                if (level >= 0)
                {
                    level += secondary.First;
                    Rect rect = GetLevelRect(rowRect, i);
                    IEnumerable<IContent> contents = levelBuilderFactory.CreateSecondary()
                        .SetContext(Context)
                        .SetBounds(rect)
                        .SetLevel(level)
                        .SetDirectionVertical(!IsLandscape)
                        .SetElement(levelElement)
                        .Build();

                    if (contents != null)
                    {
                        page.AddRange(contents);
                    }
                }
            }

            // The row is used up even when every cell was skipped, so the cursor and tag stay in
            // step with the layout.
            ForwordStep(page);
            page.LastGroup = group;
            taggedRow = new TaggedRow(page.LastCellIndex, rowRect, RowType.Levels);
            page.TaggedRows.Add(taggedRow);
            return taggedRow;
        }

        #endregion
    }
}
