/*
 * Base for view models that preview, print and export a genealogy document built from a
 * TypographicElement layout and its options. Preview builds the Document in a background action,
 * stores it in the shared result field, and then on the UI thread turns it into the fixed document
 * held by the Document property. Printing, the ShowRuler toggle and the watermark path all work
 * from that result, so Preview must run first. SaveAs may first require a payment dialog, then
 * either writes XPS directly or converts an in-memory XPS to PDF. Subclasses supply Name and
 * Model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using LorneTro.Api;
using LorneTro.Api.Models;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Typographics.Builder;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.Typographics.Views;
using LorneTro.Utils;
using LorneTro.ViewModels;
using LorneTro.Views;

namespace LorneTro.Typographics.ViewModels
{
    public abstract class PrintableViewModel : BaseViewModel, IPrintable
    {
        protected readonly IShellController controller;
        private IDocumentPaginatorSource document;
        private TypographicElement model;
        private bool showRuler;
        /// <summary>
        /// The last built document; it is null until Preview finishes and is the source for
        /// printing, ruler changes and watermarked exports.
        /// </summary>
        Document result;
        /// <summary>
        /// Shared by all instances, so the PDF library license is set at most once per process.
        /// </summary>
        static bool isLicensed = false;
        
        public abstract string Name { get; set; }
        
        public virtual void ExecuteUploadPackageAsync()
        {
            var me = Platform.User;
        }
        
        public virtual TypographicElement Model 
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// Builds a map from value to display name, preferring a non-empty alias over the name; for
        /// example, Value 2 with Name "A" and an empty Alias maps 2 to "A". Two items with the same
        /// Value make Dictionary.Add throw ArgumentException.
        /// </summary>
        internal static IDictionary<int, string> ToMap(IEnumerable<SettingsItem<int>> items)
        {
            IDictionary<int, string> dict = new Dictionary<int, string>();
            foreach (var item in items)
            {
                string name = !string.IsNullOrEmpty(item.Alias) ? item.Alias : item.Name;
                dict.Add(item.Value, name);
            }
            return dict;            
        }

        public int PageCount 
        {
            // Throws NullReferenceException if read before Preview has produced a result.
            get { return result.PageCount; }
        }

        public float UnitPrice {
            get { return 0.50f; }
        }

        public virtual OptionsElement Options
        {
            // Reads through model, so this throws if no Model has been set.
            get { return model.Options; }
        }

        string IPrintable.DocumentName 
        {
            get { return Name; }
        }

        /// <summary>
        /// Without a watermark, the document already on screen is returned as it is, including the
        /// ruler if one is shown. With a watermark, a new fixed document is built from result
        /// without the ruler.
        /// </summary>
        public IDocumentPaginatorSource CreateDocumentPaginatorSource(bool withWatermark, string watermarkText)
        {
            
            if (!withWatermark)
            {
                return document;
            }
            return result.ToFixedDocument(false, withWatermark, watermarkText);
        }

        public virtual ICommand SaveAsPdfCommand { get; private set; }

        public virtual IDocumentPaginatorSource Document
        {
            get { return document; }
            set
            {
                if (document == value)
                {
                    return;
                }
                document = value;
                OnPropertyChanged("Document");
            }
        }

        public virtual bool ShowRuler 
        {
            get { return showRuler; }
            set
            {
                if (showRuler == value)
                {
                    return;
                }
                showRuler = value;
                OnPropertyChanged("ShowRuler");
                // Toggling the ruler rebuilds the on-screen fixed document from the existing
                // result instead of running the builder again.
                if (result != null)
                {
                    InvalidateDocument(result);
                }
            }
        }

        protected PrintableViewModel(IShellController controller) 
        {
            this.controller = controller;
            // GdiPrintCommand can run only once a result exists.
            this.GdiPrintCommand = new Command(() => 
            {
                if (result != null)
                {
                    GdiHelper.Print(result);
                }
            }, () => result != null);
            this.SaveAsPdfCommand = new Command(() => 
            {

            }, () => document != null);
        }

        internal virtual void SaveAs() 
        {
            // Exporting does nothing before a preview document exists.
            if (document == null)
            {
                return;
            }
            bool withWathermark = false;
            var me = new UserProvider().GetUser(Platform.User.UserId);
            // ymzp_date is compared as text in yyyy-MM-dd form, which sorts in the same order as
            // the dates. An empty value, the all-zero placeholder, or a value earlier than today
            // sends the user through the payment dialog first.
            if (string.IsNullOrEmpty(me.ymzp_date) || (me.ymzp_date == "0000-00-00") || string.Compare(me.ymzp_date, DateTime.Now.ToString("yyyy-MM-dd")) < 0)
            {
                var pageCount = this.PageCount;
                var unitPrice = this.UnitPrice;
                var model = (PaymentViewModel)null;
                var dialog =  new PaymentDialog();
                // The payment dialog is given the current page count and the fixed unit price per
                // page.
                model = new PaymentViewModel(dialog, pageCount, unitPrice);
                dialog.Owner = this.controller.Window;
                dialog.DataContext = model;

                // The link is fetched on a worker thread so the dialog can open without waiting;
                // its values are set on the dialog's view model through the dialog's Dispatcher,
                // on the dialog's own thread.
                Task.Factory.StartNew(() => 
                {
                    RegionProvider provider = new RegionProvider();
                    LinkInfo link = provider.GetLinkInfo(35);
                    dialog.Dispatcher.Invoke(new Action(() => 
                    {
                        model.VipLinkText = link.Text;
                        model.VipLink = link.Url;
                    }));
                });
                // Cancelling the payment dialog stops the export.
                if (!dialog.ShowDialog().GetValueOrDefault())
                {
                    return;
                }
                
                // Choosing the Copy payment source makes the exported file carry a watermark.
                withWathermark = (model.Source == PaymentSource.Copy);
            }

            var fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Title = "另存为..";
            fileDialog.Filter = "PDF文件|*.pdf|XPS文件|*.xps";
            string watermarkText = "symevel 排版管理系统";
            if (fileDialog.ShowDialog(controller.Window).GetValueOrDefault())
            {
                // FilterIndex is 1-based, so 2 selects the XPS entry of the filter; any other
                // index writes a PDF.
                if (fileDialog.FilterIndex == 2)
                {
                    SaveXps(fileDialog.FileName, true, withWathermark, watermarkText);
                    this.controller.Information("保存成功");
                }
                else
                {
                    bool processed = false;
                    // A PDF is produced by first writing XPS into memory, then converting it in a
                    // background action that also disposes the stream and reports the outcome.
                    var stream = new MemoryStream();
                    SaveXps(stream, true, withWathermark, watermarkText);
                    controller.BeginAction((monitor) => 
                    {
                        processed = XpsToPdf(stream, fileDialog.FileName);
                        stream.Dispose();
                        if (processed)
                        {
                            this.controller.Information("保存成功");        
                        }
                        else
                        {
                            this.controller.Information("保存失败");
                        }
                    }, "另存为PDF文件");
                }
                this.ExecuteUploadPackageAsync();
                
            }
        }

        /// <summary>
        /// Converts the XPS data in input into a PDF file at destFileName, replacing any existing
        /// file; library errors propagate to the caller, otherwise it returns true.
        /// </summary>
        bool XpsToPdf(Stream input, string destFileName)
        {

            // Runs once per process; the flag is set only after SetLicense returns, so if it
            // throws the flag stays unset and the next call tries again.
            if (!isLicensed) 
            {
                var assembly = this.GetType().Assembly;
                // The license is copied to a seekable MemoryStream and rewound before SetLicense
                // reads it. No license ships, so the stream is null and SetLicense gets an empty
                // one, which it refuses.
                using (Stream stream = assembly.GetManifestResourceStream("LorneTro.license.xml")) 
                {
                    using (var tmp = new MemoryStream()) 
                    {
                        stream?.CopyTo(tmp);
                        tmp.Seek(0, SeekOrigin.Begin);
                        new Aspose.Page.License().SetLicense(tmp);
                    }
                }
                isLicensed = true;
            }

            // Images are stored as JPEG at full quality, and text streams are Flate-compressed.
            var setting = new Aspose.Page.XPS.Presentation.Pdf.PdfSaveOptions
            {
                JpegQualityLevel = 100,
                ImageCompression = Aspose.Page.XPS.Presentation.Pdf.PdfImageCompression.Jpeg,
                TextCompression = Aspose.Page.XPS.Presentation.Pdf.PdfTextCompression.Flate
            };
            using (var output = File.Create(destFileName))
            {
                var device = new Aspose.Page.XPS.Presentation.Pdf.PdfDevice(output);
                var loadOptions = new Aspose.Page.XPS.XpsLoadOptions();
                using (var document = new Aspose.Page.XPS.XpsDocument(input, loadOptions))
                {
                    document.Save(device, setting);
                }
                output.Flush();
            }
            return true;
        }

        void SaveXps(string fileName, bool isCompressed, bool withWathermark = false, string watermarkText = null)
        {
            // isCompressed chooses between maximum compression and no compression for the package
            // parts.
            var compression = isCompressed ? CompressionOption.Maximum : CompressionOption.NotCompressed;
            using (var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(fileName, FileAccess.Write, compression))
            {
                var source = CreateDocumentPaginatorSource(withWathermark, watermarkText);
                var xpsWriter = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                xpsWriter.Write(source.DocumentPaginator);
                xpsDocument.Close();
            }
        }

        void SaveXps(Stream output, bool isCompressed, bool withWathermark = false, string watermarkText = null)
        {
            var compression = isCompressed ? CompressionOption.Maximum : CompressionOption.NotCompressed;
            // The package is flushed and closed after the XPS document, so all parts are written
            // to output before the conversion reads it.
            var package = Package.Open(output, FileMode.Create);
            using (var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(package, compression))
            {
                var source = CreateDocumentPaginatorSource(withWathermark, watermarkText);
                var xpsWriter = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                xpsWriter.Write(source.DocumentPaginator);
                xpsDocument.Close();                
            }
            package.Flush();
            package.Close();            
        }

        public virtual void Preview()
        {
            // The Document is built in the controller's background action and then applied through
            // controller.Invoke, because the Document property is bound to the UI.
            controller.BeginAction((monitor) =>
            {
                result = CreateDocument(monitor);
                controller.Invoke(() =>
                {
                    InvalidateDocument(result);
                });
            }, "生成预览文档");
        }

        protected virtual void InvalidateDocument(Document doc)
        {
            // A missing or empty document clears the preview instead of showing zero pages.
            if (doc != null && doc.PageCount > 0)
            {
                this.Document = doc.ToFixedDocument(this.showRuler, false, null);
            }
            else
            {
                this.Document = null;
            }
        }

        void IPrintable.Print(PrintModeResult result)
        {
            if (this.result != null)
            {
                // Prints the result with GdiHelper whatever mode is passed in; before a preview
                // exists, nothing happens.
                GdiHelper.Print(this.result);
            }
        }

        /// <summary>
        /// Translates the layout options into DocumentBuilderOptions and runs the builder; the
        /// database session stays open for the whole build.
        /// </summary>
        protected virtual Document CreateDocument(IProgressMonitor monitor) 
        {
            Member ancestor = Options.Ancestor;
            OptionsElement options = Options;
            using (var db = controller.GenealogyDb.OpenSession()) 
            {
                DocumentBuilderOptions setting = new DocumentBuilderOptions();
                // Without StartByLevel, the build starts from the ancestor itself or, with
                // StartFromChildren, from its children in Ordinal order, one level lower.
                if (!options.StartByLevel)
                {
                    int rootLevel = ancestor.Level;
                    ICollection<Member> startMembers = new List<Member>();
                    if (!options.StartFromChildren)
                    {
                        startMembers.Add(ancestor);
                    }
                    else 
                    {
                        startMembers = ancestor.Children.OrderBy(x => x.Ordinal).ToList();
                        rootLevel += 1;
                    }
                    setting.Ancestors = startMembers;
                    setting.StartLevel = rootLevel;
                }
                else 
                {
                    // With StartByLevel, the start members come from MemberGroup at the configured
                    // level.
                    setting.Ancestors = MemberGroup.GetStartMembers(ancestor, options.StartLevel);
                    setting.StartLevel = options.StartLevel;
                }

                setting.StartPage = options.StartPageNumber;
                // EndLevel is counted from the ancestor's level: an ancestor at level 3 with
                // MaxLevels 4 gives 3 + 4 - 1 = 6. It stays tied to the ancestor even when the
                // build starts from the children.
                setting.EndLevel = options.MaxLevels + ancestor.Level - 1;
                setting.LevelNames = options.LevelNames;
                setting.DefaultAncestorName = options.DefaultAncestorName;

                setting.Spouseships = ToMap(db.GetSpouseships());
                setting.Relationships = ToMap(db.GetRelationships());
                setting.IndexLength = options.IndexLength;

                setting.SecondaryLevelNames = options.SecondaryLevelNames;
                setting.ReplaceMoWithZu = options.ReplaceMoWithZu;
                setting.DateToChinese = options.DateToChinese;

                var props = options.Properties;
                var dict = new Dictionary<string, string>();
                foreach (var prop in props) 
                {
                    // A later property with the same name overwrites an earlier one instead of
                    // throwing.
                    dict[prop.Name] = prop.Value;
                }
                setting.Properties = dict;

                DocumentBuilder builder = new DocumentBuilder();
                builder.SetModel(model);
                builder.SetOptions(setting);
                builder.SetGenealogy(this.controller.GenealogyDb);
                builder.SetProgressMonitor(monitor);
                return builder.Build();
            }
        }

        /// <summary>
        /// Returns the chosen print mode, or null when the dialog is cancelled or closed.
        /// </summary>
        public Nullable<PrintModeResult> ShowSelectDialog() 
        {
            var dialog = new PrintModeDialog();
            dialog.Owner = this.controller.Window;

            var model = new SelectModeViewModel(dialog);
            dialog.DataContext = model;

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                return model.Result;
            }
            return null;
        }

        public virtual ICommand GdiPrintCommand { get; private set; }

        /// <summary>
        /// Each command records its mode if it has one, sets DialogResult and closes the dialog;
        /// cancel sets DialogResult to null, so ShowDialog reports false.
        /// </summary>
        class SelectModeViewModel
        {
            private readonly PrintModeDialog dialog;

            public SelectModeViewModel(PrintModeDialog dialog) 
            {
                this.dialog = dialog;
                this.NativeCommand = new Command(() => 
                {
                    this.Result = PrintModeResult.Native;
                    this.dialog.DialogResult = true;
                    this.dialog.Close();
                }, null);
                this.GdiplusCommand = new Command(() => 
                {
                    this.Result = PrintModeResult.Gdiplus;
                    this.dialog.DialogResult = true;
                    this.dialog.Close();
                }, null);
                this.CancelCommand = new Command(() => 
                {
                    this.dialog.DialogResult = null;
                    this.dialog.Close();
                }, null);
            }

            public PrintModeResult Result { get; set; }

            public virtual ICommand NativeCommand { get; private set; }
            public virtual ICommand GdiplusCommand { get; private set; }
            public virtual ICommand CancelCommand { get; private set; }
        }        
    }
}
