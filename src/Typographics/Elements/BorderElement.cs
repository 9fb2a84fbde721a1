/*
 * Describes a box border: four LineElement sides built with one shared enabled flag, plus an
 * optional background colour. In XML the colour is the Background attribute, present only while a
 * background is on. Each side is a Left, Top, Right or Bottom child whose contents the side reads
 * and writes itself. Whether a background exists is not saved on its own; ReadXml infers it from
 * the attribute.
 */
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示边框的排版元素。
    /// </summary>
    public class BorderElement : BaseElement
    {
        /// <summary>
        /// Nullable, but the constructor and ReadXml always give it a value, which is Transparent
        /// when no colour is set.
        /// </summary>
        protected Color? background;
        protected bool hasBackground;
        protected LineElement left;
        protected LineElement top;
        protected LineElement right;
        protected LineElement bottom;

        /// <summary>
        /// 构造边框元素。
        /// </summary>
        public BorderElement(bool isEnabled = false)
        {
            // All four sides get the same enabled state: new BorderElement() makes four disabled
            // lines, and new BorderElement(true) makes four enabled ones.
            left = new LineElement(isEnabled);
            right = new LineElement(isEnabled);
            top = new LineElement(isEnabled);
            bottom = new LineElement(isEnabled);
            // Transparent with hasBackground false is the no-background state, the same one
            // ReadXml restores when the attribute is absent.
            background = Colors.Transparent;
            hasBackground = false;
        }

        /// <summary>
        /// 左边框。
        /// </summary>
        public virtual LineElement Left { get { return left; } }

        /// <summary>
        /// 右边框。
        /// </summary>
        public virtual LineElement Right { get { return right; } }

        /// <summary>
        /// 顶边框。
        /// </summary>
        public virtual LineElement Top { get { return top; } }

        /// <summary>
        /// 底边框。
        /// </summary>
        public virtual LineElement Bottom { get { return bottom; } }

        /// <summary>
        /// 指定是否存在背景。
        /// </summary>
        public virtual bool HasBackground
        {
            get { return hasBackground; }
            set
            {
                if (hasBackground == value) return;
                hasBackground = value;
                OnPropertyChanged("HasBackground");
            }
        }

        /// <summary>
        /// 背景色。
        /// </summary>
        public virtual Color? Background
        {
            get { return background; }
            set
            {
                if (background == value) return;
                background = value;
                OnPropertyChanged("Background");
            }
        }

        /// <summary>
        /// 读取XML。
        /// </summary>
        /// <param name="element">XML节点。</param>
        public override void ReadXml(XElement element)
        {
            // A null or empty Background yields Transparent. Any other value goes through WPF's
            // ColorConverter, which accepts hex text such as #FF000000 or a named colour such as
            // Black, and throws on a string it cannot parse.
            string backgroundString = element.GetString("Background");
            if (!string.IsNullOrEmpty(backgroundString))
            {
                background = (Color)ColorConverter.ConvertFromString(backgroundString);
            }
            else
            {
                background = Colors.Transparent;
            }
            // The flag follows whether the Background attribute was present and non-empty.
            hasBackground = !string.IsNullOrEmpty(backgroundString);

            // Sides are matched by local name; an unknown child is ignored and a missing side
            // keeps its current settings.
            foreach (var item in element.Elements())
            {
                string localName = item.Name.LocalName;
                switch (localName)
                {
                    case "Left":
                        left.ReadXml(item);
                        break;
                    case "Top":
                        top.ReadXml(item);
                        break;
                    case "Right":
                        right.ReadXml(item);
                        break;
                    case "Bottom":
                        bottom.ReadXml(item);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// 接受访问者。
        /// </summary>
        /// <param name="visitor">代表排版访问者的接口实例。</param>
        public override void Accept(ITypographicVisitor visitor) { visitor.Visit(this); }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The colour is saved only while HasBackground is on, so a colour set with the flag
            // off is not stored; after a reload Background is Transparent and HasBackground is
            // false. Calling ToString on the nullable gives the colour's own text, e.g. #FF000000
            // for Black, which ReadXml converts back.
            if (hasBackground && background != null) writer.WriteAttributeString("Background", Background.ToString());
            // Sides are written in the order Left, Right, Top, Bottom; ReadXml matches them by
            // name, so their order does not matter on load.
            if (left != null) { writer.WriteStartElement("Left"); left.WriteXml(writer); writer.WriteEndElement(); }
            if (right != null) { writer.WriteStartElement("Right"); right.WriteXml(writer); writer.WriteEndElement(); }
            if (top != null) { writer.WriteStartElement("Top"); top.WriteXml(writer); writer.WriteEndElement(); }
            if (bottom != null) { writer.WriteStartElement("Bottom"); bottom.WriteXml(writer); writer.WriteEndElement(); }
        }
    }
}
