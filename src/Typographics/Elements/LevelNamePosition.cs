namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines new position of level name.
    /// </summary>
    public enum LevelNamePosition
    {
        /// <summary>
        /// Level name will be located in single line combine with level digit.
        /// </summary>
        Union = 0,

        /// <summary>
        /// Level name will be located in the left of level digit.
        /// </summary>
        Left = 1,

        /// <summary>
        /// The explicit numbers keep stored values stable, with 0 always meaning Union.
        /// </summary>
        Top = 2,

        Right = 3,

        Bottom = 4
    }
}
