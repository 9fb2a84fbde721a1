/*
 * Holds the title styling of a reference table: horizontal and line alignment, line spacing,
 * indent and a border line, on top of the content settings of its base class. ReadXml loads these
 * from attributes and a Border child, then lets the base class read the same element. WriteXml
 * writes the attributes, then the base output, then the Border child.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class ReferenceTitleElement : ContentElement
    {
        public static readonly double DefaultLineSpacing = 1.5;
        public static readonly double DefaultIndent = 0.5;
        protected ContentAlignment alignment;
        protected ContentAlignment lineAlignment;
        protected LineElement border;
        protected double lineSpacing;
        protected double indent;

        /// <summary>
        /// Only code in the same assembly can assign this list. The XML methods here neither read
        /// nor write it.
        /// </summary>
        public virtual IEnumerable<string> PropertySource { get; internal set; }

        public ReferenceTitleElement()
        {
            this.lineAlignment = ContentAlignment.Center;
            this.alignment = ContentAlignment.Center;
            // The border starts as LineElement(false) with Thickness 0. Border has no setter, so
            // it is changed only through its own properties or ReadXml.
            this.border = new LineElement(false) { Thickness = 0 };
            this.lineSpacing = DefaultLineSpacing;
            this.indent = DefaultIndent;
        }

        /// <summary>
        /// Offers the same spacing list that the other elements expose as LineSpacingSource.
        /// </summary>
        public virtual IEnumerable<double> LineHeightSource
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

        public virtual LineElement Border
        {
            get { return this.border; }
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

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void ReadXml(XElement element)
        {
            this.alignment = element.GetEnum("Alignment", ContentAlignment.Center);
            this.lineAlignment = element.GetEnum("LineAlignment", ContentAlignment.Center);
            this.lineSpacing = element.GetDouble("LineSpacing", DefaultLineSpacing);
            this.indent = element.GetDouble("Indent", DefaultIndent);
            // The background field comes from the base class. It is set only when the attribute is
            // non-empty. Otherwise the current value stays, whereas ReferenceLevelElement clears
            // it in that case.
            string backgroundString = element.GetString("Background", null);
            if (!string.IsNullOrEmpty(backgroundString))
            {
                this.background = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backgroundString);
            }
            var borderElement = element.Element(XName.Get("Border"));
            if (borderElement != null)
            {
                this.border.ReadXml(borderElement);
            }
            // The base class reads last, after this class's fields are loaded from the same
            // element.
            base.ReadXml(element);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Alignment", this.alignment.ToString());
            writer.WriteAttributeString("LineAlignment", this.lineAlignment.ToString());
            writer.WriteAttributeString("Indent", this.indent.ToString());
            writer.WriteAttributeString("LineSpacing", this.lineSpacing.ToString());
            // Base output comes after this class's attributes and before the Border child element.
            base.WriteXml(writer);
            if (this.border != null)
            {
                writer.WriteStartElement("Border");
                this.border.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
