/*
 * Holds a piece of text with its font and an optional background colour, stored as attributes of
 * one element; the font writes into that same element. Unlike BorderElement, the background switch
 * is saved as its own HasBackground attribute rather than inferred from the colour.
 */
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示正文内容的排版元素。
    /// </summary>
    public class ContentElement : BaseElement
    {
        protected string text;
        protected FontElement font;
        protected bool hasBackground;
        /// <summary>
        /// Not nullable here; Transparent is the value whenever no colour is set.
        /// </summary>
        protected Color background = Colors.Transparent;

        /// <summary>
        /// 构造内容元素。
        /// </summary>
        public ContentElement()
        {
            font = new FontElement();
        }

        #region 公共属性

        /// <summary>
        /// 正文内容。
        /// </summary>
        public virtual string Text
        {
            get { return text; }
            set
            {
                if (text == value) return;

                text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// 字体元素。
        /// </summary>
        public virtual FontElement Font { get { return font; } }

        /// <summary>
        /// 是否存在背景。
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
        public virtual Color Background
        {
            get { return background; }
            set
            {
                if (background == value) return;
                background = value;
                OnPropertyChanged("Background");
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
            text = element.GetString("Text");
            // The flag is read independently, so a file can have HasBackground=True with no
            // Background attribute; in that case the colour is Transparent.
            hasBackground = element.GetBoolean("HasBackground");
            string backgroundString = element.GetString("Background");
            if (!string.IsNullOrEmpty(backgroundString))
            {
                // ColorConverter accepts the #AARRGGBB text that Color.ToString writes, as well as
                // named colours; a string it cannot parse throws.
                background = (Color)ColorConverter.ConvertFromString(backgroundString);
            }
            else
            {
                background = Colors.Transparent;
            }
            font.ReadXml(element);
        }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The text travels as one attribute value, and XmlWriter escapes any markup characters
            // in it.
            writer.WriteAttributeString("Text", text);
            writer.WriteAttributeString("HasBackground", hasBackground.ToString());
            // With the flag off the colour is not saved, so after a reload Background is
            // Transparent even if another colour had been set.
            if (hasBackground) writer.WriteAttributeString("Background", Background.ToString());
            font.WriteXml(writer);
        }
    }
}
