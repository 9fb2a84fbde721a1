/*
 * Holds the settings of one layout element: font, line, index, size, two alignments, orientation,
 * format and several flags. Each setter raises a change notification so that bound editors
 * refresh. ReadXml and WriteXml store the scalar settings as attributes on one XML element, and
 * the nested FontElement shares that same attribute list. The line and index settings travel as
 * child elements named Line and Index. The constructor creates the font, line and index objects,
 * and no setter replaces them, so editors and the XML code always work on those same instances.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 谱名
    /// </summary>
    public class FatherElement : BaseElement
    {
        /// <summary>
        /// 默认字体大小
        /// </summary>
        private const double DefaultFatherSize = 15;

        /// <summary>
        /// Shared by every instance and returned as-is by FormatSource: each entry pairs a display
        /// label with one of the four FatherFormat values for a picker.
        /// </summary>
        private static readonly List<LorneTro.Utils.DictionaryItem<FatherFormat>> formatSource = new List<LorneTro.Utils.DictionaryItem<FatherFormat>>()
        {
            new LorneTro.Utils.DictionaryItem<FatherFormat>("谱名", FatherFormat.Default),
            new LorneTro.Utils.DictionaryItem<FatherFormat>("谱名加行号", FatherFormat.PuMingWithHang),
            new LorneTro.Utils.DictionaryItem<FatherFormat>("行号", FatherFormat.Hang),
            new LorneTro.Utils.DictionaryItem<FatherFormat>("行号加谱名", FatherFormat.HangWithPuMing),
        };

        /// <summary>
        /// Backing fields for the properties below; ReadXml assigns them directly, so loading
        /// raises no property-change notifications.
        /// </summary>
        private FatherFormat format;
        double size;
        private bool isSideBySide;
        FontElement font;
        LineElement line;
        bool isFirstChildOnly;
        bool isAppendGong;
        bool isChildrenNewLine;
        ContentAlignment alignment;
        ContentAlignment lineAlignment;
        IndexElement index;
        TextOrientation textOrientation;
        bool hasGrandpa;

        #region 方向资源

        /// <summary>
        /// JsonIgnore keeps this shared choice list out of JSON output, since it is not part of the
        /// element's state.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<LorneTro.Utils.DictionaryItem<TextOrientation>> TextOrientationSource
        {
            get { return LorneTro.Utils.Consts.TextOrientationSource; }
        }

        #endregion

        #region 格式资源

        /// <summary>
        /// Also excluded from JSON; every instance returns the same static list.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<LorneTro.Utils.DictionaryItem<FatherFormat>> FormatSource
        {
            get { return formatSource; }
        }

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public FatherElement()
        {
            // textOrientation, isAppendGong, isChildrenNewLine and hasGrandpa are not set here, so
            // they start at their type defaults: false, or the enum's zero value.
            format = FatherFormat.Default;
            size = DefaultFatherSize;
            font = new FontElement();
            // The true argument goes to LineElement's constructor; HeaderContentElement builds its
            // border with false instead.
            line = new LineElement(true);
            isFirstChildOnly = false;
            alignment = ContentAlignment.Near;
            lineAlignment = ContentAlignment.Near;
            index = new IndexElement();
            isSideBySide = false;
        }

        /// <summary>
        /// 是否含祖先
        /// </summary>
        public virtual bool HasGrandpa
        {
            get { return hasGrandpa; }
            set
            {
                // Returns early on an unchanged value, so assigning the same value raises no
                // notification; every setter in these elements follows this pattern.
                if (hasGrandpa == value) return;
                hasGrandpa = value;
                OnPropertyChanged("HasGrandpa");
            }
        }

        /// <summary>
        /// 是否父子并列
        /// </summary>
        public virtual bool IsSideBySide
        {
            get { return isSideBySide; }
            set
            {
                if (isSideBySide == value) return;
                isSideBySide = value;
                OnPropertyChanged("IsSideBySide");
            }
        }

        /// <summary>
        /// 高度大小
        /// </summary>
        public virtual double Size
        {
            get { return size; }
            set
            {
                if (size == value) return;
                size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// 方向
        /// </summary>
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

        /// <summary>
        /// 格式
        /// </summary>
        public virtual FatherFormat Format
        {
            get { return format; }
            set
            {
                if (format == value) return;
                format = value;
                OnPropertyChanged("FatherFormat");
            }
        }

        /// <summary>
        /// Read-only: the FontElement created in the constructor is edited in place, never
        /// replaced.
        /// </summary>
        public virtual FontElement Font
        {
            get { return font; }
        }

        public virtual LineElement Line
        {
            get { return line; }
        }

        public virtual bool IsFirstChildOnly
        {
            get { return isFirstChildOnly; }
            set
            {
                if (isFirstChildOnly == value) return;
                isFirstChildOnly = value;
                OnPropertyChanged("IsFirstChildOnly");
            }
        }

        public virtual bool IsAppendGong
        {
            get { return isAppendGong; }
            set
            {
                if (isAppendGong == value) return;
                isAppendGong = value;
                OnPropertyChanged("IsAppendGong");
            }
        }

        public virtual bool IsChildrenNewLine
        {
            get { return isChildrenNewLine; }
            set
            {
                if (isChildrenNewLine == value) return;
                isChildrenNewLine = value;
                OnPropertyChanged("IsChildrenNewLine");
            }
        }

        /// <summary>
        /// 世次
        /// </summary>
        public virtual IndexElement Index
        {
            get { return index; }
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

        /// <summary>
        /// Double dispatch: calling visitor.Visit(this) here selects the visitor's FatherElement
        /// overload.
        /// </summary>
        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Every attribute has a fallback, so an element carrying only Size="18" yields size 18,
        /// all flags false, both alignments Near, and Default orientation and format.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            size = element.GetDouble("Size", DefaultFatherSize);
            isFirstChildOnly = element.GetBoolean("IsFirstChildOnly", false);
            isAppendGong = element.GetBoolean("IsAppendGong", false);
            isChildrenNewLine = element.GetBoolean("IsChildrenNewLine", false);
            alignment = element.GetEnum<ContentAlignment>("Alignment", ContentAlignment.Near);
            lineAlignment = element.GetEnum<ContentAlignment>("LineAlignment", ContentAlignment.Near);
            textOrientation = element.GetEnum<TextOrientation>("TextOrientation", TextOrientation.Default);
            format = element.GetEnum<FatherFormat>("Format", FatherFormat.Default);
            isSideBySide = element.GetBoolean("IsSideBySide", false);
            hasGrandpa = element.GetBoolean("HasGrandpa", false);
            // Font settings come from this same element's attributes, not from a child, so the
            // names FontFamily, FontSize, Foreground, IsBold and IsItalic must stay distinct from
            // the ones read above.
            font.ReadXml(element);
            var elements = element.Elements();
            string localName = null;

            // Only children named Line and Index are used and others are ignored. A missing one
            // leaves the current object unchanged, and a repeated one is passed to the same object
            // again, in document order.
            foreach (var x in elements)
            {
                localName = x.Name.LocalName;

                switch (localName)
                {
                    case "Line":
                        line.ReadXml(x);
                        break;
                    case "Index":
                        index.ReadXml(x);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes onto the element the caller has already started. All attributes, including the
        /// ones font.WriteXml adds, must come before the Line and Index child elements, because
        /// XmlWriter cannot add attributes once a child has begun.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            // Booleans are written via bool.ToString() and enums by member name, under the same
            // attribute names that ReadXml looks up.
            writer.WriteAttributeString("Size", size.ToString());
            writer.WriteAttributeString("IsFirstChildOnly", IsFirstChildOnly.ToString());
            writer.WriteAttributeString("IsAppendGong", IsAppendGong.ToString());
            writer.WriteAttributeString("IsChildrenNewLine", isChildrenNewLine.ToString());
            writer.WriteAttributeString("Alignment", alignment.ToString());
            writer.WriteAttributeString("LineAlignment", lineAlignment.ToString());
            writer.WriteAttributeString("TextOrientation", textOrientation.ToString());
            writer.WriteAttributeString("Format", format.ToString());
            writer.WriteAttributeString("IsSideBySide", isSideBySide.ToString());
            writer.WriteAttributeString("HasGrandpa", hasGrandpa.ToString());
            font.WriteXml(writer);

            if (line != null)
            {
                writer.WriteStartElement("Line");
                line.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (index != null)
            {
                writer.WriteStartElement("Index");
                index.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
