using System;

namespace LorneTro.Typographics.Utils
{
    /// <summary>
    /// 支持父辈优先
    /// </summary>
    public class ParentFirstVisitor : IVisitor
    {
        private readonly Action<Node> action;

        /// <exception cref="System.ArgumentNullException">action 为 null。</exception>
        public ParentFirstVisitor(Action<Node> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            this.action = action;
        }

        /// <summary>
        /// Visits the specified node.
		/// 继续访问node的所有的子节点.
		/// 在访问子节点之前会首先调用action.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Visit(Node node)
        {
            // Pre-order: for root A with children B and C, where B has child D, the order is A, B,
            // D, C. The node the visit starts from always comes first.
            action(node);
            foreach (Node child in node.Children)
            {
                child.Accept(this);
            }
        }
    }
}
