/*
 * Wraps a Member with its grid position, parent and sibling links, page assignment and layout
 * rectangles used by the pager. Parent and sibling links are set by NodeCollection.Add when a node
 * is added to another node's Children. The option flags read bits of member.Options and are false
 * when Options is null. CreateLink and CreateLinkDeep make new nodes for the same member that
 * point back through SourceRef.
 */
using System;
using System.Linq;
using System.Windows;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 网格树的节点，其实质上是一个成员对象的装饰器（Decorator）
	/// 
	/// 该类专供分页程序使用。
	/// </summary>
	public class Node
	{
		private readonly LorneTro.Models.Member member;
		private readonly NodeCollection children;

		/// <summary>
		/// 用成员对象构造一个节点对象
		/// </summary>
		/// <param name="member"></param>
		public Node(LorneTro.Models.Member member)
		{
			this.member = member;
			this.children = new NodeCollection(this);
		}

		/// <summary>
		/// 本成员组标题的附刊
		/// </summary>
		public virtual bool AppendGong => member.Options.HasValue ? (member.Options.Value & 64) != 0 : false;

		/// <summary>
		/// 成员从世系图中隐去
		/// </summary>
		public virtual bool HideFromOutline => member.Options.HasValue ? (member.Options.Value & (int)LorneTro.Models.MemberOption.HideInOutline) != 0 : false;

		/// <summary>
		/// 成员从生平字传中隐去
		/// </summary>
		public virtual bool HideFromDetails => member.Options.HasValue ? (member.Options.Value & (int)LorneTro.Models.MemberOption.HideInDetail) != 0 : false;

		/// <summary>
		/// 该属性返回该节点装饰的真正的成员对象
		/// </summary>
		public virtual LorneTro.Models.Member Member => member;

		/// <summary>
		/// 指向装饰的成员对象的当前节点，如果不为null则表示该节点是个与其他节点共享某个父节点及其左侧子成员的链接节点。
		/// </summary>
		public virtual Node SourceRef { get; protected set; }

		/// <summary>
		/// 该属性返回当前节点的兄弟成员节点，如果返回null，则表示当前节点是第一个子成员节点
		/// </summary>
		public virtual Node PreviousSibling { get; internal set; }

		/// <summary>
		/// 该属性返回当前节点的右侧兄弟成员节点，如果返回null，则表示当前节点是最后一个子成员节点
		/// </summary>
		public virtual Node NextSibling { get; internal set; }

		/// <summary>
		/// 该属性返回该节点所装饰成员的父成员的网格节点
		/// </summary>
		public virtual Node Parent { get; internal set; }

		/// <summary>
		/// 该属性返回该节点所装饰成员的子成员的网格节点集合
		/// </summary>
		public virtual NodeCollection Children => children;

		/// <summary>
		/// 当前节点在网格树中的层次
		/// </summary>
		public virtual int RowIndex { get; set; }

		/// <summary>
		/// 当前节点在层次中的序数位置
		/// </summary>
		public virtual int CellIndex { get; set; }

		/// <summary>
		/// 当前节点在兄弟节点中的序号
		/// </summary>
		public virtual int Index { get; set; }

		/// <summary>
		/// 当前节点所在的显示页面
		/// </summary>
		public virtual Models.Page Page { get; set; }

		/// <summary>
		/// 当前节点所在的最后子节点的显示页面
		/// </summary>
		public virtual Models.Page LastPage { get; set; }

		/// <summary>
		/// 当前节点的区域，包括左右的连线，不包括子树的。
		/// 主要供分页器使用。
		/// </summary>
		public virtual Rect Bounds { get; set; }

		/// <summary>
		/// 当前节点的单元格区域。主要供分页器使用。
		/// </summary>
		public virtual Rect CellBounds { get; set; }


		/// <summary>
		/// 当前节点的文本区域。主要供分页器使用。
		/// </summary>
		public virtual Rect TextBounds { get; set; }

		/// <summary>
		/// 接受一个访问者访问当前节点
		/// </summary>
		/// <param name="visitor"></param>
		public virtual void Accept(IVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// The left and right points sit on the outer Bounds edges, vertically centred on the text.
		/// Example: TextBounds top 10 and bottom 30 give y = 20.
		/// </summary>
		public Point LeftConnectionPoint => new Point(Bounds.Left, (TextBounds.Top + TextBounds.Bottom) / 2);

		public Point RightConnectionPoint => new Point(Bounds.Right, (TextBounds.Top + TextBounds.Bottom) / 2);

		/// <summary>
		/// The top and bottom points sit on the Bounds edges, horizontally centred on the text.
		/// </summary>
		public Point TopConnectionPoint => new Point((TextBounds.Left + TextBounds.Right) / 2, Bounds.Top);

		public Point BottomConnectionPoint => new Point((TextBounds.Left + TextBounds.Right) / 2, Bounds.Bottom);

		/// <summary>
		/// 建立当前节点的快捷节点
		/// </summary>
		/// <returns></returns>
		public virtual Node CreateLink()
		{
			return new Node(member)
			{
				Index = this.Index,
				SourceRef = this,
			};
		}

		/// <summary>
		/// Copies Index and RowIndex and recursively links each child that the filter accepts. A
		/// rejected child drops its whole subtree. A null filter throws.
		/// </summary>
		public virtual Node CreateLinkDeep(IMemberFilter filter)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			var n = new Node(member)
			{
				Index = this.Index,
				RowIndex = this.RowIndex,
				SourceRef = this,
			};
			foreach(var child in this.Children)
			{
				var m = child.Member;
				if (filter.Execute(m))
				{
					var newChild = child.CreateLinkDeep(filter);
					n.Children.Add(newChild);
				}
			}
			return n;
		}

		/// <summary>
		/// Falls back to the default type-name text when the node wraps no member.
		/// </summary>
		public override string ToString()
		{
			if (member != null)
			{
				return member.PuMing;
			}
			return base.ToString();
		}
	}
}
