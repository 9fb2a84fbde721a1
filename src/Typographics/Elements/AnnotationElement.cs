/*
 * Holds the settings of a side annotation: an enable flag, a font, line spacing, alignment and a
 * ReplaceWithSpouses flag. Each setter raises PropertyChanged only when the value really changes.
 * The settings are saved and restored as attributes of one XML element. The font has no child node
 * of its own: its ReadXml and WriteXml work on this same element. ReadXml assigns the fields
 * directly, so loading raises no change events.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 旁批。
    /// </summary>
    public class AnnotationElement : BaseElement
    {
        protected bool isEnabled;
        protected FontElement font;
        protected ContentAlignment alignment;
        /// <summary>
        /// Starts at 1.5, the same value ReadXml passes to GetDouble for LineSpacing, which keeps
        /// the constructor and the load fallback in step.
        /// </summary>
        protected double lineSpacing = 1.5;
        protected bool replaceWithSpouses;

        /// <summary>
        /// 构造旁批元素。
        /// </summary>
        public AnnotationElement()
        {
            isEnabled = false;
            // The font is created once and exposed only through a getter, so callers change it in
            // place rather than replace it.
            font = new FontElement();
            alignment = ContentAlignment.Near;
        }

        /// <summary>
        /// 返回一个行距的数值集合。
        /// </summary>
        public virtual IEnumerable<double> LineSpacingSource { get { return FontUtility.LineSpacingSource; } }

        /// <summary>
        /// 是否替换夫妇为匹、孺。
        /// </summary>
        public virtual bool ReplaceWithSpouses
        {
            get { return replaceWithSpouses; }
            set
            {
                // Equal values return before notifying, so assigning the current value raises no
                // event.
                if (replaceWithSpouses == value) return;
                replaceWithSpouses = value;
                OnPropertyChanged("ReplaceWithSpouses");
            }
        }

        /// <summary>
        /// 是否起用旁批。
        /// </summary>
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
        /// 字体。
        /// </summary>
        public virtual FontElement Font { get { return font; } }

        /// <summary>
        /// 行距。
        /// </summary>
        public virtual double LineSpacing
        {
            get { return lineSpacing; }
            set
            {
                // Doubles are compared exactly: setting 1.5 over 1.5 raises nothing, while any
                // other value, even 1.5000001, is stored and announced.
                if (lineSpacing == value) return;
                lineSpacing = value;
                OnPropertyChanged("LineSpacing");
            }
        }

        /// <summary>
        /// 内容对齐方式。
        /// </summary>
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
            // Fields are assigned rather than properties, so a load raises no PropertyChanged for
            // any of these values.
            isEnabled = element.GetBoolean("IsEnabled");
            lineSpacing = element.GetDouble("LineSpacing", 1.5);
            alignment = element.GetEnum<ContentAlignment>("Alignment", ContentAlignment.Near);
            replaceWithSpouses = element.GetBoolean("ReplaceWithSpouses");
            // The font reads from this same element rather than from a child node, matching
            // WriteXml, where the font writes into the current element.
            font.ReadXml(element);
        }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", isEnabled.ToString());
            writer.WriteAttributeString("LineSpacing", lineSpacing.ToString());
            writer.WriteAttributeString("Alignment", alignment.ToString());
            writer.WriteAttributeString("ReplaceWithSpouses", replaceWithSpouses.ToString());
            // Called after this element's own attributes; whatever the font adds goes into the
            // element the caller has opened.
            font.WriteXml(writer);
        }
    }
}
