using System.Collections.Generic;
using LorneTro.Typographics.Elements;

namespace LorneTro.Typographics
{
    /// <summary>
    /// 表示谱式排版功能的类。
    /// </summary>
    public abstract class TypographicFeature
    {
        /// <summary>
        /// 表示主要的名称。
        /// </summary>
        protected string name;

        /// <summary>
        /// 属性的分类方法。
        /// </summary>
        protected string category;

        /// <summary>
        /// 对谱式排版属性的简短描述。
        /// </summary>
        protected string description;

        /// <summary>
        /// 表示是否可多选。
        /// </summary>
        protected bool isMultiple;

        /// <summary>
        /// Applies one chosen option to the element. The value is the Value of an entry from
        /// Options.
        /// </summary>
        public abstract void Apply(TypographicElement model, object value);

        /// <summary>
        /// 获取对谱式排版有效的属性的名称。
        /// </summary>
        public virtual string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 获取谱式排版特征的分类。
        /// </summary>
        public virtual string Category
        {
            get { return category; }
        }


        /// <summary>
        /// 获取一个值，表示是否可多选。
        /// </summary>
        public virtual bool IsMultiple
        {
            get { return isMultiple; }
        }

        /// <summary>
        /// 获取有效的可选项集合。
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, object>> Options
        {
            // A read-only wrapper over the live list. Entries that subclass constructors add still
            // show through, but callers cannot modify the list.
            get { return options.AsReadOnly(); }
        }
        /// <summary>
        /// 属性的选项列表。
        /// </summary>
        protected List<KeyValuePair<string, object>> options = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// 获取对谱式排版属性的简短描述。
        /// </summary>
        public virtual string Description
        {
            get { return description; }
        }
    }
}
