/*
 * Selects how the row count of one generation in a tabular layout is derived from its couples or
 * individual members.
 */
namespace LorneTro.Typographics.Elements {
    public enum TabularCellMode
    {
        /// <summary>
        /// 根据同一代配偶对数确定行数，每对(夫妻)独占一行。例如：同一代有2对夫妻，无论他们下一代有多少人，该代都只占2行。
        /// </summary>
        PerRow,

        /// <summary>
        /// 根据同一代配偶对数的2倍确定行数，每对(夫妻)各起始于单独一行。例如：同一代有2对夫妻，无论他们下一代有多少人，该代都只占4行。
        /// </summary>
        Per2Row,

        /// <summary>
        /// 根据同一代的配偶数确定行数，每人独占单独一行。例如：同一代有4个男性，每人有1个配偶，那么这一代就占8行。
        /// </summary>
        PerMember,

        Averaged
    }
}
