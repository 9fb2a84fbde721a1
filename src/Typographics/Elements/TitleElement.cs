/*
 * Holds the styling of a title: alignment and line alignment, line spacing, indent, a branch
 * switch, a body-area-only flag and a line element, on top of the content settings of its base
 * class. ReadXml reads these attributes and an optional Line child, then lets the base class read
 * the same element. WriteXml writes the attributes, then the base output, then the Line child.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class TitleElement : ContentElement
    {
        protected LineElement line;
        protected bool isBodyAreaOnly;
        protected ContentAlignment alignment;
        protected ContentAlignment lineAlignment;
        protected double lineSpacing;
        /// <summary>
        /// The indent gets its 0.5 default from this initializer rather than the constructor.
        /// ReadXml uses the same value as its fallback.
        /// </summary>
        private double indent = 0.5;
        private bool isBranchEnabled;

        /// <summary>
        /// Near alignment, 1.5 line spacing and branch off match the fallbacks in ReadXml.
        /// isBodyAreaOnly starts at false, as in ReadXml.
        /// </summary>
        public TitleElement()
        {
            this.line = new LineElement(false);
            this.lineSpacing = 1.5;
            this.alignment = ContentAlignment.Near;
            this.lineAlignment = ContentAlignment.Near;
            this.isBranchEnabled = false;
        }

        /// <summary>
        /// Only code in the same assembly can assign this list. The XML methods here do not store
        /// it.
        /// </summary>
        public virtual IEnumerable<string> PropertySource { get; internal set; }

        public virtual double Indent
        {
            get { return this.indent; }
            set
            {
                if (this.indent == value) { return; }
                this.indent = value;
                this.OnPropertyChanged("Indent");
            }
        }

        public virtual bool IsBranchEnabled
        {
            get { return this.isBranchEnabled; }
            set
            {
                if (this.isBranchEnabled == value) { return; }
                this.isBranchEnabled = value;
                this.OnPropertyChanged("IsBranchEnabled");
            }
        }

        public virtual double LineSpacing
        {
            get { return this.lineSpacing; }
            set
            {
                if (this.lineSpacing == value) { return; }
                this.lineSpacing = value;
                this.OnPropertyChanged("LineSpacing");
            }
        }

        public virtual IEnumerable<double> LineSpacingSource
        {
            get { return FontUtility.LineSpacingSource; }
        }

        public virtual ContentAlignment Alignment
        {
            get { return this.alignment; }
            set
            {
                if (this.alignment == value) { return; }
                this.alignment = value;
                this.OnPropertyChanged("Alignment");
            }
        }

        public virtual ContentAlignment LineAlignment
        {
            get { return this.lineAlignment; }
            set
            {
                if (this.lineAlignment == value) { return; }
                this.lineAlignment = value;
                this.OnPropertyChanged("LineAlignment");
            }
        }


        public virtual LineElement Line
        {
            get { return this.line; }
        }

        public virtual bool IsBodyAreaOnly
        {
            get { return this.isBodyAreaOnly; }
            set
            {
                if (this.isBodyAreaOnly == value) { return; }
                this.isBodyAreaOnly = value;
                this.OnPropertyChanged("IsBodyAreaOnly");
            }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Fields are assigned directly without change notifications. Every attribute has a
        /// fallback equal to the constructor default, so a load resets them.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.isBodyAreaOnly = element.GetBoolean("IsBodyAreaOnly", false);
            this.alignment = element.GetEnum("Alignment", ContentAlignment.Near);
            this.lineAlignment = element.GetEnum("LineAlignment", ContentAlignment.Near);
            this.lineSpacing = element.GetDouble("LineSpacing", 1.5);
            this.indent = element.GetDouble("Indent", 0.5);
            this.isBranchEnabled = element.GetBoolean("IsBranchEnabled", false);
            // Only the first Line child is read. When it is absent, the line keeps its current
            // settings.
            var lineElement = element.Element("Line");
            if (lineElement != null)
            {
                this.line.ReadXml(lineElement);
            }
            // The base class reads last, from the same element.
            base.ReadXml(element);
        }

        /// <summary>
        /// Attributes go first and the base output follows. The Line child comes last because
        /// XmlWriter accepts no attributes after child content.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsBodyAreaOnly", this.isBodyAreaOnly.ToString());
            writer.WriteAttributeString("Alignment", this.alignment.ToString());
            writer.WriteAttributeString("LineAlignment", this.lineAlignment.ToString());
            writer.WriteAttributeString("LineSpacing", this.lineSpacing.ToString());
            writer.WriteAttributeString("Indent", this.indent.ToString());
            writer.WriteAttributeString("IsBranchEnabled", this.isBranchEnabled.ToString());
            base.WriteXml(writer);
            if (this.line != null)
            {
                writer.WriteStartElement("Line");
                this.line.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
