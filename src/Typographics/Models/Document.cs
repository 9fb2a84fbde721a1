/*
 * Holds a list of pages with one page size and layout, and turns them into a WPF FixedDocument
 * with one FixedPage per page and an optional watermark. The two ToXps methods write that
 * FixedDocument as XPS, either to a file path or into a caller's stream. The stream version works
 * through a package registered in PackageStore under a URI. Pages are only ever added, and ReadXml
 * can replace the page size before export.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Xml.Linq;
using LorneTro.Typographics.Elements;

namespace LorneTro.Typographics.Models
{
    /// <summary>
    /// Represents a paged document.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Initializes an instance of the Document class.
        /// </summary>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        public Document(double pageWidth, double pageHeight, TypographicLayout layout = TypographicLayout.LeftOrRight)
        {
            pages = new List<IPage>();

            PageWidth = pageWidth;
            PageHeight = pageHeight;
            Layout = layout;
        }

        protected List<IPage> pages;

        /// <summary>
        /// Set from inside the assembly; ToFixedDocument gives it to every page element.
        /// </summary>
        internal Renderers.WatermarkRenderer WatermarkRenderer { get; set; }

        public virtual int PageCount => pages.Count;

        public virtual ReadOnlyCollection<IPage> Pages => pages.AsReadOnly();

        public virtual void Add(IPage page)
        {
            pages.Add(page);
        }

        public virtual void AddRange(IEnumerable<IPage> pages)
        {
            this.pages.AddRange(pages);
        }

        /// <summary>
        /// Gets the page width.
        /// </summary>
        public virtual double PageWidth { get; protected set; }

        /// <summary>
        /// Gets the page height.
        /// </summary>
        public virtual double PageHeight { get; protected set; }

        public TypographicLayout Layout { get; }

        public virtual void ReadXml(XElement element)
        {
            // Only the two values named PageWidth and PageHeight are read; pages and layout are
            // left unchanged.
            var pageWidth = element.GetDouble("PageWidth");
            var pageHeight = element.GetDouble("PageHeight");

            this.PageWidth = pageWidth;
            this.PageHeight = pageHeight;
        }

        public virtual FixedDocument ToFixedDocument(bool showRules = false, bool withWatermark = false, string watermarkText = null)
        {
            var doc = new FixedDocument();

            foreach (var p in this.pages)
            {
                // Each page gets its own PageElement inside a FixedPage sized to the document's
                // page size, not to the page's own bounds.
                var pageElement = new PageElement(p, showRules);
                if (!withWatermark)
                {
                    pageElement.WatermarkRenderer = this.WatermarkRenderer;
                }
                else
                {
                    // When a watermark is requested, the document's renderer and the given text
                    // are wrapped together in a composite renderer.
                    pageElement.WatermarkRenderer = new Renderers.CompositeWatermarkRenderer(this.WatermarkRenderer, watermarkText);
                }

                var fixedPage = new FixedPage();
                fixedPage.Width = this.PageWidth;
                fixedPage.Height = this.PageHeight;

                fixedPage.Children.Add(pageElement);

                var pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
                doc.Pages.Add(pageContent);
            }

            return doc;
        }

        public virtual void ToXps(string fileName)
        {
            var doc = this.ToFixedDocument();
            using (var xpsDoc = new System.Windows.Xps.Packaging.XpsDocument(fileName, FileAccess.Write))
            {
                var writer = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                writer.Write(doc);

                xpsDoc.Close();
                // Closing and then removing the package from PackageStore drops the process-wide
                // entry held under the document's URI.
                PackageStore.RemovePackage(xpsDoc.Uri);
            }
        }

        public virtual void ToXps(string path, Stream stream)
        {
            // The path must form an absolute URI, since new Uri throws on a relative one. That URI
            // is the name the package is registered under.
            var uri = new Uri(path);
            var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);

            // Any package already registered under this URI is removed first, because AddPackage
            // throws on a duplicate. The XpsDocument constructor below then finds the stream's
            // package by the same URI.
            PackageStore.RemovePackage(uri);
            PackageStore.AddPackage(uri, package);
            var doc = this.ToFixedDocument();
            using (var xpsDoc = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.NotCompressed, path))
            {
                var writer = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                writer.Write(doc);

                xpsDoc.Close();
            }
            package.Flush();
        }
    }
}
