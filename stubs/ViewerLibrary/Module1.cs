// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// the engine entry points the wrapper calls through Module1 (the class is partial with std/ViewerLibrary.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using JalreRio.Bookshelf.Base;
using JalreRioNative;

/// <summary>A book view: display flags, scroll state, view mode, selection, text size, printing.</summary>
internal struct DashView
{
	internal int h;
	internal sealed class S
	{
		internal bool PageNumbers = true, OutlineNumbers, HasSelection, FastHighlight, Printing, SearchShown;
		internal int Mode, TextSize = 3, VPos, HPos, ViewHeight = 600, ViewWidth = 800, ElementID, Highlights, CopiedChars, PrintTiles;
		internal LormeFen.S Book;
		internal List<int> Hits = new List<int>();
		internal object Owner;
		internal IntPtr Window;
		internal int LayoutHeight => ViewHeight * 10 * (TextSize + 2) / 5;
		internal int LayoutWidth => Mode == 1 ? ViewWidth * 2 : ViewWidth;
	}
	/// <summary>A view of book for its wrapper (which gets the view's notifications), drawn in window.</summary>
	internal static unsafe DashView* New(object owner, LormeFen* book, IntPtr window) => NativeHeap.New<DashView>(new S { Owner = owner, Window = window, Book = book == null ? null : NativeHeap.Get(book->h) as LormeFen.S });
}

internal static unsafe partial class Module1
{
	const int MaxTextSize = 6;
	static DashView.S V(DashView* m) => NativeHeap.Of<DashView.S>(m);
	static int Clamp(int v, int max) => Math.Max(0, Math.Min(v, Math.Max(0, max)));

	#region marker database, sharing
	static MarkersDatabase* sMdb;
	static SharingPrefs* sSharing;
	static MarkerStore.Db Db(MarkersDatabase* d) => NativeHeap.Of<MarkerStore.Db>(d);
	internal static MarkersDatabase* MarkersDatabaseInstance() => sMdb != null ? sMdb : (sMdb = NativeHeap.New<MarkersDatabase>(new MarkerStore.Db()));
	internal static SharingPrefs* SharingPrefsOf(MarkersDatabase* d) => sSharing != null ? sSharing : (sSharing = NativeHeap.New<SharingPrefs>("Sharing"));
	internal static bool SyncingOn(SharingPrefs* p) => PrefsStore.GetBool("SyncingOn", false);
	/// <summary>A change of the syncing setting asks the app for a run of the sharing tasks, which applies it.</summary>
	internal static void SetSyncingOn(SharingPrefs* p, bool v) { if (SyncingOn(p) == v) return; PrefsStore.SetBool("SyncingOn", v); EventObserver.Post(Notes.WebServiceRunTasks, null); }
	internal static bool FriendsCanModify(SharingPrefs* p) => PrefsStore.GetBool("FriendsCanModify", false);
	internal static void SetFriendsCanModify(SharingPrefs* p, bool v) => PrefsStore.SetBool("FriendsCanModify", v);
	internal static bool ShowSyncingPrompt(SharingPrefs* p) => PrefsStore.GetBool("ShowSyncingPrompt", true);
	internal static void SetShowSyncingPrompt(SharingPrefs* p, bool v) => PrefsStore.SetBool("ShowSyncingPrompt", v);
	/// <summary>Seconds between sharing task runs: short while syncing is on, long otherwise.</summary>
	internal static int BestTaskInterval(MarkersDatabase* d) => SyncingOn(SharingPrefsOf(d)) ? 300 : 3600;
	internal static void RequestDiscussedBooks(MarkersDatabase* d) => Db(d).DiscussedRequested = true;
	internal static void InitSharingTasks(MarkersDatabase* d) { var s = Db(d); s.TasksReady = true; s.Quit = false; EventObserver.Post(Notes.WebServiceReady, null); }
	/// <summary>A run of the sharing tasks: with syncing on, every subscribed highlighter is brought up to date at the notes service.</summary>
	internal static void RunSharingTasks(MarkersDatabase* d)
	{
		var s = Db(d); if (!s.TasksReady || s.Quit) return;
		s.LastRun = DateTime.Now;
		if (SyncingOn(SharingPrefsOf(d))) { SyncMarker(0, e => Activity("Note sharing", e == null ? "Success" : "Failed", e ?? "")); return; }
		s.Busy = true; EventObserver.Post(Notes.WebServiceStarted, null); s.Busy = false;
		Activity("Note sharing", "Skipped", "Syncing is off");
	}
	internal static void QuitSharingTasks(MarkersDatabase* d) { var s = Db(d); s.Quit = true; s.TasksReady = false; }
	internal static void SyncFriends(MarkersDatabase* d) { Db(d).FriendsSynced = SyncingOn(SharingPrefsOf(d)); SyncFriendAccounts(); }
	/// <summary>True when any marker is a subscription.</summary>
	internal static bool CheckForSubscriptions(MarkersDatabase* d) => HighlightIDs(n => n.Subscribed).Count > 0;
	internal static bool MarkersDatabaseBusy(MarkersDatabase* d) => Db(d).Busy;
	/// <summary>Warn when the user has not turned syncing on and still wants the prompt.</summary>
	internal static bool ShowSharingWarning(MarkersDatabase* d) => ShowSyncingPrompt(SharingPrefsOf(d)) && !SyncingOn(SharingPrefsOf(d));
	#endregion

