/*
 * Holds how an entry's children are laid out: indents, position relative to the line, alignment
 * flags, ordinal options, separate fonts for sons and daughters, an index sub-element and the son
 * and daughter format strings, each containing a {0} slot. The static format arrays list the
 * choices offered through MaleFormats and FemaleFormats, and the instance formats start at the
 * first choice. Setters raise PropertyChanged only on a change, and Position also announces the
 * derived IsNewLine. In XML, the options and the main font share one element's attributes, while
 * the index and the daughters' font sit in Index and FemaleFont children.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示子女的排版元素。
    /// </summary>
    public class ChildrenElement : BaseElement
    {
        #region 默认值
        /// <summary>
        /// Shared read-only lists of choices; the first entry of each list is also the instance
        /// default below.
        /// </summary>
        private static readonly string[] maleFormats = new string[] { "生子{0}", "子{0}" };
        private static readonly string[] femaleFormats = new string[] { "生女{0}", "女{0}" };

        /// <summary>
        /// These start as the first entries of the static lists; ReadXml replaces them with
        /// whatever GetString returns for the attribute, with no fallback passed.
        /// </summary>
        private string maleFormat = "生子{0}";
        private string femaleFormat = "生女{0}";
        #endregion

        #region 布局
        private double indent;
        /// <summary>
        /// Counts whole characters, unlike indent, which may be fractional; ReadXml reads it with
        /// GetInt32.
        /// </summary>
        private int birthIndent;
        private bool isFarAlignment;
        private bool isSideBySide;
        private bool isFirstNewLine;
        private ChildrenPosition position;
        #endregion

        #region 子项
        private FontElement font;
        private FontElement femaleFont;
        private IndexElement index;
        #endregion

        private bool includeHang;
        private bool includeOrdinal;
        private bool ordinalWithoutSuffix;

        /// <summary>
        /// 构造子女元素。
        /// </summary>
        public ChildrenElement()
        {
            font = new FontElement();
            femaleFont = new FontElement();
            index = new IndexElement();
            // Inline is also the fallback ReadXml passes for a missing Position.
            position = ChildrenPosition.Inline;
        }

        /// <summary>
        /// 取得男性格式。
        /// </summary>
        public virtual IEnumerable<string> MaleFormats { get { return maleFormats; } }

        /// <summary>
        /// 取得女性格式。
        /// </summary>
        public virtual IEnumerable<string> FemaleFormats { get { return femaleFormats; } }

        /// <summary>
        /// 指定子女的位置是否在新行上。
        /// </summary>
        public virtual bool IsNewLine { get { return position == ChildrenPosition.NewLine; } }

        /// <summary>
        /// 接受访问者。
        /// </summary>
        /// <param name="visitor">代表排版访问者的接口实例。</param>
        public override void Accept(ITypographicVisitor visitor) { visitor.Visit(this); }

        /// <summary>
        /// 缩进字数。
        /// </summary>
        public virtual double Indent
        {
            get { return indent; }
            set
            {
                if (indent == value) return;
                indent = value;
                OnPropertyChanged("Indent");
            }
        }

        /// <summary>
        /// 生子开始时的缩进字数。
        /// </summary>
        public virtual int BirthIndent
        {
            get { return birthIndent; }
            set
            {
                if (birthIndent == value) return;
                birthIndent = value;
                OnPropertyChanged("BirthIndent");
            }
        }

        /// <summary>
        /// 子女相对于行的位置。
        /// </summary>
        public virtual ChildrenPosition Position
        {
            get { return position; }
            set
            {
                if (position == value) return;
                position = value;
                OnPropertyChanged("Position");
                // IsNewLine has no field of its own and is true only when Position is NewLine, so
                // bindings to it are told here whenever Position changes; e.g. moving from Inline
                // to NewLine flips it from false to true.
                OnPropertyChanged("IsNewLine");
            }
        }

        #region 子项
        /// <summary>
        /// 字体元素。
        /// </summary>
        public virtual FontElement Font { get { return font; } }

        /// <summary>
        /// 男性格式。“生子{0}”或“子{0}”。
        /// </summary>
        public virtual string MaleFormat
        {
            get { return maleFormat; }
            set
            {
                // Compared by string value, so setting the same text again raises nothing.
                if (maleFormat == value) return;

                maleFormat = value;
                OnPropertyChanged("MaleFormat");
            }
        }

        /// <summary>
        /// 女的字体元素。
        /// </summary>
        public virtual FontElement FemaleFont { get { return femaleFont; } }

        /// <summary>
        /// 女性格式。“生女{0}”或“女{0}”。
        /// </summary>
        public virtual string FemaleFormat
        {
            get { return femaleFormat; }
            set
            {
                if (femaleFormat == value) return;

                femaleFormat = value;
                OnPropertyChanged("FemaleFormat");
            }
        }

        /// <summary>
        /// 序号细节。
        /// </summary>
        public virtual IndexElement Index { get { return index; } }

        /// <summary>
        /// 指定多个子女时将第一个子女放在新行上。
        /// </summary>
        public virtual bool IsFirstNewLine
        {
            get { return isFirstNewLine; }
            set
            {
                if (isFirstNewLine == value) return;

                isFirstNewLine = value;
                OnPropertyChanged("IsFirstNewLine");
            }
        }

        /// <summary>
        /// 同行左右对齐。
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
        /// 最右侧对齐。
        /// </summary>
        public virtual bool IsFarAlignment
        {
            get { return isFarAlignment; }
            set
            {
                if (isFarAlignment == value) return;
                isFarAlignment = value;
                OnPropertyChanged("IsFarAlignment");
            }
        }

        /// <summary>
        /// 将类似关系的文字与子女放在一起。
        /// </summary>
        public virtual bool IncludeHang
        {
            get { return includeHang; }
            set
            {
                if (includeHang == value) return;
                includeHang = value;
                OnPropertyChanged("IncludeHang");
            }
        }

        /// <summary>
        /// 自动分配序数。
        /// </summary>
        public virtual bool IncludeOrdinal
        {
            get { return includeOrdinal; }
            set
            {
                if (includeOrdinal == value) return;
                includeOrdinal = value;
                OnPropertyChanged("IncludeOrdinal");
            }
        }

        /// <summary>
        /// 序数时优先不连接男女汉字。
        /// </summary>
        public virtual bool OrdinalWithoutSuffix
        {
            get { return ordinalWithoutSuffix; }
            set
            {
                if (ordinalWithoutSuffix == value) return;
                ordinalWithoutSuffix = value;
                OnPropertyChanged("OrdinalWithoutSuffix");
            }
        }
        #endregion

        /// <summary>
        /// 读取XML。
        /// </summary>
        /// <param name="element">XML节点。</param>
        public override void ReadXml(XElement element)
        {
            // A null element fails before any field is touched, so the settings stay as they were.
            if (element == null) throw new ArgumentNullException("element");

            // Fields are assigned directly, so a load raises no PropertyChanged, IsNewLine
            // included.
            indent = element.GetDouble("Indent");
            birthIndent = element.GetInt32("BirthIndent");
            position = element.GetEnum<ChildrenPosition>("Position", ChildrenPosition.Inline);
            isFarAlignment = element.GetBoolean("IsFarAlignment");
            isSideBySide = element.GetBoolean("IsSideBySide");
            // No fallback is passed here, unlike for Position, so a file without MaleFormat or
            // FemaleFormat gets whatever GetString gives rather than the constructor's format.
            maleFormat = element.GetString("MaleFormat");
            femaleFormat = element.GetString("FemaleFormat");
            isFirstNewLine = element.GetBoolean("IsFirstNewLine");
            includeHang = element.GetBoolean("IncludeHang");
            includeOrdinal = element.GetBoolean("IncludeOrdinal");
            ordinalWithoutSuffix = element.GetBoolean("OrdinalWithoutSuffix");
            // The main font reads this element's own attributes; the daughters' font is read only
            // from a FemaleFont child below.
            font.ReadXml(element);

            // Index and FemaleFont are matched by local name; other children are ignored, and a
            // missing one keeps its current settings.
            foreach (var item in element.Elements())
            {
                string localName = item.Name.LocalName;
                switch (localName)
                {
                    case "Index": index.ReadXml(item); break;
                    case "FemaleFont":
                        femaleFont.ReadXml(item);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            // A null writer fails with ArgumentNullException before anything is written.
            if (writer == null) throw new ArgumentNullException("writer");

            writer.WriteAttributeString("Indent", indent.ToString());
            writer.WriteAttributeString("BirthIndent", birthIndent.ToString());
            writer.WriteAttributeString("Position", position.ToString());
            writer.WriteAttributeString("IsFarAlignment", isFarAlignment.ToString());
            writer.WriteAttributeString("IsSideBySide", isSideBySide.ToString());
            // The formats are written as raw text with the braces kept, e.g. MaleFormat="生子{0}".
            writer.WriteAttributeString("MaleFormat", maleFormat);
            writer.WriteAttributeString("FemaleFormat", femaleFormat);
            writer.WriteAttributeString("IsFirstNewLine", isFirstNewLine.ToString());
            writer.WriteAttributeString("IncludeHang", includeHang.ToString());
            writer.WriteAttributeString("IncludeOrdinal", includeOrdinal.ToString());
            writer.WriteAttributeString("OrdinalWithoutSuffix", ordinalWithoutSuffix.ToString());

            // The main font writes into this element before the Index and FemaleFont children
            // start, the order XmlWriter needs for any attributes the font adds.
            font.WriteXml(writer);
            // Both children are always written, so a saved element also reloads the index and the
            // daughters' font.
            writer.WriteStartElement("Index"); index.WriteXml(writer); writer.WriteEndElement();
            writer.WriteStartElement("FemaleFont"); femaleFont.WriteXml(writer); writer.WriteEndElement();
        }
    }
}
