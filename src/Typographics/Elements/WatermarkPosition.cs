namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// A is the first value and the default, as its own comment states.
    /// </summary>
    public enum WatermarkPosition
    {
        /// <summary>
        /// 默认，大致处于中心偏上位置。
        /// </summary>
        A,

        /// <summary>
        /// 水印纵向居中。
        /// </summary>
        B,

        /// <summary>
        /// 水印对齐纸张顶端。
        /// </summary>
        C,

        /// <summary>
        /// 水印居中靠下。
        /// </summary>
        D,

        /// <summary>
        /// 水印处于偏下纸张边沿。
        /// </summary>
        E
    }
}