	#region dash view
	internal static bool ViewShowPageNumbers(DashView* m) => V(m).PageNumbers;
	internal static void SetViewShowPageNumbers(DashView* m, bool v) { V(m).PageNumbers = v; Layout(m); }
	internal static bool ViewShowOutlineNumbers(DashView* m) => V(m).OutlineNumbers;
	internal static void SetViewShowOutlineNumbers(DashView* m, bool v) { V(m).OutlineNumbers = v; Layout(m); }
	internal static int ViewVPosition(DashView* m) => V(m).VPos;
	internal static int ViewVSize(DashView* m) => V(m).LayoutHeight;
	internal static bool ViewVScrollable(DashView* m) => V(m).LayoutHeight > V(m).ViewHeight;
	internal static int ViewHPosition(DashView* m) => V(m).HPos;
	internal static int ViewHSize(DashView* m) => V(m).LayoutWidth;
	internal static bool ViewHScrollable(DashView* m) => V(m).LayoutWidth > V(m).ViewWidth;
	internal static int ViewVLargeStep(DashView* m) => V(m).ViewHeight * 9 / 10;
	internal static int ViewVSmallStep(DashView* m) => 16 * (V(m).TextSize + 2) / 5;
	internal static int ViewHLargeStep(DashView* m) => V(m).ViewWidth * 9 / 10;
	internal static int ViewHSmallStep(DashView* m) => 16;
	internal static void ScrollViewVBy(DashView* m, int d) => SetViewVPosition(m, V(m).VPos + d);
	internal static void ScrollViewHBy(DashView* m, int d) => SetViewHPosition(m, V(m).HPos + d);
	internal static void SetViewVPosition(DashView* m, int p) { var s = V(m); s.VPos = Clamp(p, s.LayoutHeight - s.ViewHeight); Scrolled(m); }
	internal static void SetViewHPosition(DashView* m, int p) { var s = V(m); s.HPos = Clamp(p, s.LayoutWidth - s.ViewWidth); Scrolled(m); }
	internal static int ViewTotalLayoutHeight(DashView* m) => V(m).LayoutHeight;
	internal static int ViewMinIdealLayoutWidth(DashView* m) => 40 * 7 * (V(m).TextSize + 2) / 5;
	internal static int ViewMaxIdealLayoutWidth(DashView* m) => 90 * 7 * (V(m).TextSize + 2) / 5;
	internal static bool ViewIsBookText(DashView* m) => V(m).Book != null;
	internal static void ViewShowFigure(DashView* m, Figure* f, bool caption) => GoTo(m, (NativeHeap.State<Figure.S>(f))?.ElementID ?? 0);
	internal static void ViewShowElement(DashView* m, int id) => GoTo(m, id);
	internal static void ViewShowProcessingInstruction(DashView* m, int id) => GoTo(m, id);
	internal static void ViewShowSearchResultInElementID(DashView* m, int id) { V(m).SearchShown = true; GoTo(m, id); }
	internal static void ViewShowBookmark(DashView* m, DashBookmark* b) { if (b != null) GoTo(m, b->ItemElementID != 0 ? b->ItemElementID : b->SectionElementID); }
	internal static void* ViewWindow(DashView* m) => (void*)V(m).Window;
	internal static void ViewFocus(DashView* m) => Owner(m)?.DoFocusChanged();
	internal static void ViewInvalidate(DashView* m) { }
	internal static void ViewNextPage(DashView* m) => ScrollViewVBy(m, ViewVLargeStep(m));
	internal static void ViewPreviousPage(DashView* m) => ScrollViewVBy(m, -ViewVLargeStep(m));
	internal static bool ViewIsBrowserMode(DashView* m) => V(m).Mode == 0;
	internal static bool ViewIsColumnMode(DashView* m) => V(m).Mode == 1;
	internal static bool ViewIsReadingMode(DashView* m) => V(m).Mode == 2;
	internal static void SetViewBrowserMode(DashView* m) => SetMode(m, 0);
	internal static void SetViewColumnMode(DashView* m) => SetMode(m, 1);
	internal static void SetViewReadingMode(DashView* m) => SetMode(m, 2);
	internal static void ViewClearSelection(DashView* m) => Select(m, false);
	internal static bool ViewHasSelection(DashView* m) => V(m).HasSelection;
	internal static void ViewSelectAll(DashView* m) => Select(m, V(m).Book != null);
	/// <summary>Highlights the selected element with the active highlighter; ViewMakeAndEditHighlight then asks the view to edit its note.</summary>
	internal static void ViewMakeHighlight(DashView* m) => MakeHighlight(m);
	internal static void ViewMakeAndEditHighlight(DashView* m) { int id = MakeHighlight(m); if (id == 0) return; var h = HighlightRef(id); try { Owner(m)?.DoSendEditNote((Highlight*)h); } finally { NativeHeap.Free(h); } }
	static int MakeHighlight(DashView* m)
	{
		var s = V(m); if (!s.HasSelection) return 0;
		s.Highlights++; Select(m, false);
		var a = s.Book != null && s.Book.Elements.TryGetValue(s.ElementID, out var e) ? e : null;
		return AddHighlight(s.Book == null ? "" : System.IO.Path.GetFileNameWithoutExtension(s.Book.Path ?? ""), s.ElementID, a != null && a.TryGetValue("text", out var t) ? t : "", "");
	}
	internal static void ViewClearSearchResults(DashView* m) => V(m).SearchShown = false;
	internal static void SetViewFastHighlightMode(DashView* m, bool on) => V(m).FastHighlight = on;
	internal static bool ViewIsFastHighlightModeActive(DashView* m) => V(m).FastHighlight;
	internal static bool ViewIsPrinting(DashView* m) => V(m).Printing;
	/// <summary>Pages of the laid-out book, capped by the book's print limit.</summary>
	internal static int ViewStartPrint(DashView* m)
	{
		var s = V(m); int pages = Math.Max(1, (s.LayoutHeight + s.ViewHeight - 1) / s.ViewHeight), limit = s.Book?.PrintLimit ?? 0;
		s.Printing = true;
		return s.PrintTiles = limit > 0 ? Math.Min(pages, limit) : pages;
	}
	internal static bool ViewPrintPage(DashView* m, int hdc, int tile, int x, int y) => V(m).Printing && tile >= 0 && tile < V(m).PrintTiles;
	internal static void ViewEndPrint(DashView* m) => V(m).Printing = false;
	internal static bool ViewCanCopySelection(DashView* m) => V(m).HasSelection && ViewIsCopyAllowed(m) && !ViewIsCopyLimitExceeded(m);
	internal static bool ViewCanPrintSelection(DashView* m) => V(m).HasSelection && ViewIsPrintAllowed(m);
	internal static bool ViewIsCopyLimitExceeded(DashView* m) { var s = V(m); return (s.Book?.CopyLimit ?? 0) > 0 && s.CopiedChars >= s.Book.CopyLimit; }
	internal static void ViewCopySelectedText(DashView* m) { if (ViewCanCopySelection(m)) { V(m).CopiedChars += 1; if (ViewIsCopyLimitExceeded(m)) Owner(m)?.DoSendCopyDRMStateChanged(true); } }
	internal static bool ViewIsCopyAllowed(DashView* m) => (V(m).Book?.CopyLimit ?? 0) >= 0;
	internal static bool ViewIsPrintAllowed(DashView* m) => (V(m).Book?.PrintLimit ?? 0) >= 0;
	internal static bool ViewCanIncreaseTextSize(DashView* m) => V(m).TextSize < MaxTextSize;
	internal static bool ViewCanDecreaseTextSize(DashView* m) => V(m).TextSize > 0;
	internal static void ViewIncreaseTextSize(DashView* m) { if (ViewCanIncreaseTextSize(m)) { V(m).TextSize++; Layout(m); } }
	internal static void ViewDecreaseTextSize(DashView* m) { if (ViewCanDecreaseTextSize(m)) { V(m).TextSize--; Layout(m); } }
	internal static void ViewShowContextMenu(DashView* m, int x, int y) { }
	internal static void AppTerminate() { PrefsStore.Save(); }
	internal static LormeFen* SharedBookGet(boost.NativeBook* b) => b == null ? null : b->Get();

