namespace LorneTro.Typographics.Elements {
    /// <summary>
    /// Defines typography type.
    /// </summary>
    public enum TypographicType
    {
        /// <summary>
        /// Same as <see cref="Seniority"/>.
        /// </summary>
        Default,

        /// <summary>
        /// Typology hierarchically by seniority level, from high to low.
        /// </summary>
        Hierarchy,

        /// <summary>
        /// Layout pattern for one family in traditional style.
        /// </summary>
        OneFamily,

        /// <summary>
        /// One family in mixed style.
        /// </summary>
        OneFamilyMixed,

        /// <summary>
        /// Typology hierarchically by seniority level, from high to low. First family member is not displayed in the separated row.
        /// </summary>
        Seniority
    }
}
