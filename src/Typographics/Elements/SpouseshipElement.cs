/*
 * Describes how spouse text is laid out: its font, text orientation, indent, and whether it starts
 * on a new line. The properties notify bindings only on change, and TextOrientationSource offers
 * the selectable orientations to the UI. The XML form puts these three attributes and the font's
 * attributes on one element, read and written in the same order.
 */
using LorneTro.Utils;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using LorneTro.Models;

namespace LorneTro.Typographics.Elements
{
    public class SpouseshipElement : BaseElement
    {
        private FontElement font;
        private TextOrientation textOrientation;
        private double indent;
        private bool newLine;

        /// <summary>
        /// Kept out of JSON output, since it returns the shared list from Consts rather than state
        /// of this instance.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<DictionaryItem<TextOrientation>> TextOrientationSource
        {
            get { return LorneTro.Utils.Consts.TextOrientationSource; }
        }

        /// <summary>
        /// A new element starts with the default orientation, zero indent and NewLine false.
        /// </summary>
        public SpouseshipElement()
        {
            this.font = new FontElement();
            this.textOrientation = TextOrientation.Default;
            this.indent = 0;
        }

        public virtual FontElement Font
        {
            get { return font; }
        }

        public virtual TextOrientation TextOrientation
        {
            get { return textOrientation; }
            set
            {
                if ( textOrientation == value ) return;

                textOrientation = value;
                this.OnPropertyChanged("TextOrientation");
            }
        }

        public virtual double Indent
        {
            get { return indent; }
            set
            {
                // Exact double comparison, so any difference, however small, counts as a change
                // and raises the event.
                if ( indent == value ) return;

                indent = value;
                this.OnPropertyChanged("Indent");
            }
        }

        public virtual bool NewLine
        {
            get { return newLine; }
            set
            {
                if ( newLine == value ) return;

                newLine = value;
                this.OnPropertyChanged("NewLine");
            }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Missing attributes are read with zero indent, the default orientation and false as
        /// fallbacks. The font then reads from the same element, so its attribute names must not
        /// clash with these three.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.indent = element.GetDouble("Indent", 0);
            this.textOrientation = element.GetEnum("TextOrientation", TextOrientation.Default);
            this.newLine = element.GetBoolean("NewLine", false);
            this.font.ReadXml(element);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Indent", this.indent.ToString());
            writer.WriteAttributeString("TextOrientation", this.textOrientation.ToString());
            writer.WriteAttributeString("NewLine", this.newLine.ToString());
            this.font.WriteXml(writer);
        }
    }
}
