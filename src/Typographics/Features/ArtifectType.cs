/*
 * Lists the output kinds: reference table, outline, details and statistics.
 */
namespace LorneTro.Typographics.Features {
    public enum ArtifectType
    {
        ReferenceTable,

        Outline,

        Details,

        /// <summary>
        /// 统计，括号单独列。
        /// </summary>
        Statistics
    }
}
