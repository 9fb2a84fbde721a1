namespace LorneTro.Utils {
    /// <summary>
    /// Define update methods for record, i.e. Member.
    /// </summary>
    public interface IMemberUpdater
    {
        /// <summary>
        /// No arguments, so the implementation must already hold the record it updates.
        /// </summary>
        void Update();
    }
}
