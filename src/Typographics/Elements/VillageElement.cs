/*
 * Holds the village text settings, a font and an enabled switch, exposed for binding and kept as
 * attributes on one XML element. Accept passes the element to a visitor.
 */
using LorneTro.Utils;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Models;

namespace LorneTro.Typographics.Elements
{
    public class VillageElement : BaseElement
    {
        private FontElement font;
        private bool isEnabled;

        public VillageElement()
        {
            this.font = new FontElement();
            this.isEnabled = false;
        }

        public virtual FontElement Font
        {
            get { return font; }
        }

        /// <summary>
        /// Notifies through base.OnPropertyChanged only when the value really changes.
        /// </summary>
        public virtual bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if ( isEnabled != value )
                {
                    isEnabled = value;
                    base.OnPropertyChanged("IsEnabled");
                }
            }
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// IsEnabled is read with false as its fallback, then the font reads its own attributes
        /// from the same element.
        /// </summary>
        public override void ReadXml(System.Xml.Linq.XElement element)
        {
            isEnabled = element.GetBoolean("IsEnabled", false);
            this.Font.ReadXml(element);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
            this.font.WriteXml(writer);
        }
    }
}
