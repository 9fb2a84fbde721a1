namespace LorneTro.Typographics
{
    /// <summary>
    /// Numbered 0, 1, 2 in declared order, so reordering changes any stored value.
    /// </summary>
    public enum ContentAlignment
    {
        /// <summary>
        /// 左对齐
        /// </summary>
        Near,
        /// <summary>
        /// 居中对齐
        /// </summary>
        Center,
        /// <summary>
        /// 右对齐
        /// </summary>
        Far
    }
}
