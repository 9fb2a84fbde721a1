namespace LorneTro.Typographics.Utils {
    /// <summary>
    /// The explicit numbers keep stored or compared values stable.
    /// </summary>
    public enum RowType
    {
        /// <summary>
        /// Normal cell has no other specific meaning.
        /// </summary>
        Cell = 0,

        /// <summary>
        /// This row is a title.
        /// </summary>
        Title = 1,

        /// <summary>
        /// This row is a level line.
        /// </summary>
        Levels = 2,

        /// <summary>
        /// This row is ended to an member.
        /// </summary>
        EndingOfMember = 3
    }
}
