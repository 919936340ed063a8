/*
 * Wraps one native asset-download object in a process-wide singleton. Queries and commands such as
 * busy state, counts, pause, resume, cancel, clearing history and shutdown go straight to Module1
 * functions that take the pointer fAD. Public events, each fired through its matching protected
 * raise_ method, report busy and history changes, each download's lifecycle and progress, and the
 * steps of installing assets and files. Shutdown resets the observer handle before native
 * shutdown, while disposal resets it and also sets the static flag that Exists reports.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base {
    public partial class MAssetDownload : IEventObserver, IDisposable {
        #region Event Dispatcher Code

        public event EventHandler<EventArgs> BusyChanged;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a subscriber that unsubscribes
        /// on another thread between the check and the call cannot leave a null to invoke; every
        /// raise_ method below follows this pattern.
        /// </summary>
        protected void raise_BusyChanged(object sender, EventArgs args) {
            EventHandler<EventArgs> handler = BusyChanged;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<EventArgs> HistoryChanged;

        protected void raise_HistoryChanged(object sender, EventArgs args) {
            EventHandler<EventArgs> handler = HistoryChanged;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<EventArgs> DownloadPause;

        protected void raise_DownloadPause(object sender, EventArgs args) {
            EventHandler<EventArgs> handler = DownloadPause;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<EventArgs> DownloadResume;

        protected void raise_DownloadResume(object sender, EventArgs args) {
            EventHandler<EventArgs> handler = DownloadResume;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadAdded;

        protected void raise_DownloadAdded(object sender, DownloadEventArgs args) {
            EventHandler<DownloadEventArgs> handler = DownloadAdded;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadStarted;

        protected void raise_DownloadStarted(object sender, DownloadEventArgs args) {
            EventHandler<DownloadEventArgs> handler = DownloadStarted;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadEnded;

        protected void raise_DownloadEnded(object sender, DownloadEventArgs args) {
            EventHandler<DownloadEventArgs> handler = DownloadEnded;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadProgressEventArgs> DownloadStatusChanged;

        protected void raise_DownloadStatusChanged(object sender, DownloadProgressEventArgs args) {
            EventHandler<DownloadProgressEventArgs> handler = DownloadStatusChanged;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadSuccess;

        protected void raise_DownloadSuccess(object sender, DownloadEventArgs args) {
            EventHandler<DownloadEventArgs> handler = DownloadSuccess;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadCanceled;

        protected void raise_DownloadCanceled(object sender, DownloadEventArgs args) {
            EventHandler<DownloadEventArgs> handler = DownloadCanceled;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<DownloadEventArgs> DownloadFailed;

        protected void raise_DownloadFailed(object sender, DownloadEventArgs args) {
            EventHandler<DownloadEventArgs> handler = DownloadFailed;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<AssetInstallEventArgs> AssetWillBeInstalled;

        protected void raise_AssetWillBeInstalled(object sender, AssetInstallEventArgs args) {
            EventHandler<AssetInstallEventArgs> handler = AssetWillBeInstalled;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<AssetInstallEventArgs> FileWillBeInstalled;

        protected void raise_FileWillBeInstalled(object sender, AssetInstallEventArgs args) {
            EventHandler<AssetInstallEventArgs> handler = FileWillBeInstalled;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<AssetInstallEventArgs> FileWasInstalled;

        protected void raise_FileWasInstalled(object sender, AssetInstallEventArgs args) {
            EventHandler<AssetInstallEventArgs> handler = FileWasInstalled;
            if (handler != null) {
                handler(sender, args);
            }
        }
        public event EventHandler<AssetInstallEventArgs> AssetInstallFinished;

        protected void raise_AssetInstallFinished(object sender, AssetInstallEventArgs args) {
            EventHandler<AssetInstallEventArgs> handler = AssetInstallFinished;
            if (handler != null) {
                handler(sender, args);
            }
        }
        #endregion

        /// <summary>
        /// Returns the one object built by the static initializer, and throws
        /// NullReferenceException instead of handing back null if that field is unset.
        /// </summary>
        public static MAssetDownload Instance {
            get {
                if (fInstance == null) {
                    throw new NullReferenceException();
                }
                return fInstance;
            }
        }

        /// <summary>
        /// True until either dispose path sets fFinalized, so it tells whether the singleton has
        /// been torn down, not whether Instance is non-null.
        /// </summary>
        public static bool Exists {
            [return: MarshalAs(UnmanagedType.U1)] get { return !fFinalized; }
        }

        /// <summary>
        /// Each member from here to ClearHistory passes fAD to the matching Module1 function and
        /// returns its result unchanged; the MarshalAs attributes mark the bool as a one-byte
        /// value.
        /// </summary>
        unsafe public bool Busy { [return: MarshalAs(UnmanagedType.U1)] get { return Module1.AssetDownloadBusy(fAD); } }
        unsafe public int Count { get { return Module1.AssetDownloadCount(fAD); } }
        unsafe public int Remaining { get { return Module1.AssetDownloadRemaining(fAD); } }
        unsafe public void Pause() { Module1.AssetDownloadPause(fAD); }
        unsafe public void Resume() { Module1.AssetDownloadResume(fAD); }
        unsafe public void CancelAll() { Module1.AssetDownloadCancelAll(fAD); }
        unsafe public void ClearHistory() { Module1.AssetDownloadClearHistory(fAD); }

        /// <summary>
        /// Resets the observer with 0 first, then asks the native side to shut down; fFinalized is
        /// not set here, so Exists still returns true afterwards.
        /// </summary>
        unsafe public void OnShutdown() { fObserver.Reset(0); Module1.AssetDownloadShutdown(fAD); }

        /// <summary>
        /// Both teardown helpers set fFinalized, but only Destroy, the explicit-dispose path, also
        /// resets the observer.
        /// </summary>
        unsafe private void Destroy() { fObserver.Reset(0); fFinalized = true; }
        private void FinalizeInstance() { fFinalized = true; }

        /// <summary>
        /// True comes from Dispose(); the finally makes fObserver.Dispose run even if Destroy
        /// throws. The false branch only sets the flag and touches no other managed object.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    Destroy();
                } finally {
                    fObserver.Dispose();
                }
            } else {
                FinalizeInstance();
            }
        }
		/// <summary>
		/// SuppressFinalize tells the runtime not to run a finalizer for an object that was already
		/// disposed explicitly.
		/// </summary>
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        
        /// <summary>
        /// Static and shared by the whole type, so once either dispose path sets it, Exists returns
        /// false for the rest of the process.
        /// </summary>
        private static bool fFinalized = false;
        
        /// <summary>
        /// Created when the type is initialized, so Instance always hands out this same object.
        /// </summary>
        private static readonly MAssetDownload fInstance = new MAssetDownload();

        /// <summary>
        /// Native handle passed to every Module1 asset-download call above.
        /// </summary>
        unsafe private JalreRioNative.AssetDownload *fAD;
        /// <summary>
        /// Reset in OnShutdown and Destroy, and disposed in Dispose(true).
        /// </summary>
        private readonly EventObserverHandle fObserver; 
    }
}
