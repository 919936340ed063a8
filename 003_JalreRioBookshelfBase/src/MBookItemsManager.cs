using System;
using System.Linq;
using JalreRioNative;

namespace JalreRio.Bookshelf.Base {
	/// <summary>
	/// Item list manager object for a single book.
	/// </summary>
	public unsafe partial class MBookItemsManager : IEventObserver, IDisposable {
		/// <summary>
		/// Handlers start as empty delegates, so the events can be raised without a null check.
		/// </summary>
		public event EventHandler<HighlightEventArgs> HighlightChanged = delegate { };
		public event EventHandler<HighlightEventArgs> HighlightAdded = delegate { };
		public event EventHandler<HighlightEventArgs> HighlightRemoved = delegate { };

		public void Notify(int inNote, void* ioParam) {
			Notes.Highlight(this, inNote, ioParam, HighlightChanged, HighlightAdded, HighlightRemoved);
		}

		void DisposeNative() {
			// The observer is reset before the manager, so no highlight events arrive while the
			// manager is being released. After this, every member that checks HasRef returns its
			// fallback value.
			fObserver.Reset();          // unhook events
			fManager.Reset();
		}

		/// <summary>
		/// Has any results from a Note search.
		/// </summary>
		public bool HasNoteResults {
			get {
				return fManager.HasRef() && BookItemsHandle.op_MemberSelection(fManager)->GetHasSmartResults();
			}
		}

		/// <summary>
		/// Book is indexed and has search results available
		/// </summary>
		public bool BookAvailable {
			get {
				return fManager.HasRef() && BookItemsHandle.op_MemberSelection(fManager)->GetBookAvailable();
			}
		}

		/// <summary>
		/// Clear any search terms or results.
		/// </summary>
		public void Reset() {
			if (fManager.HasRef())
				BookItemsHandle.op_MemberSelection(fManager)->Reset();
		}

		/// <summary>
		/// Returns pixel height for item.
		/// </summary>
		/// <param name="idx">results index</param>
		/// <param name="inMaxWidth">cell width</param>
		/// <returns>pixel height</returns>
		public int GetHeight(uint idx, int inMaxWidth) {
			// A height of 0 is returned when the manager has been released.
			return fManager.HasRef() ? BookItemsHandle.op_MemberSelection(fManager)->GetResultHeight(idx, inMaxWidth, false) : 0;
		}

		/// <summary>
		/// Item Icon type.
		/// </summary>
		public BookItemType GetItemType(uint idx) {
			// The cast relies on BookItemType and the native item type sharing numeric values.
			// Without a manager, every row is reported as LevelItem.
			return fManager.HasRef() ? (BookItemType)BookItemsHandle.op_MemberSelection(fManager)->GetItemType(idx) : BookItemType.LevelItem;
		}

		/// <summary>
		/// Gets unique identifier for a place in results array.
		/// </summary>
		/// <param name="idx">array index</param>
		/// <returns>ePub Element integer</returns>
		public int GetElementID(uint idx) {
			return fManager.HasRef() ? BookItemsHandle.op_MemberSelection(fManager)->GetElementID(idx) : 0;
		}

		/// <summary>
		/// Does this result match search?
		/// </summary>
		public bool IsSearchResultHit(uint idx) {
			return fManager.HasRef() && BookItemsHandle.op_MemberSelection(fManager)->IsSearchResultHit(idx);
		}

		/// <summary>
		/// Sort this manager's current icons by this ordering.
		/// </summary>
		/// <param name="direction">direction</param>
		public void SortIconColumn(BookItemsSortOrder direction) {
			// BookItemsSortOrder values are cast straight to SortDirection, so the two enums must
			// keep matching numbers.
			if (fManager.HasRef())
				BookItemsHandle.op_MemberSelection(fManager)->SortIconColumn((SortDirection)direction);
		}

