/*
 * Holds the styling for a spouse entry: a font, a nested spouseship element, an indent and flags
 * for new lines, placing the spouse in the name cell and leaving off the index suffix. ReadXml and
 * WriteXml put the flags, the indent and the font on one XML element's attributes and the
 * spouseship in a Spouseship child.
 */
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class SpouseElement : BaseElement
    {
        protected SpouseshipElement spouseship;
        protected FontElement font;
        protected bool bringToNameCell;
        protected double indent;
        protected bool newLine;
        protected bool isBodyNewLine;
        protected bool noIndexSuffix;

        /// <summary>
        /// isBodyNewLine and noIndexSuffix are not set here, so they start at the bool default of
        /// false, which matches their ReadXml fallbacks.
        /// </summary>
        public SpouseElement()
        {
            this.indent = 0;
            this.bringToNameCell = false;
            this.newLine = false;
            this.font = new FontElement();
            this.spouseship = new SpouseshipElement();
        }

        public virtual FontElement Font
        {
            get { return this.font; }
        }

        public virtual SpouseshipElement Spouseship
        {
            get { return spouseship; }
        }

        public virtual bool NewLine
        {
            get { return this.newLine; }
            set
            {
                if (this.newLine == value) { return; }
                this.newLine = value;
                this.OnPropertyChanged("NewLine");
            }
        }

        public virtual bool IsBodyNewLine
        {
            get { return this.isBodyNewLine; }
            set
            {
                if (this.isBodyNewLine == value){ return; }
                this.isBodyNewLine = value;
                this.OnPropertyChanged("IsBodyNewLine");
            }
        }

        public virtual bool BringToNameCell
        {
            get { return this.bringToNameCell; }
            set
            {
                if (this.bringToNameCell == value) { return; }
                this.bringToNameCell = value;
                this.OnPropertyChanged("BringToNameCell");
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

        public bool NoIndexSuffix
        {
            get { return noIndexSuffix; }
            set
            {
                if (this.noIndexSuffix == value) { return; }
                this.noIndexSuffix = value;
                this.OnPropertyChanged("NoIndexSuffix");
            }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Fields are assigned directly without change notifications. Each missing attribute falls
        /// back to 0 or false, so a load resets them all.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.indent = element.GetDouble("Indent", 0);
            this.bringToNameCell = element.GetBoolean("BringToNameCell", false);
            this.newLine = element.GetBoolean("NewLine", false);
            this.isBodyNewLine = element.GetBoolean("IsBodyNewLine", false);
            this.noIndexSuffix = element.GetBoolean("NoIndexSuffix", false);
            // The font reads from this same element's attributes, alongside the attributes read
            // above.
            this.font.ReadXml(element);
            var subElements = element.Elements();
            // Every child named Spouseship is passed to the same spouseship element in turn, and
            // others are ignored. With no such child the spouseship keeps its current settings.
            foreach (var subElement in subElements)
            {
                if (subElement.Name.LocalName == "Spouseship")
                {
                    this.spouseship.ReadXml(subElement);
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Indent", this.indent.ToString());
            writer.WriteAttributeString("BringToNameCell", this.bringToNameCell.ToString());
            writer.WriteAttributeString("NewLine", this.newLine.ToString());
            writer.WriteAttributeString("IsBodyNewLine", this.isBodyNewLine.ToString());
            writer.WriteAttributeString("NoIndexSuffix", this.noIndexSuffix.ToString());
            this.font.WriteXml(writer);
            // The Spouseship child is always written and comes after all attributes, including the
            // font's, as XmlWriter requires.
            writer.WriteStartElement("Spouseship");
            this.spouseship.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
