/*
 * Describes a pendant glyph drawn at a given size and colour, where having no glyph means the
 * pendant is off. The shared choice list is built once in the static constructor. The Glyph setter
 * also notifies IsEnabled, because IsEnabled is derived from Glyph. ReadXml and WriteXml keep the
 * settings as attributes on the caller's element.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class PendantElement : BaseElement
    {
        private const double DefaultSize = 8;

        /// <summary>
        /// The first entry carries a null value, so choosing it clears Glyph. Every later entry
        /// labels a glyph from FontUtility.GetDefaultPendants with that glyph's own text.
        /// </summary>
        private static readonly List<DictionaryItem<char?>> pendants;

        static PendantElement()
        {
            pendants = new List<DictionaryItem<char?>>();
            pendants.Add(new DictionaryItem<char?>("==缺省吊坠==", null));

            foreach (var glyph in FontUtility.GetDefaultPendants())
            {
                pendants.Add(new DictionaryItem<char?>(glyph.ToString(), glyph));
            }
        }

        public PendantElement()
        {
            this.color = Colors.Black;
            this.size = DefaultSize;
            this.glyph = null;
        }

        #region Properties

        public virtual IEnumerable<DictionaryItem<char?>> AvailableGlyphs
        {
            get { return pendants; }
        }

        /// <summary>
        /// Calls FontUtility.GetFontSizes on every read.
        /// </summary>
        public virtual IEnumerable<double> SizeSource
        {
            get { return FontUtility.GetFontSizes(); }
        }

        protected char? glyph;

        public virtual char? Glyph
        {
            get { return this.glyph; }
            set
            {
                if (this.glyph == value)
                {
                    return;
                }

                this.glyph = value;
                this.OnPropertyChanged("Glyph");
                this.OnPropertyChanged("IsEnabled");
            }
        }

        public virtual bool IsEnabled
        {
            get { return this.glyph != null; }
        }

        protected double size;

        public virtual double Size
        {
            get { return this.size; }
            set
            {
                if (this.size == value)
                {
                    return;
                }

                this.size = value;
                this.OnPropertyChanged("Size");
            }
        }

        protected Color color;

        public virtual Color Color
        {
            get { return this.color; }
            set
            {
                if (this.color == value)
                {
                    return;
                }

                this.color = value;
                this.OnPropertyChanged("Color");
            }
        }

        #endregion Properties

        #region ITypographicVisitable Members

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion ITypographicVisitable Members

        #region IXmlPersistable Members

        /// <summary>
        /// Only the first character of the Glyph attribute is kept, and a missing or empty
        /// attribute gives null, which turns the pendant off. A missing Size gives 8, and a missing
        /// or empty Color gives black.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            var glyphString = element.GetString("Glyph", null);
            if (!string.IsNullOrEmpty(glyphString))
            {
                this.glyph = glyphString[0];
            }
            else
            {
                this.glyph = null;
            }

            this.size = element.GetDouble("Size", DefaultSize);

            var colorString = element.GetString("Color", null);
            if (!string.IsNullOrEmpty(colorString))
            {
                this.color = (Color)ColorConverter.ConvertFromString(colorString);
            }
            else
            {
                this.color = Colors.Black;
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // No attribute is written for a null glyph, and ReadXml turns its absence back into
            // null.
            if (glyph != null)
            {
                writer.WriteAttributeString("Glyph", glyph.ToString());
            }
            writer.WriteAttributeString("Size", this.size.ToString());
            writer.WriteAttributeString("Color", this.color.ToString());
        }

        #endregion IXmlPersistable Members
    }
}
