/*
 * Cuts a member tree into bands of consecutive generation levels, from start through end
 * inclusive, as grids of Node objects for the pager. Members that pass the filter become row-0
 * nodes. BuildChildren then recurses downward, adding each kept child both to its parent's
 * Children and to rows[RowIndex]. Nodes that reach the band's last row are collected in tails.
 * Next builds the following band from those tails, so repeated calls walk down the tree band by
 * band. The hang variants order members by HangNo first, then append members without one in their
 * original order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorneTro.Models;

namespace LorneTro.Typographics.Utils
{
	public class MemberGroup
	{
		/// <summary>
		/// One collection per level of the band, indexed by node RowIndex; InitRows must run before
		/// any node is added.
		/// </summary>
		private ICollection<Node>[] rows;
		private readonly bool isLandscape = false;
		/// <summary>
		/// Absolute levels of the band's first and last row, inclusive, so Levels is end - start +
		/// 1.
		/// </summary>
		private int start;
		private int end;
		private readonly List<Node> nodes = new List<Node>();
		/// <summary>
		/// Nodes on the band's last row; Next continues from these, and an empty list makes Next
		/// return null.
		/// </summary>
		private readonly List<Node> tails = new List<Node>();
		private IMemberFilter filter;

		protected MemberGroup()
		{ }


		/// <summary>
		/// Wraps existing nodes as a one-level band; rows is never initialised here, so Rows
		/// returns null and tails stays empty.
		/// </summary>
		public static MemberGroup From(IEnumerable<Node> nodes, int start)
		{
			var group = new MemberGroup();
			group.nodes.AddRange(nodes);
			group.start = start;
			group.end = start;
			return group;
		}

		/// <summary>
		/// 从节点树中移除位于第count-1行的节点
		/// </summary>
		/// <param name="n"></param>
		/// <param name="count"></param>
		private static void ClearTailNodes(Node n, int count)
		{
			if (n.RowIndex == count - 1)
			{
				n.Parent.Children.RemoveChild(n);
			}
			else
			{
				foreach (var child in new List<Node>(n.Children))
				{
					ClearTailNodes(child, count);
				}
			}
		}

		/// <summary>
		/// Uses the children of each given node, not the nodes themselves, as the band's nodes.
		/// </summary>
		public static MemberGroup FromLandscape(IEnumerable<Node> nodes, int start)
		{
			var group = new MemberGroup();
			foreach (var node in nodes)
			{
				var children = node.Children;
				group.nodes.AddRange(children);
			}
			group.start = start;
			group.end = start;
			return group;
		}

		/// <summary>
		/// 本支标题。供由成员组title page生成分页模型时使用
		/// </summary>
		internal string BranchTitle { get; set; }

		/// <summary>
		/// 是否需要在此成员组的第一个页面的title上显示本支标题。
		/// </summary>
		internal bool IsBranchTitlePending { get; set; }

		/// <summary>
		/// 此成员组的页面的第一级成员的网格在现实页面时再使用
		/// </summary>
		internal Typographics.Models.Page StartingPage { get; set; }

		/// <summary>
		/// Like FirstLevelsCellIndex, -1 means the index has not been assigned yet.
		/// </summary>
		internal int StartingCellIndex
		{
			get { return startingCellIndex; }
			set { startingCellIndex = value; }
		}

		private int startingCellIndex = -1;

		/// <summary>
		/// 此成员组的第一级成员所在位置。
		/// </summary>
		internal double StartingPos { get; set; }

		/// <summary>
		/// 第一张显示直系成员的成员组的页面。
		/// </summary>
		internal Typographics.Models.Page FirstLevelsPage { get; set; }

		internal int FirstLevelsCellIndex { get { return firstLevelsIndex; } set { firstLevelsIndex = value; } }
		private int firstLevelsIndex = -1;

		#region Start Members methods
		/// <summary>
		/// Keeps the order of the parents and sorts each parent's children by Ordinal, applying no
		/// filter.
		/// </summary>
		private static List<Member> CollectNextLevelMembers(List<Member> members)
		{
			var col = new List<Member>();
			foreach (var member in members)
			{
				var children = member.Children.OrderBy(x => x.Ordinal).ToArray();
				if (children.Length != 0)
					col.AddRange(children);
			}
			return col;
		}

		public static List<Member> GetStartMembersFromChildren(IEnumerable<Member> roots)
		{
			var col = new List<Member>();
			var list = roots.OrderBy(x => x.Ordinal)
				.SelectMany(x => x.Children.OrderBy(y => y.Ordinal)).ToArray();
			col.AddRange(list);
			return col;
		}

		/// <summary>
		/// Steps down one generation per loop pass. Example: root.Level 3 and startLevel 5 take two
		/// passes and return the root's grandchildren. If startLevel is below root.Level, the loop
		/// never runs, level differs from startLevel, and an empty list is returned.
		/// </summary>
		public static List<Member> GetStartMembers(Member root, int startLevel)
		{
			var col = new List<Member>();
			col.Add(root);
			var level = root.Level;
			for (; level < startLevel; level++)
			{
				col = CollectNextLevelMembers(col);
			}
			if (level == startLevel)
				return col;
			return new List<Member>();
		}

		/// <summary>
		/// The level of the first root is taken as the level of all roots, and an empty roots
		/// sequence makes col[0] throw.
		/// </summary>
		public static List<Member> GetStartMembers(IEnumerable<Member> roots, int startLevel)
		{
			var col = new List<Member>(roots);
			var level = col[0].Level;
			for (; level < startLevel; level++)
			{
				col = CollectNextLevelMembers(col);
			}
			if (level == startLevel)
				return col;
			return new List<Member>();
		}
		#endregion

		public static MemberGroup Create(IEnumerable<Member> members, int start, int levels, bool isLandscape = false, IMemberFilter filter = null)
		{
			return new MemberGroup(members, start, levels, isLandscape, filter);
		}

		/// <summary>
		/// Builds the band without the protected constructor. Row-0 Index comes from Ordinal - 1,
		/// so Ordinal 3 gives Index 2, and filtered-out siblings do not shift it.
		/// </summary>
		public static MemberGroup From(IEnumerable<Member> members, int start, int levels, IMemberFilter filter = null)
		{
			if (members == null)
				throw new ArgumentNullException(nameof(members));

			var group = new MemberGroup();
			group.filter = filter;
			group.start = start;
			group.end = start + levels - 1;
			group.InitRows(levels);

			foreach (var m in members)
			{
				if (filter == null || filter.Execute(m))
				{
					var node = new Node(m)
					{
						RowIndex = 0,
						Index = m.Ordinal - 1
					};

					group.rows[0].Add(node);
					group.nodes.Add(node);
					group.BuildChildren(node);
				}
			}
			return group;
		}


		/// <summary>
		/// Produces a single-level band. Because Levels is 1, BuildChildren puts each kept row-0
		/// node straight into tails.
		/// </summary>
		public static MemberGroup CreateForHang(IEnumerable<Member> members, int start, IMemberFilter filter = null)
		{
			if (members == null)
				throw new ArgumentNullException(nameof(members));

			var organzizer = members.Where(x => x.HangNo.HasValue).OrderBy(x => x.HangNo).ToList();
			var list = members.Where(x => !x.HangNo.HasValue).ToArray();
			if (list.Length > 0)
				organzizer.AddRange(list);

			var levels = 1;
			var group = new MemberGroup();
			group.filter = filter;
			group.start = start;
			group.end = start + levels - 1;
			group.InitRows(levels);

			foreach (var m in organzizer)
			{
				if (filter == null || filter.Execute(m))
				{
					var node = new Node(m)
					{
						RowIndex = 0,
						Index = m.Ordinal - 1
					};

					group.rows[0].Add(node);
					group.nodes.Add(node);
					group.BuildChildren(node);
				}
			}

			return group;
		}

		/// <summary>
		/// Index counts every child of a parent, including filtered-out ones, and restarts at 0 for
		/// each tail. With a single level, kept nodes go directly to tails instead of being
		/// expanded.
		/// </summary>
		public static MemberGroup FromTails(IEnumerable<Node> tails, int start, int levels, IMemberFilter filter = null)
		{
			var group = new MemberGroup();
			group.filter = filter;
			group.start = start;
			group.end = start + levels - 1;
			group.InitRows(levels);
			foreach (var parent in tails)
			{
				var children = group.FetchChildren(parent.Member);
				var index = 0;
				children.ForEach(x =>
				{
					if (filter == null || filter.Execute(x))
					{
						var rowIndex = 0;
						var node = new Node(x)
						{
							Index = index,
							RowIndex = rowIndex
						};
						group.nodes.Add(node);
						group.rows[rowIndex].Add(node);
						if (levels > 1)
							group.BuildChildren(node);
						else
							group.tails.Add(node);
					}
					index++;
				});
			}
			return group;
		}

		/// <summary>
		/// Collects the children of all tails first, so HangNo ordering applies across the whole
		/// list rather than per parent. Index comes from Ordinal - 1.
		/// </summary>
		public static MemberGroup FromTailsForHang(IEnumerable<Node> tails, int start, IMemberFilter filter = null)
		{
			var levels = 1;
			var group = new MemberGroup();
			group.start = start;
			group.end = start + levels - 1;
			group.InitRows(levels);
			var list = new List<Member>();
			foreach (var parent in tails)
			{
				var children = group.FetchChildren(parent.Member);
				if (children.Count > 0)
				{
					list.AddRange(children);
				}
			}

			var organzier = list.Where(x => x.HangNo.HasValue).OrderBy(x => x.HangNo).ToList();
			var arr = list.Where(x => !x.HangNo.HasValue).ToArray();
			if (arr.Length > 0)
				organzier.AddRange(arr);

			organzier.ForEach(x =>
			{
				if (filter == null || filter.Execute(x))
				{
					var r = 0;
					var node = new Node(x)
					{
						Index = x.Ordinal - 1,
						RowIndex = r
					};
					group.nodes.Add(node);
					group.rows[0].Add(node);
					if (levels > 1)
						group.BuildChildren(node);
					else
						group.tails.Add(node);
				}
			});

			return group;
		}

		/// <summary>
		/// The landscape branch expands children only when the band has more than one level, so a
		/// one-level landscape band ends with no tails and its Next returns null.
		/// </summary>
		protected MemberGroup(IEnumerable<Member> members, int start, int levels, bool isLandscape = false, IMemberFilter filter = null)
		{
			if (members == null)
				throw new ArgumentNullException(nameof(members));

			this.filter = filter;
			this.start = start;
			this.isLandscape = isLandscape;
			InitRows(levels);


			if (!this.isLandscape)
			{
				// end must be set before BuildChildren runs, because BuildChildren compares
				// RowIndex against Levels.
				end = Start + levels - 1;

				foreach (var m in members)
				{
					if (this.filter == null || this.filter.Execute(m))
					{
						var node = new Node(m)
						{
							RowIndex = 0,
							Index = m.Ordinal - 1
						};

						nodes.Add(node);
						rows[0].Add(node);
						BuildChildren(node);
					}
				}
			}
			else
			{
				end = Start + levels - 1;
				foreach (var m in members)
				{
					if (this.filter == null || this.filter.Execute(m))
					{
						var node = new Node(m)
						{
							RowIndex = 0,
							Index = m.Ordinal - 1
						};

						nodes.Add(node);
						rows[0].Add(node);

						if (Levels > 1)
							BuildChildren(node);
					}
				}
			}
		}

		public virtual int Count => nodes.Count;


		/// <summary>
		/// Builds a band of the same height from the tails. Example: band 1–3 is followed by 4–6 in
		/// portrait mode. In landscape mode it is followed by 3–5, the last level is repeated, and
		/// tails whose members have no children are dropped first.
		/// </summary>
		public virtual MemberGroup Next()
		{
			if (tails.Count > 0)
			{
				var filteredTails = new List<Node>(tails);
				if (isLandscape)
				{
					foreach (var tail in tails)
					{
						if (tail.Member.Children.Count == 0)
							filteredTails.Remove(tail);
					}
				}
				return new MemberGroup(end, Levels, filteredTails, isLandscape, filter);
			}
			return null;
		}

		/// <summary>
		/// Same as Next(), but the new band's height is given by the caller.
		/// </summary>
		public virtual MemberGroup Next(int levels)
		{
			if (tails.Count > 0)
			{
				var filteredTails = new List<Node>(tails);
				if (isLandscape)
				{
					foreach (var tail in tails)
					{
						if (tail.Member.Children.Count == 0)
							filteredTails.Remove(tail);
					}
				}
				return new MemberGroup(end, levels, filteredTails, isLandscape, filter);
			}
			return null;
		}

		private void InitRows(int count)
		{
			rows = new ICollection<Node>[count];
			for (var i = 0; i < count; i++)
			{
				rows[i] = new List<Node>();
			}
		}

		/// <summary>
		/// A landscape band starts at lastLevel rather than one level after it, because its row 0
		/// repeats the previous band's tails.
		/// </summary>
		protected MemberGroup(int lastLevel, int levels, IEnumerable<Node> lastTails, bool isLandscape = false, IMemberFilter filter = null)
		{
			if (lastTails == null)
				throw new ArgumentNullException(nameof(lastTails));

			this.filter = filter;
			this.isLandscape = isLandscape;
			start = !this.isLandscape ? lastLevel + 1 : lastLevel;
			end = Start + levels - 1;

			InitRows(levels);
			if (!this.isLandscape)
			{
				int index = 0;
				foreach (var parent in lastTails)
				{
					var member = parent.Member;
					var children = FetchChildren(member);
					// Here Index restarts for each parent and counts only kept children, unlike
					// FromTails and BuildChildren.
					index = 0;
					foreach (var m in children)
					{
						if (this.filter == null || this.filter.Execute(m))
						{
							var node = new Node(m)
							{
								RowIndex = 0,
								Index = index++
							};

							nodes.Add(node);
							rows[0].Add(node);
							BuildChildren(node);
						}
					}
				}
			}
			else
			{
				foreach (var tail in lastTails)
				{
					// The link copies Index and points SourceRef at the previous band's tail.
					// BuildChildren then expands its subtree again inside this band.
					var node = tail.CreateLink();
					node.RowIndex = 0;

					nodes.Add(node);
					rows[0].Add(node);
					BuildChildren(node);
				}
			}
		}

		/// <summary>
		/// 获取指定成员的直系子成员
		/// </summary>
		/// <param name="member"></param>
		/// <returns></returns>
		protected virtual List<Member> FetchChildren(Member member)
		{
			// Returns a fresh list ordered by Ordinal, so callers may iterate it while the
			// member's own collection is untouched.
			return member.Children.OrderBy(x => x.Ordinal).ToList();
		}

		/// <summary>
		/// Recursion depth is bounded by Levels. Example: with Levels 3, a row-0 node adds children
		/// at row 1, which add grandchildren at row 2; those grandchildren are put into tails. A
		/// filtered-out child is skipped together with its whole subtree, but it still advances
		/// index.
		/// </summary>
		protected virtual void BuildChildren(Node node)
		{
			if (node.RowIndex == Levels - 1)
			{
				tails.Add(node);
				return;
			}
			var children = FetchChildren(node.Member);
			var index = 0;
			var isFiltered = false;
			children.ForEach(x =>
			{
				isFiltered = filter == null || filter.Execute(x);
				if (isFiltered)
				{
					var rowIndex = node.RowIndex + 1;
					var child = new Node(x)
					{
						Index = index,
						RowIndex = rowIndex
					};
					node.Children.Add(child);
					rows[rowIndex].Add(child);

					BuildChildren(child);
				}
				index++;
			});
		}

		public virtual int Start => start;

		public virtual int Levels => end - start + 1;

		public virtual int End => end;

		public virtual IEnumerable<ICollection<Node>> Rows => rows;

		public virtual ReadOnlyCollection<Node> Nodes => nodes.AsReadOnly();

		public virtual ReadOnlyCollection<Node> Tails => tails.AsReadOnly();
	}
}
