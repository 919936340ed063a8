/*
 * Turns native preference notifications into .NET events through one shared instance, which the
 * static initializer creates. The native side calls Notify with a note number. Notify subtracts
 * Notes.PrefsFirst and raises the event that matches the offset. Managed code can also raise two
 * of the events directly through the Notify methods. A static flag records when the observer has
 * been released or finalized, and Exists reports it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace JalreRio.Bookshelf.Base
{
    public class PreferencesObserver : IEventObserver, IDisposable
    {
        private readonly EventObserverHandle fObserver;

        public event EventHandler<EventArgs> BaseFontSizeChanged;
        /// <summary>
        /// Each raise helper copies the delegate to a local first, so a handler removed between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected void raise_BaseFontSizeChanged(object value0, EventArgs value1) { var s = BaseFontSizeChanged; if (s != null) s(value0, value1); }
        public event EventHandler<EventArgs> MarkerSelected;
        protected void raise_MarkerSelected(object value0, EventArgs value1) { var s = MarkerSelected; if (s != null) s(value0, value1); }
        public event EventHandler<EventArgs> ColorsChanged;
        protected void raise_ColorsChanged(object value0, EventArgs value1) { var s = ColorsChanged; if (s != null) s(value0, value1); }
        public event EventHandler<EventArgs> CollectionVisibilityChanged;
        protected void raise_CollectionVisibilityChanged(object value0, EventArgs value1) { var s = CollectionVisibilityChanged; if (s != null) s(value0, value1); }
        public event EventHandler<EventArgs> DefaultContentFolderChanged;
        protected void raise_DefaultContentFolderChanged(object value0, EventArgs value1) { var s = DefaultContentFolderChanged; if (s != null) s(value0, value1); }
        public event EventHandler<EventArgs> ColumnViewWidthChanged;
        protected void raise_ColumnViewWidthChanged(object value0, EventArgs value1) { var s = ColumnViewWidthChanged; if (s != null) s(value0, value1); }

        /// <summary>
        /// This flag is static and shared by the whole type. ReleaseObserver and MarkFinalized set
        /// it to true, and it is never set back to false.
        /// </summary>
        private static bool fFinalized = false;
        private static readonly PreferencesObserver fInstance = new PreferencesObserver();

        public static PreferencesObserver Instance
        {
            get
            {
                if (fInstance == null)
                    throw new NullReferenceException();
                return fInstance;
            }
        }

        public static bool Exists => !fFinalized;

        private PreferencesObserver()
        {
            // The handle is given this instance, which is the IEventObserver whose Notify receives
            // the notes.
            fObserver = new EventObserverHandle(this);
        }

        /// <summary>
        /// Notes 1080 to 1085 are, in order, base font size, marker selected, colours, collection
        /// visibility, default content folder and column view width.
        /// </summary>
        public unsafe void Notify(int inNote, void* ioParam)
        {
            // Example: a note equal to PrefsFirst + 2 gives offset 2 and raises ColorsChanged. An
            // offset outside 0 to 5, including a negative one, matches no case and raises nothing.
            switch (inNote - Notes.PrefsFirst)
            {
                case 0: raise_BaseFontSizeChanged(this, EventArgs.Empty); break;
                case 1: raise_MarkerSelected(this, EventArgs.Empty); break;
                case 2: raise_ColorsChanged(this, EventArgs.Empty); break;
                case 3: raise_CollectionVisibilityChanged(this, EventArgs.Empty); break;
                case 4: raise_DefaultContentFolderChanged(this, EventArgs.Empty); break;
                case 5: raise_ColumnViewWidthChanged(this, EventArgs.Empty); break;
            }
        }

        public void NotifyColorsChanged()
        {
            // Unlike Notify, which passes this as sender, this passes a null sender, so handlers
            // must not rely on the sender argument.
            var s = ColorsChanged;
            if (s != null) s(null, EventArgs.Empty);
        }

        public void NotifyCollectionVisibilityChanged()
        {
            var s = CollectionVisibilityChanged;
            if (s != null) s(null, EventArgs.Empty);
        }

        private unsafe void ReleaseObserver()
        {
            fObserver.Reset(0);
            // Once the handle is reset, Exists returns false for every caller, because the flag is
            // static.
            fFinalized = true;
        }

        private void MarkFinalized()
        {
            fFinalized = true;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally block disposes the handle even if ReleaseObserver throws.
                try { ReleaseObserver(); }
                finally { ((IDisposable)fObserver).Dispose(); }
            }
            else
            {
                // The finalizer path only sets the flag and leaves the handle alone.
                MarkFinalized();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
