namespace LorneTro.Utils {
    /// <summary>
    /// Type of provider name defintion.
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// Common text.
        /// </summary>
        Text,

        /// <summary>
        /// Name of spouse and seniority appending to spouse.
        /// </summary>
        Spouse,

        /// <summary>
        /// Name of child and seniority appending to child.
        /// </summary>
        Child
    }
}
