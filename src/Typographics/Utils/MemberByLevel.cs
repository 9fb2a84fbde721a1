/*
 * Holds one generation of members and derives the next generation from it. Next walks the stored
 * members in order and skips any member whose options set both the hide-in-outline and
 * hide-in-detail flags. It joins the filtered children of the remaining members, sorted by Ordinal
 * within each parent, into a new instance one level deeper.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorneTro.Models;

namespace LorneTro.Typographics.Utils
{
	public class MemberByLevel
	{
		protected List<Member> members;

		public MemberByLevel(int level, IEnumerable<Member> members)
		{
			this.Level = level;
			// Copying into a new list means later changes to the caller's sequence leave this
			// generation unchanged.
			this.members = new List<Member>(members);
		}

		public virtual int Level { get; }

		public virtual int Count => members.Count;

		public virtual ReadOnlyCollection<Member> Members => members.AsReadOnly();

		public virtual MemberByLevel Next(IMemberFilter filter)
		{
			var col = new List<Member>();
			foreach (var member in members)
			{
				var options = member.Options;
				var isHideFromOutline = false;
				if (options.HasValue)
				{
					isHideFromOutline = (options.Value & (int)MemberOption.HideInOutline) != 0;
					// A member hidden in only one of the two views still passes its children on.
					if ((options.Value & (int)MemberOption.HideInDetail) != 0 && isHideFromOutline)
						continue;
				}
				// A member is kept when the filter is null or its Execute returns true, as in
				// MemberGroup.
				var children = member.Children.Where(x => filter == null || filter.Execute(x)).OrderBy(x => x.Ordinal).ToArray();
				col.AddRange(children);
			}
			return new MemberByLevel(Level + 1, col);
		}
	}
}
