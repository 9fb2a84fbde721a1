/*
 * Provides the base for builders that create pages for a document. CreatePage numbers a new page,
 * applies the layout chosen by Layout, registers the page both in this builder's collection and in
 * the context document, and resets its cell cursor. The middle layout produces a DualPage split
 * into two halves: both halves enter the collection, while the document receives the dual page
 * itself. Subclasses supply the orientation, reading direction, cell size and Build step.
 * SetContext must be called before a page is created, because numbering and the layouts read the
 * context.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Builder.Internal;

namespace LorneTro.Typographics.Builder
{
    internal abstract class PageBuilder : IPageBuilder
    {
        /// <summary>
        /// Holds every page created here, in creation order; for the middle layout each half is
        /// stored as its own page.
        /// </summary>
        private readonly PageCollection pages = new PageCollection();
        private Page lastPage;

        public virtual TypographicLayout Layout { get; private set; }

        public virtual System.Windows.Size CellSize { get; private set; }

        public abstract bool IsLandscape { get; }

        public virtual bool IsLeftOpen { get; private set; }

        public virtual IEnumerable<Page> Pages
        {
            get
            {
                return this.pages.AsReadOnly();
            }
        }

        public abstract bool IsRightToLeft { get; }

        public virtual DocumentBuilderContext Context { get; private set; }

        /// <summary>
        /// The first page continues the document's numbering with the existing page count plus
        /// StartPageNumber, so 4 pages and a start of 1 give 5. Later pages take the last page's
        /// number plus one.
        /// </summary>
        protected virtual int GetNextPageNumber()
        {
            if (this.lastPage == null)
            {
                return this.Context.Document.PageCount + this.Context.StartPageNumber;
            }
            return this.lastPage.Number + 1;
        }

        /// <summary>
        /// Setting LastCellIndex to -1 makes the first cell index 0. ContentStart marks where cells
        /// begin: the right edge for right-to-left vertical text, the left edge for left-to-right
        /// vertical text, and the top for landscape.
        /// </summary>
        protected virtual void InitializePage(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            page.LastCellIndex = -1;
            if (!this.IsLandscape)
            {
                page.ContentStart = (this.IsRightToLeft ? page.Bounds.Right : page.Left);
                return;
            }
            page.ContentStart = page.Top;
        }

        protected virtual Page CreatePage()
        {
            int nextPageNumber = this.GetNextPageNumber();
            Page page = null;
            // A Layout value outside the three cases leaves page null, and null is returned.
            switch (this.Layout)
            {
                case TypographicLayout.LeftOrRight:
                    {
                        page = new Page();
                        page.SetNumber(nextPageNumber);
                        new LeftOrRightPageLayout().SetTextVertical(true).SetContext(this.Context).Apply(page);
                        this.pages.Add(page);
                        this.InitializePage(page);
                        this.Context.Document.Add(page);
                        break;
                    }
                case TypographicLayout.Middle:
                    {
                        DualPage dualPage = new DualPage();
                        dualPage.SetNumber(nextPageNumber);
                        MiddlePageLayout middlePageLayout = new MiddlePageLayout();
                        middlePageLayout.SetContext(this.Context);
                        middlePageLayout.Apply(dualPage);
                        // Left-open puts the right half first and the left half last; otherwise
                        // the left half comes first. Both halves and the dual page share one page
                        // number.
                        if (this.IsLeftOpen)
                        {
                            Page page2 = new Page();
                            page2.SetNumber(nextPageNumber);
                            page2.SetBounds(middlePageLayout.RightRect);
                            dualPage.First = page2;
                            page2 = new Page();
                            page2.SetNumber(nextPageNumber);
                            page2.SetBounds(middlePageLayout.LeftRect);
                            dualPage.Last = page2;
                        }
                        else
                        {
                            Page page3 = new Page();
                            page3.SetNumber(nextPageNumber);
                            page3.SetBounds(middlePageLayout.LeftRect);
                            dualPage.First = page3;
                            page3 = new Page();
                            page3.SetNumber(nextPageNumber);
                            page3.SetBounds(middlePageLayout.RightRect);
                            dualPage.Last = page3;
                        }
                        dualPage.SetBounds(middlePageLayout.PageRect);
                        dualPage.SetNumber(nextPageNumber);
                        this.pages.Add(dualPage.First);
                        this.pages.Add(dualPage.Last);
                        this.InitializePage(dualPage.First);
                        this.InitializePage(dualPage.Last);
                        this.Context.Document.Add(dualPage);
                        // Returns the first half, so the caller starts filling there.
                        page = dualPage.First;
                        break;
                    }
                case TypographicLayout.TopOrBottom:
                    {
                        nextPageNumber = this.GetNextPageNumber();
                        page = new Page();
                        page.SetNumber(nextPageNumber);
                        new TopOrBottomPageLayout().SetTextVertical(false).SetContext(this.Context).Apply(page);
                        this.pages.Add(page);
                        this.InitializePage(page);
                        this.Context.Document.Add(page);
                        break;
                    }
            }
            // CellSize is computed only when no last page is tracked, and only after the new page
            // has been laid out.
            if (this.lastPage == null)
            {
                this.CellSize = this.CalculateCellSize();
            }
            return page;
        }

        protected abstract Size CalculateCellSize();

        public virtual PageBuilder SetContext(DocumentBuilderContext context)
        {
            this.Context = context;
            return this;
        }

        /// <summary>
        /// Explicit interface form that returns the same builder.
        /// </summary>
        IPageBuilder IPageBuilder.SetContext(DocumentBuilderContext context)
        {
            return this.SetContext(context);
        }

        public abstract IEnumerable<IPage> Build();
    }
}