	static JalreRio.Bookshelf.Base.MDashView Owner(DashView* m) => V(m).Owner as JalreRio.Bookshelf.Base.MDashView;
	static void Scrolled(DashView* m) { Owner(m)?.DoScrollInfoChanged(); Located(m); }
	static void Layout(DashView* m) { var s = V(m); s.VPos = Clamp(s.VPos, s.LayoutHeight - s.ViewHeight); Owner(m)?.DoSendViewLayoutChanged(); Scrolled(m); }
	static void SetMode(DashView* m, int mode) { V(m).Mode = mode; Layout(m); }
	static void Select(DashView* m, bool on) { V(m).HasSelection = on; Owner(m)?.DoSendSelectionChanged(on); }
	/// <summary>Elements are laid out in order, a line each; the view scrolls to the element's line.</summary>
	static void GoTo(DashView* m, int id) { V(m).ElementID = id; SetViewVPosition(m, id * ViewVSmallStep(m)); }
	#endregion

	#region highlights, tooltips, hits, bookmarks, collections, RTF
	static MarkerStore.Note Note(void* h) => (h == null ? null : Highlight(*(int*)h)) ?? new MarkerStore.Note();
	internal static bool HighlightVisible(dorrezo.Highlight* h) => Note(h).Visible && (MS(Note(h).Marker)?.Visible ?? true);
	internal static bool HighlightHasNote(dorrezo.Highlight* h) => Note(h).Text.Length > 0;
	internal static bool HighlightHasWindowRect(dorrezo.Highlight* h) => Note(h).WindowRect;
	internal static bool HighlightIsSubscribed(dorrezo.Highlight* h) => Note(h).Subscribed;
	/// <summary>Cell height: 16-pixel lines of 7-pixel characters; a short note shows 2 lines at most.</summary>
	internal static int HighlightHeight(dorrezo.Highlight* h, int maxWidth, bool full)
	{
		int lines = Math.Max(1, (Note(h).Text.Length * 7 + Math.Max(maxWidth, 1) - 1) / Math.Max(maxWidth, 1));
		return 4 + 16 * (full ? lines : Math.Min(lines, 2));
	}
	internal static bool ToolTipInfoIsEmpty(boost.NativeToolTipInfo* t) => t == null || NativeHeap.Target(t) == null;
	internal static uint PictureBookHitCount(std.NativeHitList* l) => (uint)((NativeHeap.State<List<int>>(l))?.Count ?? 0);
	internal static bool BookmarkIsEmpty(DashBookmark* b) => b == null || (b->SectionElementID == 0 && b->ItemElementID == 0 && b->XMLBookmark.px == 0);
	internal static bool BookmarkIsBookBookmark(DashBookmark* b) => b != null && b->SectionElementID != 0;
	internal static bool BookmarkXMLIsNull(NativeBoostHandle* p) => p == null || p->px == 0;
	/// <summary>Sorts the collection's highlight ids (NotesSort order).</summary>
	internal static void SortCollection(Collection* c, int sort)
	{
		var ids = NativeHeap.State<List<int>>(c); if (ids == null) return;
		lock (MarkerStore.Highlights)
		{
			MarkerStore.Note N(int i) => MarkerStore.Highlights.TryGetValue(i, out var n) ? n : new MarkerStore.Note();
			ids.Sort((a, b) => sort == 0 ? N(b).Modified.CompareTo(N(a).Modified) : sort == 2 ? N(a).Marker.CompareTo(N(b).Marker)
				: sort == 3 ? string.Compare(N(a).Text, N(b).Text, StringComparison.CurrentCulture) : N(a).ElementID.CompareTo(N(b).ElementID));
		}
	}
	internal static bool RtfIsEmpty(RtfExporter* r) => (NativeHeap.State<List<int>>(r)?.Count ?? 0) == 0;
	#endregion

