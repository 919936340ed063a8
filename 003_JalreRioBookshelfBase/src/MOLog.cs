/*
 * Relays native log notes to managed subscribers through one shared instance, which the static
 * initializer builds with the private constructor. Notify passes on only Notes.LogMessage: it
 * turns the note's parameter into text with Notes.Text and raises LogEvent. Disposing the shared
 * instance resets and disposes its observer handle, yet Instance still returns the same object
 * afterwards.
 */
namespace JalreRio.Bookshelf.Base
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class MOLog: IEventObserver, IDisposable
    {
        // Fields
        private static bool fFinalized = false;
        /// <summary>
        /// Created during type initialization, so fInstance is already set before Instance can be
        /// read.
        /// </summary>
        private static readonly MOLog fInstance = new MOLog();
        private LogEventHandler fLogEvent;
        private readonly EventObserverHandle fObserver;

        // Properties
        public static MOLog Instance
        {
            get
            {
                if (fInstance == null)
                {
                    throw new NullReferenceException();
                }
                return fInstance;
            }
        }

        // Events
        public event LogEventHandler LogEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fLogEvent = (LogEventHandler)Delegate.Combine(fLogEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fLogEvent = (LogEventHandler)Delegate.Remove(fLogEvent, value); }
        }

        // Methods
        private MOLog()
        {
            fObserver = new EventObserverHandle(this);
        }
        public unsafe void Notify(int inNote, void* ioParam)
        {
            if (inNote == Notes.LogMessage)
            {
                raise_LogEvent(Notes.Text(ioParam, 0));
            }
        }
        protected void raise_LogEvent(string value0)
        {
            LogEventHandler logEvent = fLogEvent;
            if (logEvent != null)
            {
                logEvent(value0);
            }
        }
        private unsafe void Release()
        {
            fObserver.Reset(null);
            // fFinalized is set on both Dispose paths, here and in the branch where disposing is
            // false.
            fFinalized = true;
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // When disposing is false only the flag is set, and the observer handle is left
            // untouched.
            if (!disposing)
            {
                fFinalized = true;
            }
            else
            {
                try
                {
                    Release();
                }
                finally
                {
                    ((IDisposable)fObserver).Dispose();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
