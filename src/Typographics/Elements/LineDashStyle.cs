namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines different line dash styles.
    /// </summary>
    public enum LineDashStyle
    {
        /// <summary>
        /// Solid line.
        /// </summary>
        Solid,

        /// <summary>
        /// Dash line.
        /// </summary>
        Dash,

        /// <summary>
        /// Dot line.
        /// </summary>
        Dot,

        /// <summary>
        /// Dash dot line.
        /// </summary>
        DashDot,

        /// <summary>
        /// Dash dot dot line.
        /// </summary>
        DashDotDot
    }
}
