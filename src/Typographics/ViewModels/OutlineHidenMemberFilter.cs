/*
 * Outline filter: when a member has options, the HideInOutline bit alone decides whether it is
 * shown.
 */
using LorneTro.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.ViewModels
{
    class OutlineHidenMemberFilter : IMemberFilter
    {
        public bool Execute(Member member)
        {
            var opt = member.Options;
            if (opt != null)
            {
                return (opt.Value & (int)MemberOption.HideInOutline) == 0;
            }
            // Without options, only a childless member whose PuMing is "缺" is hidden.
            if (member.Children.Count == 0
                && member.PuMing == "缺")
            {
                return false;
            }
            return true;
        }
    }
}
