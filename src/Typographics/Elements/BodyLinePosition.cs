namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// The values have no explicit numbers, so reordering them changes their integer values.
    /// </summary>
    public enum BodyLinePosition
    {
        /// <summary>
        /// 2代以上，每代之间带分隔线，1代不带分隔线。
        /// </summary>
        PerRow,

        /// <summary>
        /// 导出阳宅世家谱专用类型
        /// </summary>
        Per2Row,

        /// <summary>
        /// 每人带分隔线
        /// </summary>
        PerMember
    }
}
