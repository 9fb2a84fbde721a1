namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Both is first, so it is the default value.
    /// </summary>
    public enum ReferenceIndexOptions
    {
        /// <summary>
        /// 同时生成世系表和详细索引。
        /// </summary>
        Both,

        /// <summary>
        /// 只生成世系表。
        /// </summary>
        Outline,

        /// <summary>
        /// 只生成详细索引。
        /// </summary>
        Details
    }
}
