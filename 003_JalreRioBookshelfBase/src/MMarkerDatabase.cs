/*
 * Wraps native marker-database, highlight, tooltip and picture-book search objects in managed
 * classes that answer queries by forwarding them to Module1 calls. MMarkerDatabase holds one
 * statically created instance. Its sharing preferences are fetched fresh on each access through
 * Module1.MarkersDatabaseInstance, while its task calls pass the stored fMdb pointer, and it
 * exposes events whose raise_ methods invoke the current subscribers. MAnnotation caches a
 * measured height per width so that repeated layout calls skip native measurement. Each class
 * disposes the same way: it resets its handle to zero inside try and then disposes the handle in
 * finally, so disposal still happens if the reset throws.
 */
using System; 
using System.Collections.Generic; 
using System.Drawing;
using System.Runtime.InteropServices;  
namespace JalreRio.Bookshelf.Base
{
	public partial class MMarkerDatabase: IEventObserver, IDisposable
	{
		/// <summary>
		/// Only sets the static flag, so once any instance is finalized, Exists reports false for
		/// every caller.
		/// </summary>
		~MMarkerDatabase()
		{
			fFinalized = true;
		}
		
        /// <summary>
        /// The disposing path releases the observer, which also sets fFinalized. The other path
        /// only sets the flag, so either path leaves Exists false.
        /// </summary>
        unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseObserver();
				}
				finally
				{
					((IDisposable)fObserver).Dispose();
				}
			}
			else
			{
                fFinalized = true;
			}
		}

        unsafe public void Dispose()
        {
            this.Dispose(true);
            // Explicit disposal has already done the finalizer's work, so the finalizer is
            // suppressed.
            GC.SuppressFinalize(this);
        }

		
		unsafe void ReleaseObserver()
		{
			// Dropping the native reference here happens before the handle itself is disposed in
			// the finally block of Dispose(bool).
			fObserver.Reset(0);
			fFinalized = true;
		}
		
		/// <summary>
		/// Throws rather than returning null, which can only happen if this is read before the
		/// static initializer of fInstance has finished.
		/// </summary>
		static public MMarkerDatabase Instance 
		{
			get {
				if (fInstance == null) {
					throw new NullReferenceException();
				}
				return fInstance;
			}
		}
		
		/// <summary>
		/// Reads the static flag, so the answer is shared by all instances rather than tied to this
		/// one.
		/// </summary>
		static public bool Exists
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return !fFinalized; }
		}
		
		/// <summary>
		/// Nothing is cached. Each get or set fetches the native database instance and its sharing
		/// preferences again, so the value always reflects native state at the time of the call.
		/// </summary>
		unsafe public bool SyncingOn
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Module1.SyncingOn(Module1.SharingPrefsOf(Module1.MarkersDatabaseInstance())); }
			[param: MarshalAs(UnmanagedType.U1)]
			set { Module1.SetSyncingOn(Module1.SharingPrefsOf(Module1.MarkersDatabaseInstance()), value); }
		}
		
		unsafe public bool FriendsCanModify 
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Module1.FriendsCanModify(Module1.SharingPrefsOf(Module1.MarkersDatabaseInstance())); }
			[param: MarshalAs(UnmanagedType.U1)]
			set { Module1.SetFriendsCanModify(Module1.SharingPrefsOf(Module1.MarkersDatabaseInstance()), value); }
		}
		
		unsafe public bool ShowSyncingPrompt 
		{	
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Module1.ShowSyncingPrompt(Module1.SharingPrefsOf(Module1.MarkersDatabaseInstance())); }
			[param: MarshalAs(UnmanagedType.U1)]
			set { Module1.SetShowSyncingPrompt(Module1.SharingPrefsOf(Module1.MarkersDatabaseInstance()), value); }
		}
		
		unsafe public int  BestTaskInterval 
		{ 
			// The native value is multiplied by 1000; for example, a native 30 is returned as
			// 30000.
			get { return Module1.BestTaskInterval(Module1.MarkersDatabaseInstance()) * 1000; }
		}
		
		unsafe public void  RequestDiscussedBooks()
		{
			Module1.RequestDiscussedBooks(fMdb);
		}
		
		/// <summary>
		/// InitSharingTasks, RunSharingTasks, Quit and CheckForSubscriptions pass the pointer
		/// stored in fMdb, unlike the properties, which look up MarkersDatabaseInstance each time.
		/// </summary>
		unsafe public void  InitSharingTasks()
		{
			Module1.InitSharingTasks(fMdb);
		}

		unsafe public void  RunSharingTasks()
		{
			Module1.RunSharingTasks(fMdb);
		}

		unsafe public void Quit() 
		{
			Module1.QuitSharingTasks(fMdb);
		}
		
		/// <summary>
		/// Uses the looked-up database instance rather than fMdb.
		/// </summary>
		unsafe public void  SyncFriends()
		{
			Module1.SyncFriends(Module1.MarkersDatabaseInstance());
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool CheckForSubscriptions()
		{
			return Module1.CheckForSubscriptions(fMdb);
		}
		
		unsafe public bool  Busy 
		{ 
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Module1.MarkersDatabaseBusy(Module1.MarkersDatabaseInstance()); }
		}
		
		unsafe public bool ShowWarning
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Module1.ShowSharingWarning(Module1.MarkersDatabaseInstance()); }
		}
		
		/// <summary>
		/// Created by the static initializer, so Instance returns this object from the first access
		/// on.
		/// </summary>
		static readonly MMarkerDatabase fInstance = new MMarkerDatabase();
		
		/// <summary>
		/// Static, so finalizing or disposing any instance changes Exists for all code.
		/// </summary>
		static bool fFinalized = false;
		
		/// <summary>
		/// Raw native pointer handed to the sharing-task and subscription calls.
		/// </summary>
		unsafe JalreRioNative.MarkersDatabase* fMdb;
		/// <summary>
		/// Handle to the native observer; Dispose(true) resets it and then disposes it.
		/// </summary>
		readonly EventObserverHandle fObserver;
		
		/// <summary>
		/// Synchronized on an instance accessor locks this object, so concurrent adds and removes
		/// cannot lose a subscriber. Combine and Remove build a new delegate rather than changing
		/// the old one.
		/// </summary>
		public event System.EventHandler<EventArgs> WebServiceStarted
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fWebServiceStarted = (EventHandler<EventArgs>)System.Delegate.Combine(fWebServiceStarted, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fWebServiceStarted = (EventHandler<EventArgs>)System.Delegate.Remove(fWebServiceStarted, value);
			}
		}
		
		protected void raise_WebServiceStarted(object value0, EventArgs value1) { 
			// Copying to a local keeps a concurrent remove from nulling the field between the null
			// check and the call.
			System.EventHandler<EventArgs> s = fWebServiceStarted;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<EventArgs> fWebServiceStarted;
		
		public event System.EventHandler<EventArgs> WebServiceReady
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fWebServiceReady = (EventHandler<EventArgs>)System.Delegate.Combine(fWebServiceReady, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fWebServiceReady = (EventHandler<EventArgs>)System.Delegate.Remove(fWebServiceReady, value);
			}
		}
		
		protected void raise_WebServiceReady(object value0, EventArgs value1) { 
			System.EventHandler<EventArgs> s = fWebServiceReady;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<EventArgs> fWebServiceReady;
		
		public event System.EventHandler<EventArgs> WebServiceRunTasks
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fWebServiceRunTasks = (EventHandler<EventArgs>)System.Delegate.Combine(fWebServiceRunTasks, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fWebServiceRunTasks = (EventHandler<EventArgs>)System.Delegate.Remove(fWebServiceRunTasks, value);
			}
		}

		protected void raise_WebServiceRunTasks(object value0, EventArgs value1) {
			System.EventHandler<EventArgs> s = fWebServiceRunTasks;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<EventArgs> fWebServiceRunTasks;
		
		/// <summary>
		/// Carries WebServiceFailedEventArgs, the same argument type that SubscribeFailed uses.
		/// </summary>
		public event System.EventHandler<WebServiceFailedEventArgs> WebServiceFailed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fWebServiceFailed = (EventHandler<WebServiceFailedEventArgs>)System.Delegate.Combine(fWebServiceFailed, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fWebServiceFailed = (EventHandler<WebServiceFailedEventArgs>)System.Delegate.Remove(fWebServiceFailed, value);
			}
		}
		
		protected void raise_WebServiceFailed(object value0, WebServiceFailedEventArgs value1) {
			System.EventHandler<WebServiceFailedEventArgs> s = fWebServiceFailed;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<WebServiceFailedEventArgs> fWebServiceFailed;
		
		public event System.EventHandler<WebServiceFailedEventArgs> SubscribeFailed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fSubscribeFailed = (EventHandler<WebServiceFailedEventArgs>)System.Delegate.Combine(fSubscribeFailed, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fSubscribeFailed = (EventHandler<WebServiceFailedEventArgs>)System.Delegate.Remove(fSubscribeFailed, value);
			}
		}
		
		protected void raise_SubscribeFailed(object value0, WebServiceFailedEventArgs value1) { 
			System.EventHandler<WebServiceFailedEventArgs> s = fSubscribeFailed;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<WebServiceFailedEventArgs> fSubscribeFailed;
		
		public event System.EventHandler<EventArgs> SubscribeSuccess
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fSubscribeSuccess = (EventHandler<EventArgs>)System.Delegate.Combine(fSubscribeSuccess, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fSubscribeSuccess = (EventHandler<EventArgs>)System.Delegate.Remove(fSubscribeSuccess, value);
			}
		}
		
		protected void raise_SubscribeSuccess(object value0, EventArgs value1) { 
			System.EventHandler<EventArgs> s = fSubscribeSuccess;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<EventArgs> fSubscribeSuccess;
		
		/// <summary>
		/// Subscribers receive an MNoteSharingConflicts object as the event argument.
		/// </summary>
		public event System.EventHandler<MNoteSharingConflicts> WebServiceConflict
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				fWebServiceConflict = (EventHandler<MNoteSharingConflicts>)System.Delegate.Combine(fWebServiceConflict, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				fWebServiceConflict = (EventHandler<MNoteSharingConflicts>)System.Delegate.Remove(fWebServiceConflict, value);
			}
		}
		
		protected void raise_WebServiceConflict(object value0, MNoteSharingConflicts value1) { 
			System.EventHandler<MNoteSharingConflicts> s = fWebServiceConflict;
			if (s != null)
				s(value0, value1);
		}
		
		System.EventHandler<MNoteSharingConflicts> fWebServiceConflict;
	}

    public sealed partial class MAnnotation : IDisposable
    {
		unsafe void ReleaseHighlight()
		{
			// Drops the native highlight reference; Dispose(bool) disposes the handle afterwards.
			fHighlight.Reset(0);
		}
    
		public unsafe bool Visible
        {
			[return: MarshalAs(UnmanagedType.U1)]
			get { HighlightHandle highlight = fHighlight;
			      // Without a native reference the property returns false instead of making the
			      // native call. HasNote, HasWindowRect and IsSubscribed use the same guard.
			      if (!highlight.HasRef()) return false; 
			      return Module1.HighlightVisible(HighlightHandle.op_MemberSelection(highlight)); }
        }
        
        public unsafe bool HasNote
        {
			[return: MarshalAs(UnmanagedType.U1)]
			get { HighlightHandle highlight = fHighlight;
			      if (!highlight.HasRef()) return false; 
			      return Module1.HighlightHasNote(HighlightHandle.op_MemberSelection(highlight)); }
        }
        
        public unsafe bool HasWindowRect
        {
			[return: MarshalAs(UnmanagedType.U1)]
			get { HighlightHandle highlight = fHighlight;
			      if (!highlight.HasRef()) return false; 
			      return Module1.HighlightHasWindowRect(HighlightHandle.op_MemberSelection(highlight)); }
        }
        
        public unsafe bool IsSubscribed
        {
			[return: MarshalAs(UnmanagedType.U1)]
			get { HighlightHandle highlight = fHighlight;
			      if (!highlight.HasRef()) return false; 
			      return Module1.HighlightIsSubscribed(HighlightHandle.op_MemberSelection(highlight)); }
        }
	
        /// <summary>
        /// Setting the cached width to zero makes the next Height call with any nonzero width
        /// measure again. AccessibilityText returns empty until that happens.
        /// </summary>
        public void Invalidate() { fWidth = 0; }

		/// <summary>
		/// The cache is keyed only on width. For example, Height(h, 400, true) measures and stores
		/// width 400, and a later call with 400 returns the stored height even if inShowFullNote
		/// differs. A call with width 0 right after Invalidate also returns the stored height
		/// without measuring.
		/// </summary>
		public unsafe int Height(int ipHDC, int inMaxWidth, [MarshalAs(UnmanagedType.U1)] bool inShowFullNote)
		{
			if (inMaxWidth != fWidth)
			{
				fHeight = Module1.HighlightHeight(fHighlight.Get(), inMaxWidth, inShowFullNote);
				fWidth = inMaxWidth;
			}
			return fHeight;
		}
        
		public string AccessibilityText
		{
			get
			{
				// Text is produced only when a handle exists and a prior Height call has left both
				// the width and the height positive; otherwise the result is an empty string.
				if(fHighlight.HasRef())
				{
					int width = fWidth;
					if (width > 0)
					{
						int height = fHeight;
						if (height > 0)
						{
							return GetHighlightText(width, height, fTerms);
						}
					}
					
				}
				return string.Empty;
			}
		}

        /// <summary>
        /// The class is sealed, and no other caller passes false, so only the disposing path does
        /// any work.
        /// </summary>
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
			  		ReleaseHighlight();
				}
				finally	
				{
			  		((IDisposable)fHighlight).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		readonly HighlightHandle fHighlight;
		int fWidth, fHeight;
		MSearchTerms fTerms;
    }

    public partial class MToolTip : IDisposable
    {
		unsafe void ReleaseInfo()
		{
			fInfo.Reset(0);
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool IsValid()
		{
			ToolTipInfoHandle info = fInfo;
			// True only when the handle holds a reference and the native info is not empty;
			// without a reference, the native call is skipped.
			return info.HasRef() ? !Module1.ToolTipInfoIsEmpty((boost.NativeToolTipInfo*)ToolTipInfoHandle.op_MemberSelection(info)) : false;
		}
		
		unsafe public Size UpdateLayout(int inMaxHeight)
		{
			// When no location is given, the origin is used; the call is forwarded to the Point
			// overload, which adds the default width.
			return UpdateLayout(new Point(0, 0), inMaxHeight);
		}
		
		unsafe public Size UpdateLayout(int inDesiredWidth, int inMaxHeight)
		{
			return UpdateLayout(inDesiredWidth, new Point(0, 0),
								inMaxHeight);
		}
		
		unsafe public Size UpdateLayout(Point inLocation, int inMaxHeight)
		{
			// Without a width, 300 is used; for example, UpdateLayout(200) becomes
			// UpdateLayout(300, Point(0,0), 200).
			return UpdateLayout(300,inLocation,inMaxHeight);
		}
		
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
			  		ReleaseInfo();
				}
				finally	
				{
			  		((IDisposable)fInfo).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		readonly ToolTipInfoHandle fInfo;
    }
	
	public class MPictureBookSearchResults : IDisposable
	{
		/// <summary>
		/// Takes the native results pointer into a handle that Dispose resets and disposes.
		/// </summary>
		internal unsafe MPictureBookSearchResults(JalreRioNative.VBKPictureBook.SearchResults* inResults)
		{
			fResults = new PictureBookSearchResultsHandle(inResults);
		}

		unsafe void ReleaseResults()
		{
			fResults.Reset(0);
		}
		
		unsafe public int CountResults()
		{
			PictureBookSearchResultsHandle results = fResults;
			// Returns 0 when the handle holds no reference; otherwise the native hit count is cast
			// to int.
			return results.HasRef() ? (int)Module1.PictureBookHitCount((std.NativeHitList*)PictureBookSearchResultsHandle.op_MemberSelection(results)) : 0;
		}
		
		/// <summary>
		/// Exposes the raw pointer to code in the same assembly; after Dispose, the handle has been
		/// reset to zero.
		/// </summary>
		unsafe internal JalreRioNative.VBKPictureBook.SearchResults* Get()
		{
			return fResults.Get();
		}
		
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
			  		ReleaseResults();
				}
				finally	
				{
			  		((IDisposable)fResults).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		readonly PictureBookSearchResultsHandle fResults;
	}
}