		/// <summary>
		/// Sort this manager's current search results by this ordering.
		/// </summary>
		/// <param name="direction">direction</param>
		public void SortResultColumn(BookItemsSortOrder direction) {
			if (fManager.HasRef())
				BookItemsHandle.op_MemberSelection(fManager)->SortResultColumn((SortDirection)direction);
		}

		/// <summary>
		/// Order note results by book order, page or last-modified date.
		/// </summary>
		public void SetNotesOrderBy(NotesSort inOrder) {
			// NotesSort is cast to eNotesSort by value, and GetNotesOrderBy maps each member back.
			if (fManager.HasRef())
				BookItemsHandle.op_MemberSelection(fManager)->SetNotesOrderBy((JalreRioNative.eNotesSort)inOrder);
		}

		/// <summary>
		/// Current order of note results.
		/// </summary>
		public NotesSort GetNotesOrderBy() {
			if (!fManager.HasRef())
				return NotesSort.ByLastModified;
			JalreRioNative.eNotesSort nativeSort = BookItemsHandle.op_MemberSelection(fManager)->GetNotesOrderBy();
			switch (nativeSort) {
				case JalreRioNative.eNotesSort.eByBookOrder:
					return NotesSort.ByBookOrder;
				case JalreRioNative.eNotesSort.eByLastModified:
					return NotesSort.ByLastModified;
				case JalreRioNative.eNotesSort.eByMarker:
					return NotesSort.ByMarker;
				case JalreRioNative.eNotesSort.eByNote:
					return NotesSort.ByNote;
				case JalreRioNative.eNotesSort.eByPage:
					return NotesSort.ByPage;
				default:
					// Unknown native values fall back to the same order used when there is no
					// manager.
					return NotesSort.ByLastModified;
			}
		}

		/// <summary>
		/// Compares two results on the Icon column.
		/// SortIconColumn first.
		/// </summary>
		/// <param name="lhsIndex">a result index</param>
		/// <param name="rhsIndex">another result index</param>
		/// <returns>-1, 0, or 1</returns>
		public int CompareIcon(uint lhsIndex, uint rhsIndex) {
			// Without a manager, every pair compares equal, so a sort keeps whatever order it is
			// given.
			return fManager.HasRef() ? BookItemsHandle.op_MemberSelection(fManager)->CompareIcon(lhsIndex, rhsIndex) : 0;
		}

		/// <summary>
		/// Compares two results on the Result column.
		/// SortResultColumn first.
		/// </summary>
		/// <param name="lhsIndex">a result index</param>
		/// <param name="rhsIndex">another result index</param>
		/// <returns>-1, 0, or 1</returns>
		public int CompareResult(uint lhsIndex, uint rhsIndex) {
			return fManager.HasRef() ? BookItemsHandle.op_MemberSelection(fManager)->CompareResult(lhsIndex, rhsIndex) : 0;
		}

