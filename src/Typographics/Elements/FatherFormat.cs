namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// The values have no explicit numbers, so their integer value depends on declaration order.
    /// Keep new values at the end.
    /// </summary>
    public enum FatherFormat
    {
        /// <summary>
        /// 使用PuMing转化属性构造父元素的名。
        /// </summary>
        Default,

        /// <summary>
        /// 使用PuMing转化属性后加行号，如果没有值，则使用行号本身作为“名”。
        /// </summary>
        PuMingWithHang,

        /// <summary>
        /// 行号：1，2，3，4……
        /// </summary>
        Hang,

        /// <summary>
        /// 行号：01，02，03，04……
        /// </summary>
        HangWithPuMing
    }
}
