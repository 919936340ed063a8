/*
 * Wraps a native licence-update object and turns the notes it sends into managed events. The
 * constructor creates the native object from the credentials, and an observer handle that holds
 * this instance. Start then hands the service and metadata references to the native side. Later
 * notes arrive at Notify, which raises Started, Progress, Finished, Error or Canceled. Cancel,
 * SetFullMetadataImport, AddNewAssetsToDownloadQueue and the instance properties all act on that
 * same native object, which Dispose resets. The two static members decide whether an update is
 * needed without any instance.
 */
namespace JalreRio.Bookshelf.Base
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class MLicenseUpdate: IEventObserver, IDisposable
    {
        // Fields
        private EventHandler fStarted;
        private EventHandler fFinished;
        private EventHandler fCanceled;
        private ProgressHandler fProgress;
        private ErrorHandler fError;
        /// <summary>
        /// Owned for this instance's whole life. Every instance call below reaches it through
        /// op_MemberSelection, and Release resets it to null.
        /// </summary>
        private readonly NativeLicenseUpdate fLicenseUpdate;
        /// <summary>
        /// Holds this instance as the IEventObserver whose Notify receives the notes. Release
        /// resets it before the native object, and Dispose disposes it first.
        /// </summary>
        private readonly EventObserverHandle fObserver;

        /// <summary>
        /// inCredentials is the form-encoded sign-in that the licence service is sent.
        /// </summary>
        public unsafe MLicenseUpdate(string inCredentials)
        {
            fLicenseUpdate = new NativeLicenseUpdate(Module1.NewLicenseUpdate(inCredentials));
            fObserver = new EventObserverHandle(this);
        }

        /// <summary>
        /// Asks the licence service for the licence; the events report how it goes.
        /// </summary>
        public unsafe void Start(string inServiceHREF, string inMetadataHREF)
        {
            // Only begins the request; the outcome comes later through Notify and the events. A
            // handler added after a note has been raised does not see that note, so attach
            // handlers before calling this.
            Module1.LicenseUpdateStart(NativeLicenseUpdate.op_MemberSelection(fLicenseUpdate), inServiceHREF, inMetadataHREF);
        }

        /// <summary>
        /// The last licence update did not finish, so the book list is incomplete.
        /// </summary>
        public static bool UpdateNeeded
        {
            get { return Module1.LicenseUpdateIncomplete(); }
        }

        /// <summary>
        /// The account was activated (inLastActivation, a date) after the licence file was written, or
        /// there is no licence file.
        /// </summary>
        public static bool IsUpdateNeeded(string inLastActivation)
        {
            DateTime activated;
            // With no licence file there is nothing to compare against. An update is then needed
            // whatever inLastActivation holds, even null or text that cannot be parsed.
            if (!System.IO.File.Exists(MOFileRef.LicenseFile))
                return true;
            // First tries the exact form: four-digit year, then two-digit month, day, hour, minute
            // and second, with no separators. If that fails, it tries any other invariant-culture
            // form; both attempts read the value as UTC. If neither parses, the result is false.
            // Otherwise the activation must be strictly later than the file's UTC write time: one
            // second after the write gives true, and exactly equal gives false.
            return (DateTime.TryParseExact(inLastActivation, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out activated)
                || DateTime.TryParse(inLastActivation, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out activated))
                && activated > System.IO.File.GetLastWriteTimeUtc(MOFileRef.LicenseFile);
        }

        // Properties
        public unsafe bool IsCanceled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return Module1.hwh(NativeLicenseUpdate.op_MemberSelection(fLicenseUpdate));
            }
        }
        public unsafe int NewAssetCount
        {
            get
            {
                return Module1.hwj(NativeLicenseUpdate.op_MemberSelection(fLicenseUpdate));
            }
        }

        // Methods
        private unsafe void Release()
        {
            // Called only from Dispose(true). Afterwards the fields still reference their handles,
            // which Dispose then disposes.
            fObserver.Reset(null);
            fLicenseUpdate.Reset(null);
        }
        public unsafe void SetFullMetadataImport([MarshalAs(UnmanagedType.U1)] bool val)
        {
            Module1.hwe(NativeLicenseUpdate.op_MemberSelection(fLicenseUpdate), val);
        }
        public unsafe void Cancel()
        {
            Module1.hwg(NativeLicenseUpdate.op_MemberSelection(fLicenseUpdate));
        }
        public virtual unsafe void Notify(int inNote, void* ioParam)
        {
            // Notes with a zero code or a null parameter are dropped, including the finish and
            // cancel notes. Codes other than the five below are ignored.
            if ((inNote != 0) && (ioParam != null))
            {
                if (inNote == 0x13d8)
                {
                    EventArgs e = EventArgs.Empty;
                    // Raises Started inline, with this as sender and empty args, just as
                    // raise_Started would.
                    EventHandler started = fStarted;
                    if (started != null)
                    {
                        started(this, e);
                    }
                }
                else if (inNote == 0x13d9)
                {
                    // Builds the progress args from the parameter block: the ustring16 text at
                    // byte offset 12, then the ints at offsets 4 and 8, passed to the constructor
                    // in that order.
                    LicenseUpdateProgressEventArgs eea = new LicenseUpdateProgressEventArgs(Module1.GetUstring16Text((JalreRioNative.ustring16*)((byte*)ioParam + 12)), *(int*)((byte*)ioParam + 4), *(int*)((byte*)ioParam + 8));
                    raise_Progress(eea);
                }
                else if (inNote == 0x13da)
                {
                    raise_Finished(this, EventArgs.Empty);
                }
                else if (inNote == 0x13db)
                {
                    // The whole parameter block is read as a ManagedBlock28 and formatted by
                    // Module1.fmt into the string the error args are built from.
                    LicenseUpdateErrorEventArgs args2 = new LicenseUpdateErrorEventArgs(Module1.fmt((ManagedBlock28*)ioParam));
                    raise_Error(args2);
                }
                else if (inNote == 0x13dc)
                {
                    raise_Canceled(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler Started
        {
            // Synchronized locks this instance, so concurrent adds and removes on any of the five
            // events do not lose a handler. Raising an event does not take the lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fStarted = (EventHandler)Delegate.Combine(fStarted, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fStarted = (EventHandler)Delegate.Remove(fStarted, value); }
        }
        protected void raise_Started(object value0, EventArgs value1)
        {
            // Copying the delegate to a local, as every raise_ method here does, means a handler
            // removed on another thread after the null check cannot leave a null to invoke.
            EventHandler started = fStarted;
            if (started != null)
            {
                started(value0, value1);
            }
        }
        public event EventHandler Finished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fFinished = (EventHandler)Delegate.Combine(fFinished, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fFinished = (EventHandler)Delegate.Remove(fFinished, value); }
        }
        protected void raise_Finished(object value0, EventArgs value1)
        {
            EventHandler finished = fFinished;
            if (finished != null)
            {
                finished(value0, value1);
            }
        }
        public event EventHandler Canceled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fCanceled = (EventHandler)Delegate.Combine(fCanceled, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fCanceled = (EventHandler)Delegate.Remove(fCanceled, value); }
        }
        protected void raise_Canceled(object value0, EventArgs value1)
        {
            EventHandler canceled = fCanceled;
            if (canceled != null)
            {
                canceled(value0, value1);
            }
        }
        /// <summary>
        /// Progress and Error handlers receive only their args, with no sender, unlike the three
        /// EventHandler events.
        /// </summary>
        public event ProgressHandler Progress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fProgress = (ProgressHandler)Delegate.Combine(fProgress, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fProgress = (ProgressHandler)Delegate.Remove(fProgress, value); }
        }
        protected void raise_Progress(LicenseUpdateProgressEventArgs value0)
        {
            ProgressHandler progress = fProgress;
            if (progress != null)
            {
                progress(value0);
            }
        }
        public event ErrorHandler Error
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { fError = (ErrorHandler)Delegate.Combine(fError, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { fError = (ErrorHandler)Delegate.Remove(fError, value); }
        }
        protected void raise_Error(LicenseUpdateErrorEventArgs value0)
        {
            ErrorHandler error = fError;
            if (error != null)
            {
                error(value0);
            }
        }
        public unsafe void AddNewAssetsToDownloadQueue()
        {
            Module1.hwk(NativeLicenseUpdate.op_MemberSelection(fLicenseUpdate));
        }
        /// <summary>
        /// Nothing is released unless disposing is true. The nested finally blocks dispose both
        /// handles even if Release or the observer's Dispose throws, with the observer handle
        /// disposed first.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool s)
        {
            if (s)
            {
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
                        ((IDisposable)fLicenseUpdate).Dispose();
                    }
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Delegates
        public delegate void ErrorHandler(LicenseUpdateErrorEventArgs eea);
        public delegate void ProgressHandler(LicenseUpdateProgressEventArgs pea);
    }
}
