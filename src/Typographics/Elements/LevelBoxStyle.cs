namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines a style of level box.
    /// </summary>
    public enum LevelBoxStyle
    {
        /// <summary>
        /// The first value and therefore the default of the enum.
        /// </summary>
        None,

        /// <summary>
        /// Renders a single rounded rectangle.
        /// </summary>
        SingleRoundedRect,

        /// <summary>
        /// Renders two concentric rounded rectangles.
        /// </summary>
        DoubleRoundedRect
    }
}
