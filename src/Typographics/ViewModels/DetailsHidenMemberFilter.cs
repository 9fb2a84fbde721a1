/*
 * Two member filters that apply the same test. A member passes unless the HideInDetail bit is set
 * in its Options mask, and members with no options always pass.
 */
using LorneTro.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.ViewModels
{
    class DetailsHidenMemberFilter : IMemberFilter
    {
        public bool Execute(Member member)
        {
            var opt = member.Options;
            if (opt != null)
            {
                return (opt.Value & (int)MemberOption.HideInDetail) == 0;
            }
            return true;
        }
    }

	class HangDetailsHidenMemberFilter : IMemberFilter
	{
		public bool Execute(Member member)
		{
			var opt = member.Options;
			if (opt != null)
			{
				return (opt.Value & (int)MemberOption.HideInDetail) == 0;
			}
			return true;
		}
	}
}
