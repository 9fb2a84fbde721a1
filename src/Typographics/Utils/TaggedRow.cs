using System.Windows;

namespace LorneTro.Typographics.Utils
{
    /// <summary>
    /// 排版过程中的行
    /// </summary>
    public class TaggedRow
    {
        /// <summary>
        /// Bounds has an internal setter so layout code can move a row after creation; Index and
        /// Type stay fixed.
        /// </summary>
        public TaggedRow(int index, Rect bounds, RowType type)
        {
            this.Index = index;
            this.Bounds = bounds;
            this.Type = type;
        }

        /// <summary>
        /// 行号，索引0起，第一行为0
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// 行的边界
        /// </summary>
        public Rect Bounds { get; internal set; }

        /// <summary>
        /// 行的类型(内容/注解)
        /// </summary>
        /// <see langword="RowType"/>
        public RowType Type { get; }
    }
}
