/*
 * Holds the page setup of a typeset document and the tree of sub-elements that describe each page
 * part: margin, outer and inner boxes, header, footer, page number, reference table, outline,
 * details, watermark and options. The instance is persisted as XML. Save writes a Typographic root
 * whose attributes carry the scalar settings and whose children are written by each sub-element.
 * Parse builds a fresh instance and hands the root to ReadXml, which dispatches children by name.
 * Clone reuses that round trip as a deep copy, and setters raise change notifications only when a
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.IO;
using LorneTro.Commands;
using System.Windows.Input;

namespace LorneTro.Typographics.Elements
{
    public class TypographicElement : BaseElement, ICloneable
    {

        /// <summary>
        /// One collection shared by the header, the footer and the titles of the reference table,
        /// outline and details, so an entry added here is offered by all of them.
        /// </summary>
        private readonly ObservableCollection<string> propertySource = new ObservableCollection<string>();

        /// <summary>
        /// Version always reports this value, not the version field that ReadXml fills, so every
        /// saved document is written with version 1.
        /// </summary>
        private static readonly int currentVersion = 1;
        /// <summary>
        /// Keyed by each descriptor's Name and filled once by the static constructor with A4, A3
        /// and A2. The PaperKind setter looks sizes up here.
        /// </summary>
        protected static readonly Dictionary<string, PaperDescriptor> mappings = new Dictionary<string, PaperDescriptor>();

        /// <summary>
        /// Choices offered for PaperKind. The last entry has no mapping, so selecting it zeroes the
        /// size, and IsCustomizedPaperKind is true only for it.
        /// </summary>
        private static readonly string[] paperKinds = new string[] { "A4", "A3", "A2", "自定义" };

        protected string paperKind;
        protected double width;
        protected double height;
        protected bool isLeftOpen;
        private bool isSingleSided;

        protected int version;
        protected MarginElement margin;

        protected BoxElement outerBox;
        protected InnerBoxElement innerBox;

        protected HeaderElement header;
        protected HeaderElement footer;

        protected PageNumberElement pageNumber;

        protected ReferenceTableElement referenceTable;
        protected OutlineElement outline;
        protected DetailsElement details;

        protected WatermarkElement watermark;
        protected TypographicType type;

        protected bool isDoublePage;
        protected OptionsElement options;
        protected TypographicLayout layout;

        static TypographicElement()
        {
            mappings.Add(PaperDescriptor.A4.Name, PaperDescriptor.A4);
            mappings.Add(PaperDescriptor.A3.Name, PaperDescriptor.A3);
            mappings.Add(PaperDescriptor.A2.Name, PaperDescriptor.A2);
        }

        /// <summary>
        /// Defaults give an A4 page with a margin of 10, left-or-right layout and the current
        /// version. Every sub-element is created here, and ReadXml later fills these same instances
        /// rather than replacing them.
        /// </summary>
        public TypographicElement()
        {
            this.type = TypographicType.Default;
            this.layout = TypographicLayout.LeftOrRight;
            this.version = currentVersion;


            this.paperKind = "A4";
            this.width = PaperDescriptor.A4.Width;
            this.height = PaperDescriptor.A4.Height;

            this.margin = new MarginElement(10);

            this.pageNumber = new PageNumberElement();

            this.outerBox = new BoxElement();

            this.innerBox = new InnerBoxElement();

            this.header = new HeaderElement();
            // The header takes the collection through the virtual PropertySource getter while the
            // others use the field; in this class both yield the same instance.
            this.header.PropertySource = this.PropertySource;
            this.footer = new HeaderElement();
            this.footer.PropertySource = this.propertySource;

            this.referenceTable = new ReferenceTableElement();
            this.referenceTable.Title.PropertySource = this.propertySource;

            this.outline = new OutlineElement(this);
            this.outline.Title.PropertySource = this.propertySource;

            this.details = new DetailsElement(this);
            this.details.Title.PropertySource = this.propertySource;

            this.watermark = new WatermarkElement();
            this.options = new OptionsElement();

            // Swaps orientation: a page 100 wide and 200 high becomes 200 wide and 100 high. The
            // old height is copied first because the Height assignment overwrites the field before
            // Width reads it.
            this.SweepCommand = new Command(() =>
                {
                    var height = this.height;
                    this.Height = this.width;
                    this.Width = height;
                });
        }

        [JsonIgnore]
        public virtual ObservableCollection<string> PropertySource
        {
            get { return propertySource; }
        }

        [JsonIgnore]
        public virtual IEnumerable<string> PaperKindSource
        {
            get { return paperKinds; }
        }

        [JsonIgnore]
        public virtual ICommand SweepCommand { get; }

        protected List<ArtifectElement> artifests = new List<ArtifectElement>();
        [JsonIgnore]
        public virtual IEnumerable<ArtifectElement> Artifests
        {
            get { return artifests; }
        }


        public virtual TypographicType Type
        {
            get { return type; }
            set
            {
                // Like the other setters, this returns early on an unchanged value so bound views
                // are not notified needlessly.
                if (type == value)
                    return;
                type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Wraps the bytes in a stream and defers to the stream overload. A null array throws
        /// before any parsing.
        /// </summary>
        public static TypographicElement Parse(byte[] modelData)
        {
            if (modelData == null)
                throw new ArgumentNullException("modelData");
            using (MemoryStream memoryStream = new MemoryStream(modelData))
                return TypographicElement.Parse((Stream)memoryStream);
        }

        /// <summary>
        /// The document loads from the stream's current position, and malformed XML throws from
        /// XDocument.Load. Anything the XML lacks keeps either ReadXml's defaults or what the new
        /// instance's constructor set.
        /// </summary>
        public static TypographicElement Parse(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            XElement element = XDocument.Load(stream).Root;
            TypographicElement typographicElement = new TypographicElement();
            typographicElement.ReadXml(element);
            return typographicElement;
        }

        /// <summary>
        /// Same as the stream overload, but for a document already loaded; only its root element is
        /// read.
        /// </summary>
        public static TypographicElement Parse(XDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            XElement element = doc.Root;
            TypographicElement typographicElement = new TypographicElement();
            typographicElement.ReadXml(element);
            return typographicElement;
        }

        /// <summary>
        /// The writer is flushed but not closed, so the stream stays open and positioned at its
        /// end. Clone relies on this to rewind and read it back.
        /// </summary>
        public virtual void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter writer = XmlWriter.Create(stream, settings);
            writer.WriteStartElement("Typographic");
            this.WriteXml(writer);
            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>
        /// Serializes through Save into memory and returns the complete XML bytes, which
        /// Parse(byte[]) accepts back.
        /// </summary>
        public virtual byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                this.Save(stream);
                return stream.ToArray();
            }
        }

        public virtual TypographicLayout Layout
        {
            get { return this.layout; }
            set
            {
                if (this.layout == value)
                    return;
                this.layout = value;
                this.OnPropertyChanged("Layout");
            }
        }

        public virtual string PaperKind
        {
            get { return this.paperKind; }
            set
            {
                // Changing the kind also resets the size. A mapped kind copies its descriptor's
                // width and height, and any kind not in mappings, such as the last PaperKindSource
                // entry, sets both to 0.
                if (this.paperKind == value)
                    return;
                this.paperKind = value;
                this.OnPropertyChanged("PaperKind");
                // IsCustomizedPaperKind is derived from paperKind, so its notification is raised
                // here.
                this.OnPropertyChanged("IsCustomizedPaperKind");
                PaperDescriptor descriptor;
                if (mappings.TryGetValue(this.paperKind, out descriptor))
                {
                    this.Width = descriptor.Width;
                    this.Height = descriptor.Height;
                }
                else
                {
                    this.Width = 0;
                    this.Height = 0;
                }
            }
        }

        public virtual double Width
        {
            get { return this.width; }
            set
            {
                if (this.width == value)
                    return;
                this.width = value;
                this.OnPropertyChanged("Width");
            }
        }

        public virtual double Height
        {
            get { return this.height; }
            set
            {
                if (this.height == value)
                    return;
                this.height = value;
                this.OnPropertyChanged("Height");
            }
        }

        public virtual bool IsDoublePage
        {
            get { return this.isDoublePage; }
            set
            {
                if (this.isDoublePage == value)
                    return;
                this.isDoublePage = value;
                this.OnPropertyChanged("IsDoublePage");
            }
        }

        public virtual bool IsLeftOpen
        {
            get { return this.isLeftOpen; }
            set
            {
                if (this.isLeftOpen == value)
                    return;
                this.isLeftOpen = value;
                OnPropertyChanged("IsLeftOpen");
            }
        }

        public virtual bool IsSingleSided
        {
            get { return this.isSingleSided; }
            set
            {
                if (this.isSingleSided == value)
                    return;
                this.isSingleSided = value;
                OnPropertyChanged("IsSingleSided");
            }
        }

        public virtual bool IsCustomizedPaperKind
        {
            get { return this.paperKind == "自定义"; }
        }


        public virtual PageNumberElement PageNumber
        {
            get { return this.pageNumber; }
        }

        public virtual MarginElement Margin
        {
            get { return this.margin; }
        }

        public virtual BoxElement OuterBox
        {
            get { return this.outerBox; }
        }

        public virtual InnerBoxElement InnerBox
        {
            get { return this.innerBox; }
        }

        public virtual HeaderElement Header
        {
            get { return this.header; }
        }

        public virtual HeaderElement Footer
        {
            get { return this.footer; }
        }

        public virtual ReferenceTableElement ReferenceTable
        {
            get { return this.referenceTable; }
        }

        public virtual OutlineElement Outline
        {
            get { return this.outline; }
        }

        public virtual DetailsElement Details
        {
            get { return this.details; }
        }

        public virtual WatermarkElement Watermark
        {
            get { return this.watermark; }
        }

        public virtual OptionsElement Options
        {
            get { return this.options; }
        }

        public virtual int Version
        {
            get { return currentVersion; }
        }

        /// <summary>
        /// Double dispatch: the visitor's overload for TypographicElement handles this instance.
        /// </summary>
        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }
        /// <summary>
        /// Builds a new array on every call, always ordered reference table, outline, details.
        /// Artifests, by contrast, returns the artifests list.
        /// </summary>
        public virtual IEnumerable<ArtifectElement> Artifects
        {
            get
            {
                return new ArtifectElement[] { this.ReferenceTable, this.Outline, this.Details };
            }
        }

        /// <summary>
        /// Reads attributes first, then each child by local name. Unknown children are ignored, and
        /// missing ones leave the existing sub-element untouched, so on a fresh instance they keep
        /// their constructor defaults.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            // Version, layout, type and the double-page flag go straight into fields and raise no
            // notifications. Width, Height and the two side flags go through their setters.
            this.version = element.GetInt32("Version", 0);
            this.layout = element.GetEnum<TypographicLayout>("Layout", TypographicLayout.LeftOrRight);
            // When the attribute is absent this keeps the current paperKind. WriteXml calls
            // ToString on it.
            this.paperKind = element.GetString("PaperKind", this.paperKind);
            // A missing Width or Height yields 0, not the A4 size. Because paperKind was set
            // through its field, the mapping lookup is skipped and only these attributes decide
            // the size.
            this.Width = element.GetDouble("Width", 0);
            this.Height = element.GetDouble("Height", 0);
            this.IsLeftOpen = element.GetBoolean("IsLeftOpen", false);
            this.IsSingleSided = element.GetBoolean("IsSingleSided", false);
            this.type = element.GetEnum<TypographicType>("Type", TypographicType.Default);
            this.isDoublePage = element.GetBoolean("IsDoublePage", false);
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                switch (name)
                {
                    case "PageNumber":
                        this.pageNumber.ReadXml(child);
                        break;
                    case "Margin":
                        this.margin.ReadXml(child);
                        break;
                    case "OuterBox":
                        this.OuterBox.ReadXml(child);
                        break;
                    case "InnerBox":
                        this.InnerBox.ReadXml(child);
                        break;
                    case "Header":
                        this.Header.ReadXml(child);
                        break;
                    case "Footer":
                        this.footer.ReadXml(child);
                        break;
                    case "ReferenceTable":
                        this.ReferenceTable.ReadXml(child);
                        break;
                    case "Outline":
                        this.Outline.ReadXml(child);
                        break;
                    case "Details":
                        this.Details.ReadXml(child);
                        break;
                    case "Watermark":
                        this.watermark.ReadXml(child);
                        break;
                    case "Options":
                        this.options.ReadXml(child);
                        break;
                }
            }
        }

        /// <summary>
        /// All scalar settings are written as attributes before any child element, since XmlWriter
        /// accepts attributes only before content. Booleans appear as True or False.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Layout", this.layout.ToString());
            writer.WriteAttributeString("PaperKind", this.paperKind.ToString());
            writer.WriteAttributeString("Width", this.Width.ToString());
            writer.WriteAttributeString("Height", this.Height.ToString());
            writer.WriteAttributeString("IsLeftOpen", this.IsLeftOpen.ToString());
            writer.WriteAttributeString("IsSingleSided", this.IsSingleSided.ToString());
            writer.WriteAttributeString("Version", this.Version.ToString());
            writer.WriteAttributeString("Type", this.type.ToString());
            writer.WriteAttributeString("IsDoublePage", this.isDoublePage.ToString());
            // Each sub-element is written as a named child only when non-null. ReadXml matches
            // children by name, so their order here does not matter for reading.
            if (this.margin != null)
            {
                writer.WriteStartElement("Margin");
                this.margin.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.OuterBox != null)
            {
                writer.WriteStartElement("OuterBox");
                this.OuterBox.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.InnerBox != null)
            {
                writer.WriteStartElement("InnerBox");
                this.InnerBox.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.Header != null)
            {
                writer.WriteStartElement("Header");
                this.Header.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.Footer != null)
            {
                writer.WriteStartElement("Footer");
                this.Footer.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.ReferenceTable != null)
            {
                writer.WriteStartElement("ReferenceTable");
                this.ReferenceTable.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.Outline != null)
            {
                writer.WriteStartElement("Outline");
                this.Outline.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.Details != null)
            {
                writer.WriteStartElement("Details");
                this.Details.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.watermark != null)
            {
                writer.WriteStartElement("Watermark");
                this.watermark.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.pageNumber != null)
            {
                writer.WriteStartElement("PageNumber");
                this.pageNumber.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.options != null)
            {
                writer.WriteStartElement("Options");
                this.options.WriteXml(writer);
                writer.WriteEndElement();
            }

        }

        /// <summary>
        /// Deep copy by XML round trip. After Save the stream sits at its end, so it is rewound
        /// before Parse. The copy shares no objects with the original and is a new
        /// TypographicElement built by Parse, whatever the runtime type of this instance.
        /// </summary>
        public virtual object Clone()
        {
            using (var ms = new MemoryStream())
            {
                this.Save(ms);
                ms.Position = 0;
                return TypographicElement.Parse(ms);
            }
        }
    }
}
