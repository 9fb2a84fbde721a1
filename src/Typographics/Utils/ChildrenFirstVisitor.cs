using System;

namespace LorneTro.Typographics.Utils
{
    /// <summary>
    /// 支持孩子节点优先
    /// </summary>
    public class ChildrenFirstVisitor : IVisitor
    {
        /// <summary>
        /// Applied to every node after all of its descendants.
        /// </summary>
        private readonly Action<Node> action;

        /// <exception cref="System.ArgumentNullException">action 为 null。</exception>
        public ChildrenFirstVisitor(Action<Node> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            this.action = action;
        }

        /// <summary>
        /// Visits the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public void Visit(Node node)
        {
            // Post-order: for a chain A, B, C (A is the root), the action runs on C, then B, then
            // A. The node the visit starts from always comes last.
            foreach (Node child in node.Children)
            {
                child.Accept(this);
            }
            action(node);
        }
    }
}
