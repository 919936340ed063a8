/*
 * Lets an event source call an instance method without keeping the method's object alive. The
 * source's delegate points at this wrapper, which reaches the subscriber only through a
 * WeakReference. Handler and the implicit conversion return the same fHandler, which Invoke later
 * passes to the unregister callback once the target is gone.
 */
using System;

namespace JalreRio.Mvvm.WeakEvents
{
    /// <summary>
    /// Holds the target of an event handler weakly and calls its method through an open delegate.
    /// </summary>
    public class WeakEventHandler<T, E> : IWeakEventHandler<E> where T : class where E : EventArgs
    {
        private delegate void OpenEventHandler( T @this, object sender, E e );

        private readonly WeakReference fTargetRef;
        private readonly OpenEventHandler fOpenHandler;
        private readonly EventHandler<E> fHandler;
        private UnregisterCallback<E> fUnregister;

        public WeakEventHandler( EventHandler<E> eventHandler, UnregisterCallback<E> unregister )
        {
            fTargetRef = new WeakReference( eventHandler.Target );
            // A null target makes the first parameter the instance, so this delegate holds no
            // reference to the subscriber.
            fOpenHandler = (OpenEventHandler)Delegate.CreateDelegate( typeof( OpenEventHandler ), null, eventHandler.Method );
            fHandler = Invoke;
            fUnregister = unregister;
        }

        public EventHandler<E> Handler
        {
            get { return fHandler; }
        }

        public void Invoke( object sender, E e )
        {
            T target = (T)fTargetRef.Target;

            if ( target != null )
            {
                fOpenHandler.Invoke( target, sender, e );
            }
            else if ( fUnregister != null )
            {
                fUnregister( fHandler );
                // Cleared so the callback runs at most once.
                fUnregister = null;
            }
        }

        public static implicit operator EventHandler<E>( WeakEventHandler<T, E> weh )
        {
            return weh.fHandler;
        }
    }
}
