namespace LorneTro.Typographics.Elements {
    public enum TextOrientation
    {
        /// <summary>
        /// The first value and therefore the default when nothing is set.
        /// </summary>
        Default,

        /// <summary>
        /// 水平方向
        /// </summary>
        Horizontal,

        /// <summary>
        /// 垂直方向
        /// </summary>
        Vertical
    }
}
