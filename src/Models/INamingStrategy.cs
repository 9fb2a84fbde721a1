using System;

namespace LorneTro.Models
{
    /// <summary>
    /// Turns a member index into a display name; each implementation sets its own rule.
    /// </summary>
    public interface INamingStrategy
    {
        /// <summary>
        /// 取得命名
        /// </summary>
        /// <returns>The name.</returns>
        /// <param name="index">Index.</param>
        string GetName(MemberIndex index);
    }
}
