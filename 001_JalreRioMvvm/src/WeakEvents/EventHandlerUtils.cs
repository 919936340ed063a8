using System;

namespace JalreRio.Mvvm.WeakEvents
{
    /// <summary>
    /// Makes event subscriptions that don't keep their subscriber alive.
    /// </summary>
    public static class EventHandlerUtils
    {
        /// <summary>
        /// Wraps an instance method handler so that the event source holds the subscriber only weakly.
        /// Once the subscriber is collected, the next event calls <paramref name="unregister"/> to detach the wrapper.
        /// </summary>
        public static EventHandler<E> MakeWeak<E>( EventHandler<E> eventHandler, UnregisterCallback<E> unregister ) where E : EventArgs
        {
            if ( eventHandler == null )
                throw new ArgumentNullException( "eventHandler" );
            if ( eventHandler.Method.IsStatic || eventHandler.Target == null )
                throw new ArgumentException( "Only instance methods are supported.", "eventHandler" );

            Type wehType = typeof( WeakEventHandler<,> ).MakeGenericType( eventHandler.Method.DeclaringType, typeof( E ) );
            IWeakEventHandler<E> weh = (IWeakEventHandler<E>)Activator.CreateInstance( wehType, eventHandler, unregister );
            return weh.Handler;
        }
    }
}
