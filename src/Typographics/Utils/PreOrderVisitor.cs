/*
 * Walks a node tree depth-first in pre-order, running the action on a node before its children.
 */
using System;

namespace LorneTro.Typographics.Utils
{
	/// <summary>
	/// 先序访问者
	/// </summary>
	public class PreOrderVisitor : IVisitor
	{
		private readonly Action<Node> action;

		public PreOrderVisitor(Action<Node> action)
		{
			this.action = action;
		}

		/// <summary>
		/// Recursion goes through Accept, so children visit in collection order; a null action just
		/// walks.
		/// </summary>
		public void Visit(Node node)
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