	#region strings
	internal static string fmt(ManagedBlock28* s) => NativeHeap.Text(s);
	internal static void SetUstring16Text(string s, ustring16* d) => NativeHeap.SetText(d, s);
	internal static string GetUstring16Text(ustring16* s) => NativeHeap.Text(s);
	#endregion

	#region asset download queue
	internal sealed class Downloads { internal readonly List<string> Queue = new List<string>(), History = new List<string>(); internal bool Paused; }
	static Downloads AD(AssetDownload* a) => NativeHeap.Of<Downloads>(a);
	internal static bool AssetDownloadBusy(AssetDownload* a) => !AD(a).Paused && AD(a).Queue.Count > 0;
	internal static int AssetDownloadCount(AssetDownload* a) => AD(a).Queue.Count + AD(a).History.Count;
	internal static int AssetDownloadRemaining(AssetDownload* a) => AD(a).Queue.Count;
	internal static void AssetDownloadPause(AssetDownload* a) { AD(a).Paused = true; PostTexts(1042, "", ""); }
	internal static void AssetDownloadResume(AssetDownload* a) { AD(a).Paused = false; PostTexts(1043, "", ""); NextDownload(a); }
	/// <summary>Cancels every queued download: each moves to the history.</summary>
	internal static void AssetDownloadCancelAll(AssetDownload* a)
	{
		StopDownload(); var d = AD(a); var all = d.Queue.ToArray(); d.History.AddRange(all); d.Queue.Clear();
		foreach (var u in all) { PostTexts(1049, u, ""); Activity("Download " + u, "Canceled"); }
		PostTexts(1041, "", ""); PostTexts(1040, "", "");
	}
	internal static void AssetDownloadClearHistory(AssetDownload* a) { AD(a).History.Clear(); PostTexts(1041, "", ""); }
	internal static void AssetDownloadShutdown(AssetDownload* a) { AD(a).Paused = true; }
	static AssetDownload* sAD;
	/// <summary>The download queue singleton.</summary>
	internal static AssetDownload* AssetDownloadQueue() => sAD != null ? sAD : (sAD = NativeHeap.New<AssetDownload>(new Downloads()));
	#endregion

