namespace LorneTro.Models
{
    /// <summary>
    /// Reference StatResultItem
    /// </summary>
    public class StatResultItem
    {
        /// <summary>
        /// 关键字
        /// </summary>
        public virtual int Key { get; set; }

        /// <summary>
        /// 计数
        /// </summary>
        public virtual int Count { get; set; }
    }
}
