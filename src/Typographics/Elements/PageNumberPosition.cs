namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines new position of page number.
    /// </summary>
    public enum PageNumberPosition
    {
        /// <summary>
        /// Page number will be located in left top.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Page number will be located in middle top.
        /// </summary>
        TopMiddle,

        /// <summary>
        /// Page number will be located in right top.
        /// </summary>
        TopRight,

        /// <summary>
        /// Page number will be located in left bottom.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Page number will be located in middle bottom.
        /// </summary>
        BottomMiddle,

        /// <summary>
        /// Page number will be located in right bottom.
        /// </summary>
        BottomRight
    }
}
