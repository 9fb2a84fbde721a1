/*
 * Holds the styling for entry names in a reference table: a line spacing, a font and two index
 * elements, one for the outline and one for the details. ReadXml and WriteXml put the line spacing
 * and the font on the attributes of one XML element and give each index its own child element.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class ReferenceNameElement : BaseElement
    {
        protected double lineSpacing;
        protected FontElement font;
        protected IndexElement outlineIndex;
        protected IndexElement detailsIndex;

        public virtual IEnumerable<double> LineSpacingSource
        {
            get { return FontUtility.LineSpacingSource; }
        }

        public ReferenceNameElement()
        {
            // The same 1.2 is the fallback ReadXml uses when the LineSpacing attribute is missing.
            this.lineSpacing = 1.2;
            this.font = new FontElement();
            this.outlineIndex = new IndexElement();
            this.detailsIndex = new IndexElement();
        }

        public virtual FontElement Font
        {
            get { return this.font; }
        }

        public virtual IndexElement OutlineIndex
        {
            get { return this.outlineIndex; }
        }

        public virtual IndexElement DetailsIndex
        {
            get { return this.detailsIndex; }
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

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void ReadXml(XElement element)
        {
            // This goes through the LineSpacing setter rather than the field, so loading a
            // different value raises PropertyChanged. The font then reads from the same element's
            // attributes.
            this.LineSpacing = element.GetDouble("LineSpacing", 1.2);
            this.font.ReadXml(element);
            var subElements = element.Elements();
            string elementName = null;
            // Children are matched by local name and unknown ones are skipped. A repeated
            // OutlineIndex or DetailsIndex child is read again into the same index element. A
            // missing child leaves its index as it was.
            foreach (var subElement in subElements)
            {
                elementName = subElement.Name.LocalName;
                switch (elementName)
                {
                    case "OutlineIndex":
                        this.outlineIndex.ReadXml(subElement);
                        break;
                    case "DetailsIndex":
                        this.detailsIndex.ReadXml(subElement);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Attributes come first because XmlWriter takes them only before child content. Both index
        /// children are always written, even when they hold defaults.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("LineSpacing", this.LineSpacing.ToString());
            this.font.WriteXml(writer);
            writer.WriteStartElement("OutlineIndex");
            this.outlineIndex.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("DetailsIndex");
            this.detailsIndex.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