	#region licence update, notes upgrade
	static LicenseUpdate.S LU(LicenseUpdate* u) => NativeHeap.Of<LicenseUpdate.S>(u);
	internal static bool hwh(LicenseUpdate* u) => LU(u).Canceled;
	internal static int hwj(LicenseUpdate* u) => LU(u).NewAssets.Count;
	internal static void hwe(LicenseUpdate* u, bool v) => LU(u).FullMetadataImport = v;
	internal static void hwg(LicenseUpdate* u) => LU(u).Canceled = true;
	internal static void hwk(LicenseUpdate* u) { foreach (var a in LU(u).NewAssets) AssetDownloadAdd(AssetDownloadQueue(), a); }
	static NoteUpgrade.S NU(NoteUpgrade* u) => NativeHeap.Of<NoteUpgrade.S>(u);
	internal static bool NoteUpgradeNeeded(NoteUpgrade* u) => NU(u).From < NU(u).To;
	internal static bool NoteUpgradeNeedsDialog(NoteUpgrade* u) => NU(u).To - NU(u).From > 1;
	internal static float NoteUpgradeProgress(NoteUpgrade* u) => NU(u).Progress;
	internal static void UpgradeNotes(NoteUpgrade* u) { var s = NU(u); PostTexts(5070); while (s.From < s.To) { s.From++; s.Progress = (float)s.From / s.To; PostTexts(5071); } s.Progress = 1f; PrefsStore.Set("NotesDatabaseVersion", s.To.ToString()); PostTexts(5072); }
	#endregion

