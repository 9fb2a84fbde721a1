/*
 * Keeps the children of a generic page node in insertion order. Add sets each child's Parent to
 * the owner and links it with the previous last child. Unlike the non-generic collection, it
 * offers no removal.
 */
using System.Collections;
using System.Collections.Generic;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 节点集合类型
	/// </summary>
	public class NodeCollection<TPage> : IEnumerable<Node<TPage>> where TPage : Models.Page
	{
		protected LinkedList<Node<TPage>> items;
		protected Node<TPage> parent;

		public NodeCollection(Node<TPage> parent)
		{
			this.parent = parent;
			this.items = new LinkedList<Node<TPage>>();
		}

		public virtual int Count => items.Count;

		/// <summary>
		/// Appending is the only way sibling links are set here. Example: after adding A then B,
		/// A.NextSibling is B, and B.PreviousSibling is A.
		/// </summary>
		public virtual void Add(Node<TPage> node)
		{
			node.Parent = this.parent;
			var p = items.AddLast(node);
			var q = p.Previous;
			if (q != null)
			{
				node.PreviousSibling = p.Previous.Value;
				q.Value.NextSibling = node;
			}
		}

		public virtual IEnumerator<Node<TPage>> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

		public virtual Node<TPage> First => items.First?.Value;

		public virtual Node<TPage> Last => items.Last?.Value;
	}
}
