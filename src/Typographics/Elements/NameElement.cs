/*
 * Collects the layout settings for printing a name: size, orientation, line and character spacing,
 * indent, margin, two alignments and two female-tag flags. It also owns sub-elements for the main
 * font, a separate female-tag font, three indexes, a line and a hang, all created in the
 * constructor. Each scalar setter raises a change notification only when the value changes, while
 * sub-elements are exposed read-only and edited in place. WriteXml puts the scalars and the main
 * font's attributes on the caller's element and every other sub-element in a child element of its
 * own. ReadXml reverses this, assigning fields directly so loading raises no notifications.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class NameElement : BaseElement
    {
        /// <summary>
        /// The indent argument sets Indent. The female-tag font starts at size 8 and the line
        /// starts disabled, while size, line spacing and character spacing come from their field
        /// initializers (15, 1.5 and 1).
        /// </summary>
        public NameElement(double indent = 0)
        {
            this.indent = indent;
            this.textOrientation = LorneTro.Typographics.Elements.TextOrientation.Default;
            this.nextIndex = new IndexElement();
            this.prevIndex = new IndexElement();
            this.font = new FontElement();
            this.index = new IndexElement();
            this.femaleFont = new FontElement()
            {
                FontSize = 8d
            };
            this.line = new LineElement(false);
            this.hang = new HangElement();
        }

        #region Properties

        /// <summary>
        /// These three lists come from shared static sources and are the same for every instance.
        /// </summary>
        public virtual IEnumerable<DictionaryItem<TextOrientation>> TextOrientationSource
        {
            get { return Consts.TextOrientationSource; }
        }

        public virtual IEnumerable<double> LineSpacingSource
        {
            get { return FontUtility.LineSpacingSource; }
        }

        public virtual IEnumerable<double> CharacterSpacingSource
        {
            get { return FontUtility.CharacterSpacingSource; }
        }

        private double size = 15;

        public virtual double Size
        {
            get { return size; }
            set
            {
                if (size == value)
                {
                    return;
                }

                size = value;
                OnPropertyChanged("Size");
            }
        }

        private TextOrientation textOrientation;

        public virtual TextOrientation TextOrientation
        {
            get { return this.textOrientation; }
            set
            {
                if (this.textOrientation == value)
                {
                    return;
                }

                this.textOrientation = value;
                this.OnPropertyChanged("TextOrientation");
            }
        }

        private double lineSpacing = 1.5;

        public virtual double LineSpacing
        {
            get { return this.lineSpacing; }
            set
            {
                if (this.lineSpacing == value)
                {
                    return;
                }

                this.lineSpacing = value;
                this.OnPropertyChanged("LineSpacing");
            }
        }

        private double characterSpacing = 1;

        public virtual double CharacterSpacing
        {
            get { return this.characterSpacing; }
            set
            {
                if (this.characterSpacing == value)
                {
                    return;
                }

                this.characterSpacing = value;
                this.OnPropertyChanged("CharacterSpacing");
            }
        }

        /// <summary>
        /// The main font has no child element of its own: its attributes live on the same element
        /// as this class's own attributes.
        /// </summary>
        private FontElement font;

        public virtual FontElement Font
        {
            get { return this.font; }
        }

        private IndexElement index;

        public virtual IndexElement Index
        {
            get { return this.index; }
        }

        private IndexElement nextIndex;

        public virtual IndexElement NextIndex
        {
            get { return this.nextIndex; }
        }

        private IndexElement prevIndex;

        public virtual IndexElement PrevIndex
        {
            get { return this.prevIndex; }
        }

        private bool hasFemaleTag;

        private FontElement femaleFont;

        public virtual FontElement FemaleFont
        {
            get { return this.femaleFont; }
        }

        /// <summary>
        /// Both alignments start at the enum's default value, while ReadXml falls back to Near when
        /// the attribute is absent.
        /// </summary>
        private ContentAlignment alignment;

        private ContentAlignment lineAlignment;

        private LineElement line;

        private HangElement hang;

        public virtual HangElement Hang
        {
            get { return this.hang; }
        }

        private double indent;

        public virtual double Indent
        {
            get { return indent; }
            set
            {
                if (indent == value)
                {
                    return;
                }

                indent = value;
                OnPropertyChanged("Indent");
            }
        }

        private double margin;

        public virtual double Margin
        {
            get { return margin; }
            set
            {
                if (margin == value)
                {
                    return;
                }

                margin = value;
                OnPropertyChanged("Margin");
            }
        }

        public virtual bool HasFemaleTag
        {
            get { return this.hasFemaleTag; }
            set
            {
                if (this.hasFemaleTag == value)
                {
                    return;
                }

                this.hasFemaleTag = value;
                this.OnPropertyChanged("HasFemaleTag");
            }
        }

        private bool appendFemaleChar;

        public virtual bool AppendFemaleChar
        {
            get { return this.appendFemaleChar; }
            set
            {
                if (this.appendFemaleChar == value)
                {
                    return;
                }

                this.appendFemaleChar = value;
                this.OnPropertyChanged("AppendFemaleChar");
            }
        }

        public virtual ContentAlignment Alignment
        {
            get { return this.alignment; }
            set
            {
                if (this.alignment == value)
                {
                    return;
                }

                this.alignment = value;
                this.OnPropertyChanged("Alignment");
            }
        }

        public virtual ContentAlignment LineAlignment
        {
            get { return this.lineAlignment; }
            set
            {
                if (this.lineAlignment == value)
                {
                    return;
                }

                this.lineAlignment = value;
                this.OnPropertyChanged("LineAlignment");
            }
        }

        public virtual LineElement Line
        {
            get { return this.line; }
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
        /// Attributes are read first. A value missing from the element takes the same default as
        /// the field initializers, with Near for both alignments and false for both female flags.
        /// The main font then reads its attributes from this same element rather than from a child.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            this.indent = element.GetDouble("Indent", 0);
            this.lineSpacing = element.GetDouble("LineSpacing", 1.5);
            this.margin = element.GetDouble("Margin", 0);
            this.characterSpacing = element.GetDouble("CharacterSpacing", 1);
            this.hasFemaleTag = element.GetBoolean("HasFemaleTag", false);
            this.appendFemaleChar = element.GetBoolean("AppendFemaleChar", false);
            this.size = element.GetDouble("Size", 15);
            this.alignment = element.GetEnum<ContentAlignment>("Alignment", ContentAlignment.Near);
            this.lineAlignment = element.GetEnum<ContentAlignment>("LineAlignment", ContentAlignment.Near);
            this.textOrientation = element.GetEnum<TextOrientation>("TextOrientation", LorneTro.Typographics.Elements.TextOrientation.Default);
            this.font.ReadXml(element);

            // Children are matched by local name; unknown names are skipped, and a child that is
            // absent leaves that element with its current values, except that an absent index is
            // disabled, since indexes are saved only when enabled.
            this.index.IsEnabled = false;
            this.prevIndex.IsEnabled = false;
            this.nextIndex.IsEnabled = false;
            // Each child is routed by its local name to the sub-element that owns it. A repeated
            // name is read once per occurrence, in document order.
            var xElements = element.Elements();
            var localName = null as string;
            foreach (var xElement in xElements)
            {
                localName = xElement.Name.LocalName;
                switch (localName)
                {
                    case "Line" :
                        this.line.ReadXml(xElement);
                        break;

                    case "Index" :
                        this.index.ReadXml(xElement);
                        break;

                    case "PrevIndex" :
                        this.prevIndex.ReadXml(xElement);
                        break;

                    case "NextIndex" :
                        this.nextIndex.ReadXml(xElement);
                        break;

                    case "FemaleFont" :
                        this.femaleFont.ReadXml(xElement);
                        break;

                    case "Hang" :
                        this.hang.ReadXml(xElement);
                        break;
                }
            }
        }

        /// <summary>
        /// Order matters here. Every attribute, including those the main font adds, has to be
        /// written before the first WriteStartElement, because an XmlWriter cannot add attributes
        /// to an element once a child has started. Line, FemaleFont and Hang are written on every
        /// call.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteAttributeString("Indent", indent.ToString());
            writer.WriteAttributeString("Margin", margin.ToString());
            writer.WriteAttributeString("LineSpacing", lineSpacing.ToString());
            writer.WriteAttributeString("CharacterSpacing", characterSpacing.ToString());
            writer.WriteAttributeString("HasFemaleTag", hasFemaleTag.ToString());
            writer.WriteAttributeString("AppendFemaleChar", this.appendFemaleChar.ToString());
            writer.WriteAttributeString("Size", this.size.ToString());
            writer.WriteAttributeString("Alignment", this.alignment.ToString());
            writer.WriteAttributeString("LineAlignment", this.lineAlignment.ToString());
            writer.WriteAttributeString("TextOrientation", this.textOrientation.ToString());

            // Sits above the first child element because ReadXml reads the main font from this
            // element's own attributes.
            this.font.WriteXml(writer);

            // Line is written even when disabled, because LineElement saves its own IsEnabled
            // flag.
            writer.WriteStartElement("Line");
            this.line.WriteXml(writer);
            writer.WriteEndElement();

            // An index is saved only when enabled. On load a missing Index is disabled by ReadXml.
            if (this.index.IsEnabled)
            {
                writer.WriteStartElement("Index");
                this.index.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.prevIndex.IsEnabled)
            {
                writer.WriteStartElement("PrevIndex");
                this.prevIndex.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.nextIndex.IsEnabled)
            {
                writer.WriteStartElement("NextIndex");
                this.nextIndex.WriteXml(writer);
                writer.WriteEndElement();
            }

            // The female-tag font gets its own child element, unlike the main font. As a second
            // FontElement, its attributes would otherwise clash with the main font's attributes on
            // this element.
            writer.WriteStartElement("FemaleFont");
            this.femaleFont.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("Hang");
            this.hang.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlPersistable Members
    }
}
