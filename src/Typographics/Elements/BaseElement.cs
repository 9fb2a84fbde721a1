/*
 * Root of the layout elements. It provides shared defaults for font family, size and text colour,
 * change notification through INotifyPropertyChanged, and the abstract hooks each element
 * implements: visitor dispatch and XML read and write. The subclasses' setters call
 * OnPropertyChanged only after the value has actually changed.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示排版元素的基类，可以用于处理扩展。
    /// </summary>
    public abstract class BaseElement : INotifyPropertyChanged
    {
        public static readonly string DefaultFontFamily = "宋体";
        public static readonly double DefaultFontSize = 9.0;
        public static readonly Color DefaultForground = Colors.Black;

        /// <summary>
        /// 接受访问者。
        /// </summary>
        /// <param name="visitor">代表排版访问者的接口实例。</param>
        public abstract void Accept(ITypographicVisitor visitor);

        /// <summary>
        /// 属性改变时处理更改通知。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性改变时引发事件。
        /// </summary>
        /// <param name="propertyName">改变的属性名。</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // A null name is refused outright rather than passed on, even when no handler is
            // attached.
            if (propertyName == null) throw new ArgumentNullException("propertyName");
            // With no subscribers the call does nothing; otherwise the element itself is passed as
            // the sender.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 读取XML。
        /// </summary>
        /// <param name="element">XML节点。</param>
        public abstract void ReadXml(XElement element);

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public abstract void WriteXml(XmlWriter writer);
    }
}
