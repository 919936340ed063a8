/*
 * A contract exposing one EventHandler<E> via Handler, with E restricted to EventArgs types.
 */
using System;

namespace JalreRio.Mvvm.WeakEvents
{
    public interface IWeakEventHandler<E> where E : EventArgs
    {
        EventHandler<E> Handler { get; }
    }
}