	#region viewer prefs, file info
	static ViewerPrefs* sPrefs;
	internal static ViewerPrefs* ViewerPrefsInstance() => sPrefs != null ? sPrefs : (sPrefs = NativeHeap.New<ViewerPrefs>("ViewerPrefs"));
	internal static void SaveViewerPrefs(ViewerPrefs* p) => PrefsStore.Save();
	internal static string GetPrefString(ViewerPrefs* p, string key, string def) => PrefsStore.Get(key, def);
	static readonly string[] kPrefNotes = { "BaseFontSize", "ActiveMarkerID", "Color", "CollectionVisibility", "DefaultContentFolder", "ColumnViewWidth" };
	/// <summary>A changed value of a watched preference posts its note (1080 + index in kPrefNotes).</summary>
	internal static void SetPrefString(ViewerPrefs* p, string key, string value)
	{
		if (PrefsStore.Get(key, null) == value) return;
		PrefsStore.Set(key, value);
		int i = Array.FindIndex(kPrefNotes, k => key.EndsWith(k, StringComparison.Ordinal));
		if (i >= 0) EventObserver.Post(Notes.PrefsFirst + i, null);
	}
	static string FI(VBKFileInfo* f) => NativeHeap.State<string>(f) ?? "";
	static string Ext(VBKFileInfo* f) => Path.GetExtension(FI(f)).ToLowerInvariant();
	internal static bool FileIsLormeFen(VBKFileInfo* f) => Ext(f) == ".vbk";
	internal static bool FileIsPictureBook(VBKFileInfo* f) => Ext(f) == ".pdf";
	internal static bool FileIsReferenceOrDictionary(VBKFileInfo* f) => FI(f).IndexOf("reference", StringComparison.OrdinalIgnoreCase) >= 0 || FI(f).IndexOf("dictionar", StringComparison.OrdinalIgnoreCase) >= 0;
	internal static bool FileIsValid(VBKFileInfo* f) => File.Exists(FI(f)) && new FileInfo(FI(f)).Length > 0;
	internal static bool FileIsCorrupted(VBKFileInfo* f) => File.Exists(FI(f)) && new FileInfo(FI(f)).Length == 0;
	internal static bool FileIsMissing(VBKFileInfo* f) => !File.Exists(FI(f));
	internal static void DeleteFileInfo(VBKFileInfo* f, int flags) { if ((flags & 1) != 0) NativeHeap.Free(f); }
	/// <summary>File info for a book path.</summary>
	internal static VBKFileInfo* NewFileInfo(string path) => NativeHeap.New<VBKFileInfo>(path ?? "");
	#endregion

