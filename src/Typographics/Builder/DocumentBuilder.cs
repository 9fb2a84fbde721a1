/*
 * Assembles a whole Document from a typographic model, a genealogy, options and a progress
 * monitor, each set through chainable setters. Build sizes the document, resolves the watermark,
 * wraps everything in a DocumentBuilderContext and runs the reference table builder when it is
 * enabled. It then picks outline and details builders by the model's type, running the outline one
 * first. The builders receive only the context, their return values are dropped, and the document
 * given to the context is what Build returns.
 */
using System;
using System.Linq;
using LorneTro.Data;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Renderers;

namespace LorneTro.Typographics.Builder {
    /// <summary>
    /// Each setter returns this for chaining, and only SetGenealogy rejects null. Options must be
    /// set before Build, which reads DefaultAncestorName from them.
    /// </summary>
    public class DocumentBuilder {
        /// <summary>
        /// 排版模型
        /// </summary>
        protected TypographicElement model;

        /// <summary>
        /// 选项
        /// </summary>
        protected DocumentBuilderOptions options;

        /// <summary>
        /// 进度监视器
        /// </summary>
        protected IProgressMonitor progressMonitor;

        /// <summary>
        /// 家谱
        /// </summary>
        protected GenealogyDb genealogy;

        public virtual DocumentBuilder SetProgressMonitor(IProgressMonitor progressMonitor) {
            this.progressMonitor = progressMonitor;
            return this;
        }

        public virtual DocumentBuilder SetGenealogy(GenealogyDb genealogy) {
            if (genealogy == null) {
                throw new ArgumentNullException("genealogy");
            }
            this.genealogy = genealogy;
            return this;
        }

        public virtual DocumentBuilder SetModel(TypographicElement model) {
            this.model = model;
            return this;
        }

        public virtual DocumentBuilder SetOptions(DocumentBuilderOptions options) {
            this.options = options;
            return this;
        }

        public virtual Document Build() {
            double width = model.Width;
            double height = model.Height;
            Document document = new Document(width, height, model.Layout);
            var watermarkElement = model.Watermark;
            // A System watermark on the model defers to the options' watermark; if that one is
            // None or System as well, no watermark is drawn. Any other model watermark that is not
            // None is used as it is.
            if (watermarkElement.Type == WatermarkType.System) {
                watermarkElement = options.Watermark;
                if (watermarkElement.Type == WatermarkType.None || watermarkElement.Type == WatermarkType.System) {
                    watermarkElement = null;
                }
            }
            if (watermarkElement != null && watermarkElement.Type != WatermarkType.None) {
                document.WatermarkRenderer = new WatermarkRenderer(watermarkElement);
            }
            DocumentBuilderContext context = new DocumentBuilderContext()
                .SetOptions(options)
                .SetModel(model)
                .SetDocument(document)
                .SetGenealogy(genealogy)
                .SetProgressMonitor(progressMonitor)
                .SetDefaultAncestorName(options.DefaultAncestorName);
            // pageOffset becomes the last reference page's number plus one, so 12 gives 13, or 1
            // when the reference table produced no pages.
            int pageOffset = 0;
            // Builds Reference Table 
            if (model.ReferenceTable.IsEnabled) {
                var referencePages = new ReferenceTableBuilder()
                    .SetContext(context)
                    .Build();
                var lastReferencePage = referencePages.LastOrDefault();
                if (lastReferencePage != null) {
                    pageOffset = lastReferencePage.Number;
                }
                pageOffset += 1;
            }
            var outline = model.Outline;
            var details = model.Details;
            // The model type picks the builders. Outline always runs before details, and a type
            // not listed here builds no content.
            switch (model.Type) {
            case TypographicType.Default:
                if (outline.IsEnabled) {
                    new DefaultPedigreeBuilder().SetContext(context).Build();
                }
                if (details.IsEnabled) {
                    // Default details are laid out with a single level.
                    details.Level.Count = 1;
                    new DefaultDetailsBuilder().SetContext(context).Build();
                }
                break;
            case TypographicType.Hierarchy:
                // Hierarchy details are always laid out in portrait.
                details.IsLandscape = false;
                if (outline.IsEnabled) {
                    new OneFamilyPedigreeBuilder().SetContext(context).Build();
                }
                if (details.IsEnabled) {
                    new HierarchyDetailsBuilder().SetContext(context).Build();
                }
                break;
            case TypographicType.OneFamily:
                if (outline.IsEnabled) {
                    new OneFamilyPedigreeBuilder().SetContext(context).Build();
                }
                if (details.IsEnabled) {
                    new OneFamilyDetailsBuilder().SetContext(context).Build();
                }
                break;
            case TypographicType.OneFamilyMixed:
                // Mixed mode ignores the outline and details enabled flags. The details take the
                // outline's orientation and row count with one level, and a single builder lays
                // out both.
                details.IsLandscape = outline.IsLandscape;
                details.Rows = outline.Rows;
                details.Level.Count = 1;
                new OneFamilyMixedBuilder().SetContext(context).Build();
                break;
            case TypographicType.Seniority:
                // Seniority uses the hang outline and hang details builders.
                if (outline.IsEnabled) {
                    new HangOutlineBuilder().SetContext(context).Build();
                }
                if (details.IsEnabled) {
                    details.Level.Count = 1;
                    new HangDetailsBuilder().SetContext(context).Build();
                }
                break;
            }
            return document;
        }
    }
}
