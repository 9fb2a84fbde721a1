/*
 * Supplies members for printing from a genealogy database. It reports emptiness and the minimum
 * generation, and returns either one level's members or groups spanning levelsPerGroup levels from
 * start, optionally with tailsAsNextFirstNodes.
 */
using System.Collections.Generic;
using LorneTro.Data;
using LorneTro.Models;

namespace LorneTro.Typographics.Utils {
    public interface IPrintingSource
    {
        bool IsEmpty { get; }

        GenealogyDb Context { get; }

        int MinGeneration { get; }

        IList<Member> GetMembersByLevel(int level);

        IList<MemberGroup> GetMembers(int levelsPerGroup, int start);

        IList<MemberGroup> GetMembers(int levelsPerGroup, int start, bool tailsAsNextFirstNodes);
    }
}
