/*
 * Base for layout parts that can be switched on or off. It adds an abstract display name and an
 * IsEnabled flag, and stores the flag as the IsEnabled attribute. DetailsElement calls
 * base.ReadXml and base.WriteXml before its own work, so the flag comes ahead of its other
 * attributes.
 */
using System.Xml;
using System.Xml.Linq;

namespace LorneTro.Typographics.Elements
{
    /// <summary>
    /// 表示某个具体的排版元素或数据，为抽象类。
    /// </summary>
    public abstract class ArtifectElement : BaseElement
    {
        protected bool isEnabled;

        /// <summary>
        /// 返回该排版元素名称。
        /// </summary>
        public abstract string ArtifectName { get; }

        /// <summary>
        /// 获取或设置是否使用该排版元素。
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
        /// 读取XML。
        /// </summary>
        /// <param name="element">XML节点。</param>
        public override void ReadXml(XElement element)
        {
            // Assigned straight to the field, so loading raises no IsEnabled change event.
            isEnabled = element.GetBoolean("IsEnabled");
        }

        /// <summary>
        /// 写入XML。
        /// </summary>
        /// <param name="writer">Xml写入器。</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", isEnabled.ToString());
        }
    }
}
