using System;

namespace LorneTro.Models
{
    /// <summary>
    /// Bit flags kept in Member.Options; the member form offers them as 目隐藏 (2) and 纲隐藏 (4).
    /// </summary>
    [Flags]
    public enum MemberOption
    {
        /// <summary>
        /// 目隐藏: hidden from the details
        /// </summary>
        HideInDetail = 2,

        /// <summary>
        /// 纲隐藏: hidden from the outline
        /// </summary>
        HideInOutline = 4
    }
}
