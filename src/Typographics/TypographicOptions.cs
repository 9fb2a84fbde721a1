using LorneTro.Typographics.OneFamily;

namespace LorneTro.Typographics
{
    /// <summary>
    /// 表示谱式排版的选项。
    /// </summary>
    public class TypographicOptions
    {
        /// <summary>
        /// 获取一个值，表示是否拥有纲。
        /// </summary>
        public virtual bool HasOutline { get; }

        /// <summary>
        /// 获取一个值，表示是否拥有索引表。
        /// </summary>
        public virtual bool HasReferenceTable { get; }

        /// <summary>
        /// These get-only properties have no setter or constructor here, so they are always false
        /// unless a subclass overrides them.
        /// </summary>
        public virtual bool HasDetails { get; }
    }
}
