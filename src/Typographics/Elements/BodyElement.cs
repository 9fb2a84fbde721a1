/*
 * Holds the layout settings for the main text of an entry: flags, indents, line spacing and line
 * position, plus owned font, spouse, children and village sub-elements. Each setter raises
 * PropertyChanged only on a real change. ReadXml takes flags and numbers from attributes, passes
 * the same element to the font, then hands any Spouse, Children or Village child node to the
 * matching sub-element. WriteXml emits the same layout, with those three wrapped in their own
 * child elements. The caller opens and closes the surrounding element, as DetailsElement does with
 * Body.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示正文的排版元素。
    /// </summary>
    public class BodyElement : BaseElement
    {
        /// <summary>
        /// The sub-elements are built in the constructor and exposed only by getters, so ReadXml
        /// fills these existing objects rather than creating new ones.
        /// </summary>
        protected FontElement font;
        protected SpouseElement spouse;
        protected BodyLinePosition linePosition;
        protected ChildrenElement children;
        protected bool isInvertCharMo;
        protected bool isHistoryNewLine;
        protected bool isAppendixNewLine;
        protected double indentBefore;
        protected double indentAfter;
        protected bool toTranditional;
        protected bool nonTopRowStartsWithFather;
        protected VillageElement village;
        /// <summary>
        /// Backs StartsWithPicture; the XML attribute uses the property's spelling, not this
        /// field's.
        /// </summary>
        protected bool startsWidthPicture;
        protected bool hasNameAnnotation;
        /// <summary>
        /// Starts at 1.5, the same value ReadXml passes to GetDouble for LineSpacing.
        /// </summary>
        protected double lineSpacing = 1.5;

        /// <summary>
        /// 构造正文元素。
        /// </summary>
        public BodyElement()
        {
            font = new FontElement();
            spouse = new SpouseElement();
            // PerRow is also the fallback ReadXml passes to GetEnum for LinePosition, so a new
            // element and a load without that attribute agree.
            linePosition = BodyLinePosition.PerRow;
            children = new ChildrenElement();
            village = new VillageElement();
        }

        /// <summary>
        /// 返回一个行距的数值集合。
        /// </summary>
        public virtual IEnumerable<double> LineSpacingSource { get { return FontUtility.LineSpacingSource; } }

        /// <summary>
        /// 指定当前正文元素是否繁体。
        /// </summary>
        public virtual bool ToTranditional
        {
            get { return toTranditional; }
            set
            {
                if (toTranditional == value) return;
                toTranditional = value;
                OnPropertyChanged("ToTranditional");
            }
        }

        /// <summary>
        /// 指定当前正文是否存在名字批注。
        /// </summary>
        public virtual bool HasNameAnnotation
        {
            get { return hasNameAnnotation; }
            set
            {
                if (hasNameAnnotation == value) return;
                hasNameAnnotation = value;
                OnPropertyChanged("HasNameAnnotation");
            }
        }

        /// <summary>
        /// 指定非首行是否以父名起始。
        /// </summary>
        public virtual bool NonTopRowStartsWithFather
        {
            get { return nonTopRowStartsWithFather; }
            set
            {
                if (nonTopRowStartsWithFather == value) return;
                nonTopRowStartsWithFather = value;
                OnPropertyChanged("NonTopRowStartsWithFather");
            }
        }

        /// <summary>
        /// 指定正文是否以图片开头。
        /// </summary>
        public virtual bool StartsWithPicture
        {
            get { return startsWidthPicture; }
            set
            {
                if (startsWidthPicture == value) return;
                startsWidthPicture = value;
                OnPropertyChanged("StartsWithPicture");
            }
        }

        /// <summary>
        /// 越前缩进字数。
        /// 可为小数。
        /// 向右侧缩进为正值。
        /// </summary>
        public virtual double IndentBefore
        {
            get { return indentBefore; }
            set
            {
                if (indentBefore == value) return;
                indentBefore = value;
                OnPropertyChanged("IndentBefore");
            }
        }

        /// <summary>
        /// 越后缩进字数。
        /// 可为小数。
        /// 向左侧缩进为正值。
        /// </summary>
        public virtual double IndentAfter
        {
            get { return indentAfter; }
            set
            {
                if (indentAfter == value) return;
                indentAfter = value;
                OnPropertyChanged("IndentAfter");
            }
        }

        /// <summary>
        /// 行距。
        /// </summary>
        public virtual double LineSpacing
        {
            get { return lineSpacing; }
            set
            {
                if (lineSpacing == value) return;
                lineSpacing = value;
                OnPropertyChanged("LineSpacing");
            }
        }

        /// <summary>
        /// 字体元素。
        /// </summary>
        public virtual FontElement Font { get { return font; } }

        /// <summary>
        /// 行格式。
        /// </summary>
        public virtual BodyLinePosition LinePosition
        {
            get { return linePosition; }
            set
            {
                if (linePosition == value) return;
                linePosition = value;
                OnPropertyChanged("LinePosition");
            }
        }

        /// <summary>
        /// 配偶细节。
        /// </summary>
        public virtual SpouseElement Spouse { get { return spouse; } }

        /// <summary>
        /// 子女细节。
        /// </summary>
        public virtual ChildrenElement Children { get { return children; } }

        /// <summary>
        /// 族居细节。
        /// </summary>
        public virtual VillageElement Village { get { return village; } }

        public virtual bool IsInvertCharMo
        {
            get { return isInvertCharMo; }
            set
            {
                if (isInvertCharMo == value) return;
                isInvertCharMo = value;
                OnPropertyChanged("IsInvertCharMo");
            }
        }

        /// <summary>
        /// 指定历史内容是否另起一行。
        /// </summary>
        public virtual bool IsHistoryNewLine
        {
            get { return isHistoryNewLine; }
            set
            {
                if (isHistoryNewLine == value) return;
                isHistoryNewLine = value;
                OnPropertyChanged("IsHistoryNewLine");
            }
        }

        /// <summary>
        /// 指定附录内容是否另起一行。
        /// </summary>
        public virtual bool IsAppendixNewLine
        {
            get { return isAppendixNewLine; }
            set
            {
                if (isAppendixNewLine == value) return;
                isAppendixNewLine = value;
                OnPropertyChanged("IsAppendixNewLine");
            }
        }

        /// <summary>
        /// 接受访问者。
        /// </summary>
        /// <param name="visitor">代表排版访问者的接口实例。</param>
        public override void Accept(ITypographicVisitor visitor) { visitor.Visit(this); }

        /// <summary>
        /// 读取XML。
        /// </summary>
        /// <param name="element">XML节点。</param>
        public override void ReadXml(XElement element)
        {
            // Fields are assigned directly, so loading raises no PropertyChanged for any of these
            // settings.
            isInvertCharMo = element.GetBoolean("IsInvertCharMo");
            isHistoryNewLine = element.GetBoolean("IsHistoryNewLine");
            isAppendixNewLine = element.GetBoolean("IsAppendixNewLine");
            linePosition = element.GetEnum<BodyLinePosition>("LinePosition", BodyLinePosition.PerRow);
            lineSpacing = element.GetDouble("LineSpacing", 1.5);
            // The indents are read with no given default, which matches WriteXml leaving them out
            // when they are zero.
            indentBefore = element.GetDouble("IndentBefore");
            indentAfter = element.GetDouble("IndentAfter");
            toTranditional = element.GetBoolean("ToTranditional");
            nonTopRowStartsWithFather = element.GetBoolean("NonTopRowStartsWithFather");
            startsWidthPicture = element.GetBoolean("StartsWithPicture");
            hasNameAnnotation = element.GetBoolean("HasNameAnnotation");
            // The font shares this element's attributes instead of having its own child node,
            // unlike Spouse, Children and Village below.
            font.ReadXml(element);

            // Child nodes are matched by local name, so a namespace prefix makes no difference.
            // Unknown names are skipped. A missing Spouse, Children or Village leaves that
            // sub-element as it was, which on a reused instance means the values from before the
            // load.
            foreach (var item in element.Elements())
            {
                string localName = item.Name.LocalName;
                switch (localName)
                {
                    case "Spouse":
                        spouse.ReadXml(item);
                        break;
                    case "Children":
                        children.ReadXml(item);
                        break;
                    case "Village":
                        village.ReadXml(item);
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
            // A null writer fails here with ArgumentNullException, before any attribute is
            // written.
            if (writer == null) throw new ArgumentNullException("writer");

            // Indents are written only when nonzero, so zero values are left out; on
            // reload they read back with GetDouble's default.
            if (indentBefore != 0) writer.WriteAttributeString("IndentBefore", indentBefore.ToString());
            if (indentAfter != 0) writer.WriteAttributeString("IndentAfter", indentAfter.ToString());
            // LineSpacing and every attribute after it are written each time, even when they hold
            // their starting values.
            writer.WriteAttributeString("LineSpacing", lineSpacing.ToString());
            writer.WriteAttributeString("LinePosition", linePosition.ToString());
            // These flags are read through their virtual properties, so a subclass that overrides
            // a getter changes what is saved, while ReadXml always fills the fields.
            writer.WriteAttributeString("IsInvertCharMo", IsInvertCharMo.ToString());
            writer.WriteAttributeString("IsHistoryNewLine", IsHistoryNewLine.ToString());
            writer.WriteAttributeString("IsAppendixNewLine", IsAppendixNewLine.ToString());
            writer.WriteAttributeString("ToTranditional", ToTranditional.ToString());
            writer.WriteAttributeString("NonTopRowStartsWithFather", nonTopRowStartsWithFather.ToString());
            writer.WriteAttributeString("StartsWithPicture", StartsWithPicture.ToString());
            writer.WriteAttributeString("HasNameAnnotation", HasNameAnnotation.ToString());

            // Font output goes into the current element, ahead of the first child element; any
            // attributes it writes must come here, because XmlWriter accepts attributes only
            // before element content.
            font.WriteXml(writer);
            // Each sub-element is wrapped in a child named as ReadXml expects and writes only the
            // inside. The constructor sets all three, so unless a subclass reassigns them each
            // child is written.
            if (spouse != null) { writer.WriteStartElement("Spouse"); spouse.WriteXml(writer); writer.WriteEndElement(); }
            if (children != null) { writer.WriteStartElement("Children"); children.WriteXml(writer); writer.WriteEndElement(); }
            if (village != null) { writer.WriteStartElement("Village"); village.WriteXml(writer); writer.WriteEndElement(); }
        }
    }
}
