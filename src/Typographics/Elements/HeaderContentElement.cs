/*
 * Extends ContentElement with header-cell layout: two alignments, text orientation, row splitting,
 * stretching, a glyph and a border line. ReadXml reads its own attributes and its Glyph and Border
 * children, then hands the same element to ContentElement.ReadXml. WriteXml writes its attributes,
 * then the base class output, then the Glyph and Border children. PropertySource is filled in from
 * outside by HeaderElement, not by this class.
 */
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;

namespace LorneTro.Typographics.Elements
{
    public class HeaderContentElement : ContentElement
    {
        #region 属性

        protected GlyphElement glyph;
        protected ContentAlignment alignment;
        protected ContentAlignment lineAlignment;
        protected LineElement border;
        protected TextOrientation textOrientation;
        protected bool splitRows;
        protected bool isStretched;

        public virtual IEnumerable<LorneTro.Utils.DictionaryItem<TextOrientation>> TextOrientationSource
        {
            get { return LorneTro.Utils.Consts.TextOrientationSource; }
        }

        /// <summary>
        /// alignment, lineAlignment, splitRows and isStretched start at their type defaults; the
        /// border LineElement is built with false, whereas FatherElement's line uses true.
        /// </summary>
        public HeaderContentElement()
        {
            glyph = new GlyphElement();
            border = new LineElement(false);
            textOrientation = TextOrientation.Default;
        }

        /// <summary>
        /// Set by HeaderElement to the header's own PropertySource when a column is created or
        /// loaded; the internal setter prevents assignment from outside the assembly.
        /// </summary>
        public virtual IEnumerable<string> PropertySource { get; internal set; }

        public virtual GlyphElement Glyph
        {
            get { return glyph; }
        }

        public virtual TextOrientation TextOrientation
        {
            get { return textOrientation; }
            set
            {
                if (textOrientation == value) return;
                textOrientation = value;
                OnPropertyChanged("TextOrientation");
            }
        }

        public virtual ContentAlignment Alignment
        {
            get { return alignment; }
            set
            {
                if (alignment == value) return;
                alignment = value;
                OnPropertyChanged("Alignment");
            }
        }

        public virtual ContentAlignment LineAlignment
        {
            get { return lineAlignment; }
            set
            {
                if (lineAlignment == value) return;
                lineAlignment = value;
                OnPropertyChanged("LineAlignment");
            }
        }

        public virtual LineElement Border
        {
            get { return border; }
        }

        public virtual bool SplitRows
        {
            get { return splitRows; }
            set
            {
                if (splitRows == value) return;
                splitRows = value;
                OnPropertyChanged("SplitRows");
            }
        }

        public virtual bool IsStretched
        {
            get { return isStretched; }
            set
            {
                if (isStretched == value) return;
                isStretched = value;
                OnPropertyChanged("IsStretched");
            }
        }

        #endregion

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Absent attributes fall back to Near, Near, Default, false and false, so an element with
        /// no attributes resets these settings.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            alignment = element.GetEnum<ContentAlignment>("Alignment", ContentAlignment.Near);
            lineAlignment = element.GetEnum<ContentAlignment>("LineAlignment", ContentAlignment.Near);
            textOrientation = element.GetEnum<TextOrientation>("TextOrientation", TextOrientation.Default);
            splitRows = element.GetBoolean("SplitRows", false);
            isStretched = element.GetBoolean("IsStretched", false);
            var elements = element.Elements();
            string localName = null;

            // Only Glyph and Border children are used here. A missing Glyph leaves the glyph as it
            // was, which for freshly created content means disabled.
            foreach (var x in elements)
            {
                localName = x.Name.LocalName;

                switch (localName)
                {
                    case "Glyph":
                        glyph.ReadXml(x);
                        break;
                    case "Border":
                        border.ReadXml(x);
                        break;
                }
            }

            // The base class reads the same element last, after the Glyph and Border children have
            // been applied.
            base.ReadXml(element);
        }

        /// <summary>
        /// Every attribute is written before any child element starts, as XmlWriter requires;
        /// base.WriteXml runs in between, so any attributes it adds still land on this element.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Alignment", alignment.ToString());
            writer.WriteAttributeString("LineAlignment", lineAlignment.ToString());
            writer.WriteAttributeString("TextOrientation", textOrientation.ToString());
            writer.WriteAttributeString("SplitRows", splitRows.ToString());
            writer.WriteAttributeString("IsStretched", isStretched.ToString());
            base.WriteXml(writer);

            // A disabled glyph is not written at all; when the file is read back, freshly created
            // content keeps its constructed, disabled glyph.
            if (glyph.IsEnabled)
            {
                writer.WriteStartElement("Glyph");
                glyph.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Border is written unconditionally, so a file produced here always carries a Border
            // child for ReadXml.
            writer.WriteStartElement("Border");
            border.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
