/*
 * Wraps a member with its position in an ordering. Most properties pass straight through to the
 * member, and a display name, unescaped from PuMing, is kept from construction.
 */
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder.Internal
{
    public class OrderedMember
    {
        public OrderedMember(Member member, int ordinal)
        {
            Member = member;
            Ordinal = ordinal;
            // Computed once here, so later changes to the member's PuMing are not reflected; the
            // property can still be reassigned.
            FormattedName = StringUtility.Unescape(member.PuMing);
        }

        public string HangName => Member.HangName;

        public int Id => Member.Id;

        public bool HideFromDetails
        {
            get
            {
                // True only when options are present and the HideInDetail bit is set; null options
                // count as shown.
                return Options.HasValue
                    ? (Options.Value & (int)MemberOption.HideInDetail) != 0
                    : false;
            }
        }

        public int? Options => Member.Options;

        public Gender? Gender => Member.Gender;

        public string PuMing => Member.PuMing;

        public Member Member { get; }

        public int Ordinal { get; }

        public string FormattedName { get; set; }
    }
}
