// Stand-in for System.Windows.Interactivity, which no registry here serves: the Behavior<T> base
// class that Controls/TreeViewBehavior uses, attached to an object through Attach.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(T associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }
}
