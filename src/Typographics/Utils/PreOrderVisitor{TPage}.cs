/*
 * Walks a tree of generic page nodes depth-first in pre-order, applying the action to each node
 * before its children.
 */
using System;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 先序访问者
	/// </summary>
	public class PreOrderVisitor<TPage> : IVisitor<TPage> where TPage : Models.Page
	{
		private readonly Action<Node<TPage>> action;

		public PreOrderVisitor(Action<Node<TPage>> action)
		{
			this.action = action;
		}

		/// <summary>
		/// Children are reached through Accept, in collection order. A null action still walks the
		/// whole tree.
		/// </summary>
		public void Visit(Node<TPage> node)
		{
			if (action != null)
				action.Invoke(node);

			foreach (var child in node.Children)
			{
				child.Accept(this);
			}
		}
	}
}
