/*
 * A delegate signature taking one EventHandler<E>, where E derives from EventArgs, and returning
 * nothing.
 */
using System;

namespace JalreRio.Mvvm.WeakEvents
{
    public delegate void UnregisterCallback<E>( EventHandler<E> eventHandler ) where E : EventArgs;
}
