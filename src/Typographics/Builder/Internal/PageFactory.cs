/*
 * Creates the next page, or pair of pages, for the document's layout and adds it to the document.
 * The page number continues from the page given to SetLastPage when there is one, and otherwise
 * from the document's page count offset by the start number. The left-or-right and top-or-bottom
 * layouts give one page each, with vertical or horizontal text. The middle layout gives a
 * two-sided page whose halves share one number and are returned in reading order. SetContext must
 * be called before Create, because it caches the model and layout that Create reads.
 */
using System.Collections.Generic;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder.Internal
{
    internal class PageFactory
    {
        DocumentBuilderContext context;

        private TypographicLayout layout;

        private TypographicElement model;

        private Page lastPage;

        public PageFactory SetContext(DocumentBuilderContext context)
        {
            this.context = context;
            this.model = context.Model;
            this.layout = model.Layout;
            return this;
        }

        public PageFactory SetLastPage(Page lastPage)
        {
            this.lastPage = lastPage;
            return this;
        }

        public IList<Page> Create()
        {
            var page = new List<Page>();
            // Example: with no last page, 3 pages already in the document and start number 1 give
            // page 4; a last page numbered 9 gives 10.
            var number = this.lastPage != null ? (this.lastPage.Number + 1) : context.Document.PageCount + context.StartPageNumber;
            Page firstPage = null;
            // A layout value that matches no case adds nothing and returns an empty list.
            switch (this.layout)
            {
                case TypographicLayout.LeftOrRight:
                    {
                        firstPage = new Page();
                        firstPage.SetNumber(number);

                        // Left-or-right pages are laid out with vertical text, and top-or-bottom
                        // pages with horizontal text.
                        var pageLayout = new LeftOrRightPageLayout()
                            .SetTextVertical(true)
                            .SetContext(context);
                        pageLayout.Apply(firstPage);
                        page.Add(firstPage);
                        context.Document.Add(firstPage);
                    }

                    break;
                case TypographicLayout.Middle:
                    {
                        var dualPage = new DualPage();
                        dualPage.SetNumber(number);
                        var pageLayout = new MiddlePageLayout();
                        pageLayout.SetContext(context);
                        pageLayout.Apply(dualPage);
                        // For a left-opening book the right half comes first; otherwise the left
                        // half does. Both halves and the dual page carry the same number.
                        if (context.Model.IsLeftOpen)
                        {
                            var p = new Page();
                            p.SetNumber(number);
                            p.SetBounds(pageLayout.RightRect);
                            dualPage.First = p;
                            p = new Page();
                            p.SetNumber(number);
                            p.SetBounds(pageLayout.LeftRect);
                            dualPage.Last = p;
                        }
                        else
                        {
                            var p = new Page();
                            p.SetNumber(number);
                            p.SetBounds(pageLayout.LeftRect);
                            dualPage.First = p;
                            p = new Page();
                            p.SetNumber(number);
                            p.SetBounds(pageLayout.RightRect);
                            dualPage.Last = p;
                        }

                        dualPage.SetBounds(pageLayout.PageRect);
                        dualPage.SetNumber(number);
                        // The halves are returned to be filled, while the document receives the
                        // dual page that holds them.
                        page.Add(dualPage.First);
                        page.Add(dualPage.Last);
                        context.Document.Add(dualPage);
                        firstPage = dualPage.First;
                    }

                    break;
                case TypographicLayout.TopOrBottom:
                    firstPage = new Page();
                    firstPage.SetNumber(number);
                    var tbPageLayout = new TopOrBottomPageLayout()
                        .SetTextVertical(false);
                    tbPageLayout.SetContext(context);
                    tbPageLayout.Apply(firstPage);
                    page.Add(firstPage);
                    context.Document.Add(firstPage);
                    break;
            }

            return page;
        }
    }
}
