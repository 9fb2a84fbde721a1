/*
 * Adapts an already built Document to WPF's paginator model so it can be written to XPS or
 * printed. MyDocumentPaginatorSource creates the paginator and passes itself in, so Source points
 * back at its owner. Each requested page is rendered fresh into a DrawingVisual from the
 * document's page list.
 */
using System.Windows.Documents;
using System.Windows.Media;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.ViewModels
{
    internal class MyDocumentPaginator : DocumentPaginator
    {
        private readonly MyDocumentPaginatorSource source;
        private readonly Document document;
        private System.Windows.Size size;

        public MyDocumentPaginator(MyDocumentPaginatorSource source, Document document) 
        {
            this.source = source;
            this.document = document;
            // The page size is read from the document once; setting PageSize later changes the
            // reported size and page boxes but not how the pages are drawn.
            size = new System.Windows.Size(document.PageWidth, document.PageHeight);
        }

        public override bool IsPageCountValid
        {
            // The document is fully built before pagination starts, so the page count is final
            // from the beginning.
            get { return true; }
        }

        public override int PageCount
        {
            get { return document.PageCount; }
        }

        public override System.Windows.Size PageSize
        {
            get { return size; }
            set {                
                size = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return source; }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            var visual = new DrawingVisual();
            var context = visual.RenderOpen();
            // pageNumber is zero-based, so 0 maps to Pages[0].
            document.Pages[pageNumber].Render(context);
            context.Close();
            // The content box and the bleed box both cover the whole page, starting at the origin.
            return new DocumentPage(visual, size, new System.Windows.Rect(size), new System.Windows.Rect(size));
        }
    }

    class MyDocumentPaginatorSource : IDocumentPaginatorSource
    {

        private MyDocumentPaginator paginator;

        public MyDocumentPaginatorSource(Document document) 
        {
            this.paginator = new MyDocumentPaginator(this, document);
        }

        public System.Windows.Documents.DocumentPaginator DocumentPaginator
        {
            get { return paginator; }
        }

    }
}
