/*
 * Builds a tree label for a member from its index entry, optionally adding spouse names and an
 * ordinal tag, each in square brackets.
 */
using System.Linq;
using LorneTro.Models;

namespace LorneTro.ViewModels.Internal
{
    class DefaultNamingStrategy : INamingStrategy
    {
        public virtual bool HasSpouseName { get; set; }
        public virtual bool HasOrdinal { get; set; }

        public virtual string GetName(MemberIndex index)
        {
            // For example, PuMing A at Level 3 with spouses B and C and HasSpouseName set gives
            // A[第3世][B,C]. Spouses are skipped when the list is null or empty.
            var text = string.Format("{0}[第{1}世]", index.PuMing, index.Level);
            if (HasSpouseName && null != index.Spouses && index.Spouses.Count > 0)
            {
                var names = index.Spouses.Select(x => x.PuMing).ToArray();
                text = text + "[" + string.Join(",", names) + "]";
            }
            if (HasOrdinal)
            {
                text = text + "[行" + LorneTro.Utils.StringUtility.FromNumeric(index.Ordinal) + "]";
            }

            return text;
        }
    }
}
