/*
 * Holds font settings (family, size, colour, bold, italic) and builds a WPF Typeface from them on
 * demand, caching it until a setter resets the cache. ReadXml and WriteXml store the settings as
 * attributes on whichever element the caller is positioned on; this is how FatherElement embeds
 * them in its own element. Clone produces a shallow copy that starts out sharing the cached
 * Typeface.
 */
using Newtonsoft.Json;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class FontElement : BaseElement, ICloneable
    {
        #region 属性

        /// <summary>
        /// Recomputed from FontUtility on every read; this property caches nothing, and neither
        /// does RecommendedFontSizes.
        /// </summary>
        public IEnumerable<string> AvailableFontFamilies
        {
            get { return FontUtility.GetFontNames(); }
        }

        public IEnumerable<double> RecommendedFontSizes
        {
            get { return FontUtility.GetFontSizes(); }
        }

        public virtual string FontFamily
        {
            get { return fontFamily; }
            set
            {
                if (fontFamily == value) return;
                // The cache is cleared so that the next GetTypeface call rebuilds with the new
                // family.
                ResetCache();
                fontFamily = value;
                OnPropertyChanged("FontFamily");
            }
        }

        private void ResetCache()
        {
            typeface = null;
        }

        /// <summary>
        /// Builds the Typeface only when the cache is null and reuses it afterwards. IsItalic picks
        /// Italic or Normal, IsBold picks Bold or Normal, and the stretch is always Normal.
        /// </summary>
        public virtual Typeface GetTypeface()
        {
            if (typeface == null)
            {
                // WPF treats a comma-separated family name as a fallback list, so characters
                // missing from FontFamily are looked up in Platform.SpecialCharacterFontName;
                // family X becomes "X," followed by that font name.
                var fontNames = new[] { FontFamily, Platform.SpecialCharacterFontName };
                var fontFamily = new FontFamily(string.Join(",", fontNames));
                var fontStyle = IsItalic ? FontStyles.Italic : FontStyles.Normal;
                var weight = IsBold ? FontWeights.Bold : FontWeights.Normal;
                typeface = new Typeface(fontFamily, fontStyle, weight, FontStretches.Normal);
            }

            return typeface;
        }

        public double FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize == value) return;
                // Font size is not an input to the Typeface, yet this setter clears the cache just
                // as the family, bold and italic setters do.
                ResetCache();
                fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public Color Foreground
        {
            get { return foreground; }
            set
            {
                // Colour is not part of the Typeface, so this setter leaves the cache alone.
                if (foreground == value) return;
                foreground = value;
                OnPropertyChanged("Foreground");
            }
        }

        public bool IsBold
        {
            get { return isBold; }
            set
            {
                if (isBold == value) return;
                ResetCache();
                isBold = value;
                OnPropertyChanged("IsBold");
            }
        }

        public bool IsItalic
        {
            get { return isItalic; }
            set
            {
                if (isItalic == value) return;
                ResetCache();
                isItalic = value;
                OnPropertyChanged("IsItalic");
            }
        }

        #endregion

        string fontFamily;
        double fontSize;
        Color foreground;
        bool isBold;
        bool isItalic;
        /// <summary>
        /// Cached result of GetTypeface; null means it must be rebuilt on the next call.
        /// </summary>
        Typeface typeface;

        /// <summary>
        /// Defaults come from constants inherited from BaseElement, the same ones ReadXml falls
        /// back to.
        /// </summary>
        public FontElement()
        {
            foreground = DefaultForground;
            fontFamily = DefaultFontFamily;
            fontSize = DefaultFontSize;
        }

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        #region ICloneable

        /// <summary>
        /// MemberwiseClone copies every field, including the typeface reference, so the copy reuses
        /// the cached Typeface until one of its own setters resets it.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        /// <summary>
        /// Reads the given element's own attributes. A missing attribute takes the constructor's
        /// default, and IsBold and IsItalic default to false.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            fontFamily = element.GetString("FontFamily", BaseElement.DefaultFontFamily);
            fontSize = element.GetDouble("FontSize", DefaultFontSize);
            isBold = element.GetBoolean("IsBold", false);
            isItalic = element.GetBoolean("IsItalic", false);
            var hex = element.GetString("Foreground", null);

            // A missing or empty Foreground falls back to the default colour; anything else goes
            // through ColorConverter, which accepts forms such as #FF000000 or a named colour.
            if (!string.IsNullOrEmpty(hex))
            {
                foreground = (Color)ColorConverter.ConvertFromString(hex);
            }
            else
            {
                foreground = BaseElement.DefaultForground;
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("FontFamily", fontFamily);
            writer.WriteAttributeString("FontSize", fontSize.ToString());
            // For an sRGB colour, Color.ToString() yields #AARRGGBB, for example #FFFF0000 for
            // opaque red, which ColorConverter parses back in ReadXml.
            writer.WriteAttributeString("Foreground", foreground.ToString());

            // Bold and italic are written only when true; ReadXml reads a missing attribute as
            // false, so the round trip keeps their values.
            if (isBold)
            {
                writer.WriteAttributeString("IsBold", isBold.ToString());
            }

            if (isItalic)
            {
                writer.WriteAttributeString("IsItalic", isItalic.ToString());
            }
        }
    }
}
