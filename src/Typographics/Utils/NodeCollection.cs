/*
 * Keeps a node's children in insertion order. Add sets each child's Parent to the owning node and
 * links it with the previously last child as its siblings.
 */
using System.Collections;
using System.Collections.Generic;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 节点集合类型
	/// </summary>
	public class NodeCollection : IEnumerable<Node>
	{
		protected LinkedList<Node> items;
		protected Node parent;

		public NodeCollection(Node parent)
		{
			this.parent = parent;
			this.items = new LinkedList<Node>();
		}

		/// <summary>
		/// Only unlinks the node from the list. Its Parent and sibling links, and those of its
		/// neighbours, stay as they were.
		/// </summary>
		public void RemoveChild(Node node)
		{
			items.Remove(node);
		}

		public virtual int Count => items.Count;

		/// <summary>
		/// Example: adding A and then B sets B.PreviousSibling to A and A.NextSibling to B. The
		/// first node added keeps null sibling links.
		/// </summary>
		public virtual void Add(Node node)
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

		public virtual IEnumerator<Node> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

		public virtual Node First => items.First?.Value;

		public virtual Node Last => items.Last?.Value;
	}
}
