/*
 * Holds the settings for a self-designation: an enable flag, a font and a line, all off or at
 * their defaults when constructed. Unlike the body and annotation fonts, this font and the line
 * each live in their own Font and Line child element, which are written and read the same way.
 */
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示自稱的排版元素。
    /// </summary>
    public class BranchElement : BaseElement
    {
        protected bool isEnabled;
        protected FontElement font;
        protected LineElement line;

        /// <summary>
        /// 构造自称元素。
        /// </summary>
        public BranchElement()
        {
            font = new FontElement();
            line = new LineElement(false);
        }

        #region 公共属性
        /// <summary>
        /// 字体元素。
        /// </summary>
        public virtual FontElement Font { get { return font; } }

        /// <summary>
        /// 划线。
        /// </summary>
        public virtual LineElement Line { get { return line; } }

        /// <summary>
        /// 指定自称是否使用，可以关闭自称。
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
        #endregion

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
            isEnabled = element.GetBoolean("IsEnabled");
            // Element returns null when there is no such child, so a missing Font or Line leaves
            // that part unchanged; only the first child with each name is read.
            XElement e = element.Element("Font");
            if (e != null) font.ReadXml(e);
            XElement l = element.Element("Line");
            if (l != null) line.ReadXml(l);
        }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", isEnabled.ToString());
            // Both children are written even when the self-designation is disabled, so their
            // settings survive a save and reload.
            writer.WriteStartElement("Font"); font.WriteXml(writer); writer.WriteEndElement();
            writer.WriteStartElement("Line"); line.WriteXml(writer); writer.WriteEndElement();
        }
    }
}
