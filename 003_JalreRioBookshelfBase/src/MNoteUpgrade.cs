/*
 * Wraps a native note-upgrade object. The properties report whether an upgrade is needed, whether
 * it needs a dialog, and how far it has got, and UpgradeDatabase runs the upgrade through
 * Module1.UpgradeNotes. Notes from the native side arrive at Notify, which turns each of its three
 * handled codes into the same ProgressUpdate event with empty args. A handler therefore reads
 * Progress to get the current value. Dispose resets and then disposes the observer handle and the
 * native object.
 */
namespace JalreRio.Bookshelf.Base
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class MNoteUpgrade: IEventObserver, IDisposable
    {
        // Fields
        private EventHandler fProgressUpdate;
        /// <summary>
        /// Owned for this instance's whole life; every property and UpgradeDatabase reach it
        /// through op_MemberSelection.
        /// </summary>
        private readonly NativeNoteUpgrade fNoteUpgrade;
        private readonly EventObserverHandle fObserver;

        public unsafe MNoteUpgrade()
        {
            fNoteUpgrade = new NativeNoteUpgrade(Module1.NewNoteUpgrade());
            fObserver = new EventObserverHandle(this);
        }

        // Properties
        public unsafe bool NeedsUpgrade
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Module1.NoteUpgradeNeeded(NativeNoteUpgrade.op_MemberSelection(fNoteUpgrade));
            }
        }
        public unsafe bool NeedsDialog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Module1.NoteUpgradeNeedsDialog(NativeNoteUpgrade.op_MemberSelection(fNoteUpgrade));
            }
        }
        /// <summary>
        /// Read fresh from the native object on each get; no range is enforced here.
        /// </summary>
        public unsafe float Progress
        {
            get
            {
                return Module1.NoteUpgradeProgress(NativeNoteUpgrade.op_MemberSelection(fNoteUpgrade));
            }
        }

        // Methods
        private unsafe void Release()
        {
            fObserver.Reset(null);
            fNoteUpgrade.Reset(null);
        }
        public unsafe void UpgradeDatabase()
        {
            Module1.UpgradeNotes(NativeNoteUpgrade.op_MemberSelection(fNoteUpgrade));
        }
        public virtual unsafe void Notify(int inNote, void* ioParam)
        {
            // A zero code or a null parameter raises nothing, and codes other than the three below
            // are ignored.
            if ((inNote != 0) && (ioParam != null))
            {
                // All three branches raise ProgressUpdate with this as sender and EventArgs.Empty.
                // The first calls the delegate inline and the others go through
                // raise_ProgressUpdate, with the same effect.
                if (inNote == 0x13ce)
                {
                    EventArgs e = EventArgs.Empty;
                    EventHandler progressUpdate = fProgressUpdate;
                    if (progressUpdate != null)
                    {
                        progressUpdate(this, e);
                    }
                }
                else if (inNote == 0x13cf)
                {
                    raise_ProgressUpdate(this, EventArgs.Empty);
                }
                else if (inNote == 0x13d0)
                {
                    raise_ProgressUpdate(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler ProgressUpdate
        {
            // Synchronized locks this instance, so concurrent adds and removes do not lose a
            // handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fProgressUpdate = (EventHandler)Delegate.Combine(fProgressUpdate, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fProgressUpdate = (EventHandler)Delegate.Remove(fProgressUpdate, value); }
        }
        protected void raise_ProgressUpdate(object value0, EventArgs value1)
        {
            // The local copy keeps a concurrent remove from leaving a null delegate between the
            // check and the call.
            EventHandler progressUpdate = fProgressUpdate;
            if (progressUpdate != null)
            {
                progressUpdate(value0, value1);
            }
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Both handles are disposed even if Release or the observer's Dispose throws. When
                // disposing is false nothing is released.
                try
                {
                    Release();
                }
                finally
                {
                    try
                    {
                        ((IDisposable)fObserver).Dispose();
                    }
                    finally
                    {
                        ((IDisposable)fNoteUpgrade).Dispose();
                    }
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
