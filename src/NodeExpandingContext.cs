/*
 * Makes one database session reachable through the static Current while node-expansion work runs.
 * The parameterless constructor opens and owns a session. The other constructor borrows the
 * caller's session. Dispose clears Current and closes only an owned session.
 */
using System;
using LorneTro.Controllers;
using LorneTro.Data;

namespace LorneTro
{
    /// <summary>
    /// 节点展开上下文
    /// </summary>
    class NodeExpandingContext : IDisposable
    {
        static NodeExpandingContext current;

        ISession session;
        bool closeSession;

        public NodeExpandingContext()
        {
            this.session = ShellController.Instance.GenealogyDb.OpenSession();
            this.closeSession = true;

            // Each new context replaces Current without keeping the earlier one, so disposing an
            // inner context leaves Current null.
            current = this;
        }

        public NodeExpandingContext(ISession session)
        {
            this.session = session;

            current = this;
        }

        public static NodeExpandingContext Current { get { return current; } }

        public ISession Session { get { return this.session; } }

        public void Dispose()
        {
            current = null;

            // A borrowed session stays open and remains the caller's to close.
            if (closeSession && session != null)
            {
                session.Dispose();
            }

            this.session = null;
        }
    }
}
