using System.Windows;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 网格树的节点，其实质上是一个成员对象的装饰器（Decorator）
	/// </summary>
	public class Node<TPage> where TPage : Models.Page
	{
		private readonly LorneTro.Models.Member member;

		private readonly NodeCollection<TPage> children;

		/// <summary>
		/// 用成员对象构造一个节点对象
		/// </summary>
		/// <param name="member"></param>
		public Node(LorneTro.Models.Member member)
		{
			this.member = member;
			this.children = new NodeCollection<TPage>(this);
		}


		/// <summary>
		/// 该属性返回该节点装饰的真正的成员对象
		/// </summary>
		public virtual LorneTro.Models.Member Member => member;

		/// <summary>
		/// 指向装饰的成员对象的当前节点，如果不为null则表示该节点是个与其他节点共享某个父节点及其左侧子成员的链接节点。
		/// </summary>
		public virtual Node<TPage> SourceRef { get; protected set; }

		/// <summary>
		/// 该属性返回当前节点的兄弟成员节点，如果返回null，则表示当前节点是第一个子成员节点
		/// </summary>
		public virtual Node<TPage> PreviousSibling { get; internal set; }

		/// <summary>
		/// 该属性返回当前节点的右侧兄弟成员节点，如果返回null，则表示当前节点是最后一个子成员节点
		/// </summary>
		public virtual Node<TPage> NextSibling { get; internal set; }

		/// <summary>
		/// 该属性返回该节点所装饰成员的父成员的网格节点
		/// </summary>
		public virtual Node<TPage> Parent { get; internal set; }

		/// <summary>
		/// 该属性返回该节点所装饰成员的子成员的网格节点集合
		/// </summary>
		public virtual NodeCollection<TPage> Children => children;

		/// <summary>
		/// 当前节点在网格树中的层次
		/// </summary>
		public virtual int RowIndex { get; set; }

		/// <summary>
		/// 当前节点在层次中的序数位置
		/// </summary>
		public virtual int ColumnIndex { get; set; }

		/// <summary>
		/// 当前节点所在的显示页面
		/// </summary>
		public virtual TPage Page { get; set; }

		/// <summary>
		/// 当前节点所在的最后子节点的显示页面
		/// </summary>
		public virtual TPage LastPage { get; set; }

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
		public virtual void Accept(IVisitor<TPage> visitor)
		{
			visitor.Visit(this);
		}

		public Point LeftConnectionPoint => new Point(Bounds.Left, (TextBounds.Top + TextBounds.Bottom) / 2);

		public Point RightConnectionPoint => new Point(Bounds.Right, (TextBounds.Top + TextBounds.Bottom) / 2);

		public Point TopConnectionPoint => new Point((TextBounds.Left + TextBounds.Right) / 2, Bounds.Top);

		public Point BottomConnectionPoint => new Point((TextBounds.Left + TextBounds.Right) / 2, Bounds.Bottom);

		/// <summary>
		/// 建立当前节点的快捷节点
		/// </summary>
		/// <returns></returns>
		public virtual Node<TPage> CreateLink()
		{
			// Unlike the non-generic Node.CreateLink, this copies no Index; only SourceRef points
			// back to this node.
			return new Node<TPage>(member)
			{
				SourceRef = this
			};
		}
	}
}
