using System.Collections.Generic;
using LorneTro.Models;

namespace LorneTro.Data
{
    /// <summary>
    /// The parameterless overload returns everyone; the other returns only those directly under
    /// parentId.
    /// </summary>
    public interface IMemberIndexProvider
    {
        /// <summary>
        /// 获取所有的人
        /// </summary>
        /// <returns>The member indexes.</returns>
        IList<MemberIndex> GetMemberIndexes();

        /// <summary>
        /// 获取指定父亲下的所有儿子
        /// </summary>
        /// <returns>The member indexes.</returns>
        /// <param name="parentId">Parent identifier.</param>
        IList<MemberIndex> GetMemberIndexes(int parentId);
    }
}
