/*
 * Holds a glyph setting: an enabled flag, an index, a colour and two trim flags, each raising a
 * change notification when set. ReadXml and WriteXml carry all five as attributes of one element,
 * and Glyphs exposes the list returned by FontUtility.GetGlyphs.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class GlyphElement : BaseElement
    {
        #region 属性

        /// <summary>
        /// Protected, so subclasses can read and assign these directly, bypassing the notifying
        /// setters.
        /// </summary>
        protected int index;
        protected bool isEnabled;
        protected bool isTrimStart;
        protected bool isTrimEnd;

        /// <summary>
        /// Fetched from FontUtility on every read.
        /// </summary>
        public virtual IEnumerable<GlyphDescriptor> Glyphs
        {
            get { return FontUtility.GetGlyphs(); }
        }

        public virtual bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// No range check: any int is stored, and ReadXml defaults it to 0.
        /// </summary>
        public virtual int Index
        {
            get { return index; }
            set
            {
                if (index == value) return;
                index = value;
                OnPropertyChanged("Index");
            }
        }

        public virtual Color Color
        {
            get { return color; }
            set
            {
                if (color == value) return;
                color = value;
                OnPropertyChanged("Color");
            }
        }

        public virtual bool IsTrimStart
        {
            get { return isTrimStart; }
            set
            {
                if (isTrimStart == value) return;
                isTrimStart = value;
                OnPropertyChanged("IsTrimStart");
            }
        }

        public virtual bool IsTrimEnd
        {
            get { return isTrimEnd; }
            set
            {
                if (isTrimEnd == value) return;
                isTrimEnd = value;
                OnPropertyChanged("IsTrimEnd");
            }
        }

        #endregion

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Missing attributes give disabled, index 0, black and no trimming, which matches a
        /// freshly constructed GlyphElement.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            isEnabled = element.GetBoolean("IsEnabled", false);
            index = element.GetInt32("Index", 0);
            var tmp = element.GetString("Color", null);

            // An empty or missing Color falls back to black; otherwise ColorConverter parses
            // values such as #FF0000FF.
            if (!string.IsNullOrEmpty(tmp))
            {
                color = (Color)ColorConverter.ConvertFromString(tmp);
            }
            else
            {
                color = Colors.Black;
            }

            isTrimStart = element.GetBoolean("IsTrimStart", false);
            isTrimEnd = element.GetBoolean("IsTrimEnd", false);
        }

        /// <summary>
        /// Unlike FontElement, every value is written, false flags included, so the element always
        /// carries all five attributes.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", isEnabled.ToString());
            writer.WriteAttributeString("Index", index.ToString());
            writer.WriteAttributeString("Color", color.ToString());
            writer.WriteAttributeString("IsTrimStart",
                isTrimStart.ToString());
            writer.WriteAttributeString("IsTrimEnd", isTrimEnd.ToString());
        }

        /// <summary>
        /// Initialized inline to black, the same colour ReadXml uses when no Color attribute is
        /// present.
        /// </summary>
        protected Color color = Colors.Black;
    }
}
