namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines elements layout relative to typographic.
    /// </summary>
    public enum TypographicLayout
    {
        /// <summary>
        /// Render this element before or after typographic (relative to HorizontalGravity property value).
        /// </summary>
        LeftOrRight,

        /// <summary>
        /// Render this element in total middle.
        /// </summary>
        Middle,
        
        /// <summary>
        /// Render this element in total top or bottom.
        /// </summary>
        TopOrBottom
    }

}