	#region memory and reference counts
	internal static void delete(void* p) => NativeHeap.Free(p);
	internal static void DestroySharedCount(boost.detail.shared_count* c) => NativeHeap.Release(c);
	/// <summary>
	/// Only the handle is zeroed here, and no count is touched; in Boost, destroying a weak_count
	/// lowers the control block's weak count and frees the block once the weak count reaches zero,
	/// which this stub never does.
	/// </summary>
	internal static void DestroyWeakCount(boost.detail.weak_count* c) { if (c != null) c->h = 0; }
	internal static void DestroyNativeObject(boost.NativeObject* o) { if (o != null && o->h != 0) { NativeHeap.Drop(o->h); o->h = 0; } }
	internal static void DestroyBookItemsManager(BookItemsManager* p) { if (p != null && p->h != 0) { NativeHeap.Drop(p->h); p->h = 0; } }
	internal static void DeleteSearchResults(LormeFen.SearchResults* p, uint flags) { if (p == null) return; NativeHeap.Drop(p->fSearchResults.h); if ((flags & 1) != 0) NativeHeap.Free(p); }
	internal static void DeletingDestructor(VBKPictureBook.SearchResults* p, uint flags) { if ((flags & 1) != 0) NativeHeap.Free(p); }
	internal static void SwapPairs(std.PointerPair* a, std.PointerPair* b) { var t = *a; *a = *b; *b = t; }
	#endregion

	[DllImport("gdi32.dll")] static extern int GetDeviceCaps(IntPtr hdc, int index);
	internal static int GetDeviceCaps(int hdc, int index) => GetDeviceCaps((IntPtr)hdc, index);
}

internal static unsafe partial class Module1
{
	#region string blocks and unused copy helpers of the wrapper
	internal static void CopyAssignManagedBlock28(std.ManagedBlock28* s, std.ManagedBlock28* t) => NativeHeap.SetText(s, NativeHeap.Text(t));
	internal static void DestroyManagedBlock28(std.ManagedBlock28* s) => NativeMethods.DestroyString((std.NativeString*)s);
	internal static void CopyAssignCopyableBlock(std.CopyableBlock* s, std.CopyableBlock* t) => *s = *t;
	internal static void CopyAssignNativeCopyOps(std.NativeCopyOps* t, std.NativeCopyOps* s) => *t = *s;
	internal static void MoveAssignNativeMoveOps(std.NativeMoveOps* t, std.NativeMoveOps* s) { *t = *s; *s = default; }
	internal static void CopyAssignSharedCount(boost.detail.shared_count* s, boost.detail.shared_count* t) { NativeHeap.AddRef(t); NativeHeap.Release(s); s->h = t->h; }
	/// <summary>Teardown of engine-internal members: they own no managed state here.</summary>
	internal static void ReleaseSpCountedBase(boost.detail.sp_counted_base* x) { }
	internal static void DestroyBsl(boost.bsl* x) { }
	internal static void DestroyMovieViewerInfo(JalreRio.Bookshelf.Base.MovieViewer_Info* x) { }
	internal static void DestroyOqtDataRef(dorrezo.OQTDataRef* x) { }
	internal static void DestroyBtt(std.btt* x) { }
	internal static void OrphanIterator(std._Iterator_base_aux* x) { }
	internal static void DestroyBwo(boost.bwo* x) { }
	internal static void DestroyAdi(std.adi* x) { }
	internal static void DestroyByc(std.byc* x) { }
	internal static void DestroyAwz(boost.awz* x) { }
	internal static void DestroyLayoutAccessibility(dorrezo.LayoutAccessibility* x) { }
	internal static void DestroyViewAccess(dorrezo.ViewAccess* x) { }
	internal static void DestroyBzb(std.bzb* x) { }
	internal static void DestroyDictionaryInfo(DictionaryManager.DictionaryInfo* x) { }
	internal static void DestroyXmlVisitor(XMLVisitor* x) { }
	internal static void DestroyCaq(std.caq* x) { }
	internal static void DestroyCbj(std.cbj* x) { }
	internal static void CopyAssignNy(std.ny* s, std.ny* t) { }
	internal static void CopyAssignNd(std.nd* s, std.nd* t) { }
	#endregion
}