		/// <summary>
		/// Each step sits in a finally, so the observer and the manager are still disposed when an
		/// earlier step throws. Native references are reset before the wrappers are disposed.
		/// </summary>
		protected virtual unsafe void Dispose(bool fromDispose) {
			if (fromDispose) {
				try {
					DisposeNative();
				} finally {
					try {
						((IDisposable)fObserver).Dispose();
					} finally {
						try {
							((IDisposable)fManager).Dispose();
						} finally {
						}
					}
				}
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private readonly BookItemsHandle fManager;
		private readonly EventObserverHandle fObserver;
	}

	/// <summary>
	/// Autocomplete job object
	/// </summary>
	public unsafe partial class MAutocompleteJob : IDisposable {
		void DisposeNative() {
			// The job is cancelled while its reference is still held. Resetting first would leave
			// a running native job with no handle.
			Cancel(false);
			fJob.Reset();           // release native
		}

		public void Cancel() {
			Cancel(true);
		}

		public event AddAutocompleteResultHandler AddAutocompleteResult = delegate { };
		public event EventHandler ClearAutocompleteResults = delegate { };

		internal unsafe void OnAddAutocompleteResult(JalreRioNative.SearchAutocompleteJob* inJob, string inResult) {
			// Results from any other job are dropped, and after disposal nothing is forwarded
			// because the reference no longer holds.
			if (fJob.HasRef() && inJob == AutocompleteJobRef.op_MemberSelection(fJob)->__Instance /* is this job */) {
				AddAutocompleteResult(inResult);
			}
		}

		protected virtual unsafe void Dispose(bool fromDispose) {
			if (fromDispose) {
				try {
					DisposeNative();
				} finally {
					((IDisposable)fJob).Dispose();
				}
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private readonly AutocompleteJobRef fJob;
		private int fAssetID;           // edition of book used in job
	}

	/// <summary>
	/// Search Box manager object for a bookshelf.
	/// </summary>
	public unsafe partial class MBookListManager : System.IDisposable {
		public int BookHits {
			get {
				return fManager.HasRef() ? BookListManagerRef.op_MemberSelection(fManager)->GetSearchInBookHits() : 0;
			}
		}

		/// <summary>
		/// Force an index word search (useful for a scoped search after loading book).
		/// </summary>
		public void BuildResults() {
			if (fManager.HasRef())
				BookListManagerRef.op_MemberSelection(fManager)->RefreshSearchAsync();
		}

		/// <summary>
		/// Force a note search (useful for a scoped search after loading book).
		/// </summary>
		public void BuildSmartResults() {
			if (fManager.HasRef())
				BookListManagerRef.op_MemberSelection(fManager)->RefreshSmartSearchAsync(true);
		}

		/// <summary>
		/// Search box has text.
		/// </summary>
		/// <returns>is search box not blank</returns>
		public bool HasSearchTerms() {
			return fManager.HasRef() && BookListManagerRef.op_MemberSelection(fManager)->HasSearchTerms();
		}

		/// <summary>
		/// Clear search box.
		/// </summary>
		public void ClearSearchTerms() {
			if (fManager.HasRef())
				BookListManagerRef.op_MemberSelection(fManager)->ClearAutocomplete();
		}

		public void OnAddAutocompleteResult(string inResult) {
			// This relies on the empty-delegate initializer, since there is no null check here.
			AddAutocompleteResult(inResult);
		}
		public void OnClearAutocompleteResults() {
			EventArgs args = EventArgs.Empty;
			ClearAutocompleteResults(this, args);
		}

		public event AddAutocompleteResultHandler AddAutocompleteResult = delegate { };
		public event EventHandler ClearAutocompleteResults = delegate { };

		protected virtual void Dispose(bool fromDispose) {
			if (fromDispose) {
				try {
					DisposeNative();
				} finally {
					((IDisposable)fManager).Dispose();
				}
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private readonly BookListManagerRef fManager;
	}

	/// <summary>
	/// Single shared preview source for the bookshelf. Clears the native
	/// preview source when disposed.
	/// </summary>
	public class MBookshelfPreviewSource : IDisposable {
		private MBookshelfPreviewSource() { }

		public static MBookshelfPreviewSource Instance {
			get {
				if (fInstance == null)
					throw new NullReferenceException();
				return fInstance;
			}
		}

		public static bool Exists {
			// This stays true until the first Dispose and never becomes true again.
			get { return !fFinalized; }
		}

		unsafe void DisposeNative() {
			// The flag is set before the native call, so Exists reports false even if clearing
			// throws.
			fFinalized = true;

			BookshelfManager.instance().ClearPreviewSource();
		}

		protected virtual unsafe void Dispose(bool fromDispose) {
			if (fromDispose) {
				fFinalized = true;

				BookshelfManager.instance().ClearPreviewSource();
			} else {
				DisposeNative();
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private static readonly MBookshelfPreviewSource fInstance = new MBookshelfPreviewSource();
		/// <summary>
		/// This is static, so disposing the single instance marks it gone for the whole process.
		/// Later calls still clear the native source again.
		/// </summary>
		static bool fFinalized = false;
	}
}
