/*
 * Holds the page-number settings: whether numbers are shown, where on the page they go, the format
 * string, the line spacing and an owned font. The position and format choice lists are built once
 * in the static constructor and shared by every instance. ReadXml and WriteXml keep all settings,
 * including the font's, as attributes on the caller's element. ReadXml assigns the fields
 * directly, so loading raises no change notifications.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class PageNumberElement : BaseElement
    {
        private static readonly DictionaryItem<PageNumberPosition>[] positionSource;
        private static readonly string[] formatSource;

        /// <summary>
        /// The six entries pair a display label with each PageNumberPosition, top row first. Each
        /// format string holds one {0} composite-format placeholder.
        /// </summary>
        static PageNumberElement()
        {
            positionSource = new DictionaryItem<PageNumberPosition>[]
            {
                new DictionaryItem<PageNumberPosition>("上左", PageNumberPosition.TopLeft),
                new DictionaryItem<PageNumberPosition>("上中", PageNumberPosition.TopMiddle),
                new DictionaryItem<PageNumberPosition>("上右", PageNumberPosition.TopRight),

                new DictionaryItem<PageNumberPosition>("下左", PageNumberPosition.BottomLeft),
                new DictionaryItem<PageNumberPosition>("下中", PageNumberPosition.BottomMiddle),
                new DictionaryItem<PageNumberPosition>("下右", PageNumberPosition.BottomRight)
            };
            formatSource = new string[] { "第 {0} 页", "= {0} =", "- {0} -" };
        }

        /// <summary>
        /// Starts at BottomMiddle with line spacing 1.2, no format and disabled; ReadXml falls back
        /// to the same values.
        /// </summary>
        public PageNumberElement()
        {
            this.position = PageNumberPosition.BottomMiddle;
            this.font = new FontElement();
            this.lineSpacing = 1.2;
        }

        #region Properties

        public virtual IEnumerable<DictionaryItem<PageNumberPosition>> PositionSource
        {
            get { return positionSource; }
        }

        public virtual IEnumerable<double> LineSpacingSource
        {
            get { return FontUtility.LineSpacingSource; }
        }

        public virtual IEnumerable<string> FormatSource
        {
            get { return formatSource; }
        }

        private FontElement font;

        public virtual FontElement Font
        {
            get { return font; }
        }

        private PageNumberPosition position;

        public virtual PageNumberPosition Position
        {
            get { return this.position; }
            set
            {
                if (this.position == value)
                {
                    return;
                }

                this.position = value;
                this.OnPropertyChanged("Position");
                // Also raises a change for IsEnabled, while the isEnabled field itself is left as
                // it was.
                this.OnPropertyChanged("IsEnabled");
            }
        }

        private string format;

        public virtual string Format
        {
            get { return format; }
            set
            {
                if (format == value)
                {
                    return;
                }

                format = value;
                OnPropertyChanged("Format");
            }
        }

        private double lineSpacing;

        public virtual double LineSpacing
        {
            get { return lineSpacing; }
            set
            {
                if (lineSpacing == value)
                {
                    return;
                }

                lineSpacing = value;
                OnPropertyChanged("LineSpacing");
            }
        }

        private bool isEnabled;

        public virtual bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }

                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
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

        public override void ReadXml(XElement element)
        {
            this.isEnabled = element.GetBoolean("IsEnabled", false);
            this.position = element.GetEnum<PageNumberPosition>("Position", PageNumberPosition.BottomMiddle);
            this.format = element.GetString("Format", null);
            this.lineSpacing = element.GetDouble("LineSpacing", 1.2);
            this.font.ReadXml(element);
        }

        /// <summary>
        /// The font's attributes are written onto this same element, matching ReadXml, which reads
        /// the font from the element it is given.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());

            writer.WriteAttributeString("Position", this.position.ToString());
            writer.WriteAttributeString("Format", this.format);
            // A NaN line spacing is left out, so the next ReadXml falls back to 1.2 for it.
            if (!double.IsNaN(lineSpacing))
            {
                writer.WriteAttributeString("LineSpacing", this.lineSpacing.ToString());
            }
            font.WriteXml(writer);
        }

        #endregion IXmlPersistable Members
    }
}
