/*
 * Holds the settings for one hang text element, a font plus an alternative flag. Both are exposed
 * as change-notifying properties for binding and stored as attributes on a single XML element.
 * Accept hands the element to a visitor.
 */
using LorneTro.Utils;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Models;

namespace LorneTro.Typographics.Elements
{
    public class HangElement : BaseElement
    {
        private FontElement font;
        private bool isAlternative;

        public HangElement()
        {
            this.font = new FontElement();
        }

        public virtual FontElement Font
        {
            get { return font; }
        }

        public virtual bool IsAlternative
        {
            get { return isAlternative; }
            set
            {
                // Returns early so PropertyChanged fires only on a real change.
                if ( isAlternative == value ) return;

                isAlternative = value;
                this.OnPropertyChanged("IsAlternative");
            }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Font attributes are read from the same element as IsAlternative, so their attribute
        /// names share one set. The field is assigned directly, so no change notification fires.
        /// </summary>
        public override void ReadXml(System.Xml.Linq.XElement element)
        {
            font.ReadXml(element);
            this.isAlternative = element.GetBoolean("IsAlternative", false);
        }

        public override void WriteXml(XmlWriter writer)
        {
            font.WriteXml(writer);
            writer.WriteAttributeString("IsAlternative", isAlternative.ToString());
        }
    }
}
