// Stand-in for System.Windows.Interactivity (the Blend SDK behaviour library, which no registry serves):
// only the members that JalreRio.Mvvm's behaviours use. A behaviour is attached to one element at a time.
using System;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObjectBase { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObjectBase != null && AssociatedObjectBase != dependencyObject)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            AssociatedObjectBase = dependencyObject;
            OnAttachedCore();
        }

        public void Detach()
        {
            if (AssociatedObjectBase == null)
                return;
            OnDetachingCore();
            AssociatedObjectBase = null;
        }

        internal abstract void OnAttachedCore();
        internal abstract void OnDetachingCore();
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get { return (T)AssociatedObjectBase; } }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        internal override void OnAttachedCore() { OnAttached(); }
        internal override void OnDetachingCore() { OnDetaching(); }
    }
}
