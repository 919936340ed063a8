// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// its print range chooser, note-sharing conflicts, colours, recent searches, quick lookup, movie and figure
// support, and HTTP request records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

internal struct RtfExporter { internal int h; }
internal struct LicenseUpdate { internal int h; internal sealed class S { internal bool Canceled, FullMetadataImport; internal string Credentials = ""; internal readonly List<string> NewAssets = new List<string>(); } }
internal struct NoteUpgrade { internal int h; internal sealed class S { internal int From, To; internal float Progress; } }
internal struct RangeChooser { internal int h; internal sealed class S { internal int PageLimit, From, To, IndexMax; internal bool Selection, PrintSelection; internal List<string> Labels; internal int[] PageRect; } }
internal struct QTController { internal int h; internal sealed class S { internal bool Playing; internal int Position; internal double Height = 16; } }
/// <summary>A movie window's info block; the controller's shared_ptr sits at +48.</summary>
[StructLayout(LayoutKind.Explicit, Size = 56)] internal struct WindowInfo { [FieldOffset(0)] internal int h; [FieldOffset(48)] internal boost.NativeWindowInfo Controller; internal sealed class S { internal float Width, Height; internal string Path = ""; internal IntPtr Window; } }
internal struct QuickLookup { internal int h; internal sealed class S { internal readonly List<string> References = new List<string>(); internal bool AllCurrent, Cached; internal Module1.Lookup Lookup; } }
internal struct TermsManager { internal int h; }
internal struct GlobalCollection { internal int h; }
internal struct ReadStream { internal int h; }
internal struct FigureManager { internal int h; internal sealed class S { internal readonly List<IntPtr> Figures = new List<IntPtr>(), All = new List<IntPtr>(); internal int ScopeID; } }

internal static unsafe class NativeMethods
{
	#region print range chooser
	static RangeChooser.S RC(RangeChooser* r) => NativeHeap.Of<RangeChooser.S>(r);
	internal static RangeChooser* GetRangeChooser(boost.NativeSharedPointer* p) => (RangeChooser*)NativeHeap.Target(p);
	internal static bool HasPageLimit(RangeChooser* r) => RC(r).PageLimit > 0;
	internal static int GetPageLimit(RangeChooser* r) => RC(r).PageLimit;
	internal static bool CanPrint(RangeChooser* r) => GetNumberOfPages(r) > 0 && (!HasPageLimit(r) || GetNumberOfPages(r) <= RC(r).PageLimit);
	internal static int GetNumberOfPages(RangeChooser* r) => RC(r).To - RC(r).From + 1;
	internal static void SetNumberOfPages(RangeChooser* r, int n) => SetToIndex(r, RC(r).From + n - 1);
	internal static int GetFromIndex(RangeChooser* r) => RC(r).From;
	internal static void SetFromIndex(RangeChooser* r, int v) { var s = RC(r); s.From = Math.Max(0, Math.Min(v, s.IndexMax)); s.To = Math.Max(s.To, s.From); }
	internal static int GetToIndex(RangeChooser* r) => RC(r).To;
	internal static void SetToIndex(RangeChooser* r, int v) { var s = RC(r); s.To = Math.Max(s.From, Math.Min(v, s.IndexMax)); }
	internal static int GetIndexMax(RangeChooser* r) => RC(r).IndexMax;
	/// <summary>A chooser over pages 0..pages-1 within the book's print limit (0 = none), its range the first pages the limit allows: a new shared_ptr.</summary>
	internal static boost.NativeSharedPointer* NewRangeChooser(int pages, int pageLimit)
		=> NativeHeap.NewShared<boost.NativeSharedPointer>(NativeHeap.New<RangeChooser>(new RangeChooser.S { PageLimit = pageLimit, IndexMax = Math.Max(0, pages - 1), To = Math.Max(0, (pageLimit > 0 ? Math.Min(pages, pageLimit) : pages) - 1) }));
	#endregion

	#region note-sharing conflicts
	sealed class IdList { internal IntPtr Items; internal int Count; }
	internal static uint ConflictCount(std.ConflictList* l) => (uint)(NativeHeap.State<IdList>(l)?.Count ?? 0);
	internal static void* ConflictAt(std.ConflictList* l, uint i) => (int*)NativeHeap.State<IdList>(l).Items + i;
	internal static JalreRioNative.Highlight* GetLocalHighlight(int id) { lock (MarkerStore.Conflicts) return MarkerStore.Conflicts.TryGetValue(id, out var c) ? (JalreRioNative.Highlight*)c.Local : null; }
	internal static JalreRioNative.Highlight* GetServerHighlight(int id) { lock (MarkerStore.Conflicts) return MarkerStore.Conflicts.TryGetValue(id, out var c) ? (JalreRioNative.Highlight*)c.Server : null; }
	/// <summary>The winner's note becomes the local one and the conflict is settled.</summary>
	internal static void SetConflictWinner(int id, JalreRioNative.Highlight* winner) => Module1.SettleConflict(id, winner != null && winner->h != id);
	/// <summary>A conflict list holding the given conflict ids.</summary>
	internal static std.ConflictList* NewConflictList(int[] ids)
	{
		var l = new IdList { Items = (IntPtr)NativeHeap.Alloc(4 * ids.Length), Count = ids.Length };
		Marshal.Copy(ids, 0, l.Items, ids.Length);
		return NativeHeap.New<std.ConflictList>(l);
	}
	#endregion

	#region colour, picture book, PDF location
	static bool sInverted;
	internal static void MakeOColor(OColor* c, byte r, byte g, byte b) { c->r = sInverted ? (byte)(255 - r) : r; c->g = sInverted ? (byte)(255 - g) : g; c->b = sInverted ? (byte)(255 - b) : b; c->a = 255; }
	internal static void SetInvertedColorMode(bool on) => sInverted = on;
	internal static JalreRioNative.VBKPictureBook* GetPictureBook(SharedObject* p) => (JalreRioNative.VBKPictureBook*)NativeHeap.Target(p);
	/// <summary>Page index of a picture-book search hit.</summary>
	internal static int hitPageIndex(std.NativeHitList* l, int i) { var h = NativeHeap.Of<List<int>>(l); return i >= 0 && i < h.Count ? h[i] : -1; }
	internal static JalreRioNative.VBKPictureBook.SearchResults* NewPictureBookHits(IEnumerable<int> pages) => NativeHeap.New<JalreRioNative.VBKPictureBook.SearchResults>(pages.ToList());
	internal static bool IsLocationEmpty(dorrezo.OPDFLocation* l) => l == null || l->page <= 0;
	#endregion

	#region recent searches (kept in the preferences)
	static readonly Dictionary<SearchKind, IntPtr> sBuckets = new Dictionary<SearchKind, IntPtr>();
	static List<string> Bucket(std.SearchBucket* b) => NativeHeap.Of<List<string>>(b);
	internal static std.SearchBucket* getBucket(RecentSearches* r, SearchKind k)
	{
		lock (sBuckets)
		{
			if (!sBuckets.TryGetValue(k, out IntPtr p))
				sBuckets[k] = p = (IntPtr)NativeHeap.New<std.SearchBucket>(PrefsStore.Get("RecentSearches." + k, "").Split('\n').Where(s => s.Length > 0).ToList());
			return (std.SearchBucket*)p;
		}
	}
	internal static uint size(std.SearchBucket* b) => (uint)Bucket(b).Count;
	internal static string at(std.SearchBucket* b, uint i) => i < Bucket(b).Count ? Bucket(b)[(int)i] : null;
	/// <summary>Most recent first, no duplicates, at most 20 a scope.</summary>
	internal static void addSearch(RecentSearches* r, SearchKind k, string term)
	{
		var l = Bucket(getBucket(r, k)); l.Remove(term); l.Insert(0, term); if (l.Count > 20) l.RemoveAt(20);
		PrefsStore.Set("RecentSearches." + k, string.Join("\n", l));
		Module1.RecentSearchesChanged();
	}
	internal static void clearSearches(RecentSearches* r, SearchKind k) { Bucket(getBucket(r, k)).Clear(); PrefsStore.Set("RecentSearches." + k, ""); Module1.RecentSearchesChanged(); }
	#endregion

	#region quick lookup, terms
	static QuickLookup.S QL(QuickLookup* q) => NativeHeap.Of<QuickLookup.S>(q);
	internal static void setAllReferencesLookupCurrent(QuickLookup* q) => QL(q).AllCurrent = true;
	internal static void updateReferenceList(QuickLookup* q) { var s = QL(q); s.References.RemoveAll(p => !File.Exists(p)); s.Cached = true; }
	internal static bool hasReferences(QuickLookup* q) => QL(q).References.Count > 0;
	internal static void clearCachedMemory(QuickLookup* q) => QL(q).Cached = false;
	internal static double termHeight() => 16;
	#endregion

	#region movies
	static QTController.S QT(QTController* c) => NativeHeap.Of<QTController.S>(c);
	internal static void* controllerPointer(boost.NativeWindowInfo* w) => NativeHeap.Target(w);
	internal static QTController* getController(boost.NativeWindowInfo* w) => (QTController*)NativeHeap.Target(w);
	internal static double controllerHeight(QTController* c) => QT(c).Height;
	internal static bool isControllerNull(boost.NativeWindowInfo* w) => NativeHeap.Target(w) == null;
	internal static void startController(QTController* c) => QT(c).Playing = true;
	internal static void rewindController(QTController* c) => QT(c).Position = 0;
	static boost.NativeMovieLoader.S Movie(void* m) => NativeHeap.State<boost.NativeMovieLoader.S>(m);
	internal static bool isEmpty(boost.NativeMovie* m) => !(Movie(m)?.Path is string p) || !File.Exists(p) || new FileInfo(p).Length == 0;
	internal static bool canQuickTimeOpen(boost.NativeMovieLoader* l) => Movie(l) is var s && s != null && !s.Encrypted && new[] { ".mov", ".mp4", ".m4v", ".qt" }.Contains(Path.GetExtension(s.Path ?? "").ToLowerInvariant());
	internal static bool hasQuickTime() => File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "QuickTime", "QuickTimePlayer.exe"));
	internal static bool isDecryptable(boost.NativeMovieLoader* l) => Movie(l)?.Encrypted ?? false;
	#endregion

	#region string blocks (ustring16 / 28-byte buffers hold a string handle @0)
	internal static void CopyNativeBuffer(std.NativeBuffer* s, std.NativeBuffer* t) => NativeHeap.SetText(s, NativeHeap.Text(t));
	internal static void DestroyNativeBuffer(std.NativeBuffer* s) => DestroyString((std.NativeString*)s);
	internal static void CopyNativeCopyable(std.NativeCopyable* s, std.NativeCopyable* t) => *s = *t;
	internal static void CopyUString16(dorrezo.ustring16* s, dorrezo.ustring16* t) => NativeHeap.SetText(s, NativeHeap.Text(t));
	internal static void DestroyString(std.NativeString* s) { if (*(int*)s != 0) NativeHeap.Drop(*(int*)s); *(int*)s = 0; }
	#endregion
}

/// <summary>HTTP request records: {id, state, response location, resume, progress}.</summary>
internal static unsafe class hreq
{
	internal sealed class S { internal int ID; internal short State, Location; internal bool AllowResume; internal int Pos, Max; internal string Url, Asset; internal Action<S> Done; internal readonly Dictionary<string, string> Text = new Dictionary<string, string>(); }
	static int sNextID;
	static S R(HttpRequest* r) => NativeHeap.Of<S>(r);
	internal static HttpRequest* dr(NativeRequestHandle* p) => (HttpRequest*)NativeHeap.Target(p);
	internal static int gRequestID(HttpRequest* r) => R(r).ID;
	internal static string gURL(HttpRequest* r) => R(r).Url ?? "";
	internal static short gGetState(HttpRequest* r) => R(r).State;
	internal static void sSetState(HttpRequest* r, short s, bool notify) { R(r).State = s; if (notify) Module1.RequestChanged(R(r)); }
	internal static string gText(HttpRequest* r, string k) => R(r).Text.TryGetValue(k, out var v) ? v : "";
	internal static void sText(HttpRequest* r, string k, string v) => R(r).Text[k] = v ?? "";
	internal static short gResponseLocation(HttpRequest* r) => R(r).Location;
	internal static void sResponseLocation(HttpRequest* r, short l) => R(r).Location = l;
	internal static bool gAllowResume(HttpRequest* r) => R(r).AllowResume;
	internal static void sAllowResume(HttpRequest* r, bool v) => R(r).AllowResume = v;
	internal static void sProgress(HttpRequest* r, int pos, int max) { R(r).Pos = pos; R(r).Max = max; Module1.RequestProgress(R(r)); }
	internal static float gProgress(HttpRequest* r) => R(r).Max > 0 ? (float)R(r).Pos / R(r).Max : 0f;
	internal static int gProgressPos(HttpRequest* r) => R(r).Pos;
	internal static int gProgressMax(HttpRequest* r) => R(r).Max;
	/// <summary>A new request record for url: a new shared_ptr.</summary>
	internal static NativeRequestHandle* New(string url) => NativeHeap.NewShared<NativeRequestHandle>(NativeHeap.New<HttpRequest>(new S { ID = System.Threading.Interlocked.Increment(ref sNextID), Url = url }));
}

/// <summary>Figures of a book, optionally scoped to one section.</summary>
internal static unsafe class unsafeFigureManager
{
	static FigureManager.S FM(JalreRio.Bookshelf.Base.NativeFigureManager m) => NativeHeap.Of<FigureManager.S>(m.GetRef());
	static List<IntPtr> Scoped(JalreRio.Bookshelf.Base.NativeFigureManager m)
		=> FM(m).Figures.Where(f => FM(m).ScopeID == 0 || NativeHeap.State<Figure.S>((void*)f)?.Section == FM(m).ScopeID).ToList();
	internal static double gFigureHeight() => 64;
	internal static uint gFigureCount(JalreRio.Bookshelf.Base.NativeFigureManager m) => (uint)Scoped(m).Count;
	internal static int gScopeID(JalreRio.Bookshelf.Base.NativeFigureManager m) => FM(m).ScopeID;
	internal static void sScopeID(JalreRio.Bookshelf.Base.NativeFigureManager m, int id) => FM(m).ScopeID = id;
	internal static Figure* gFigure(JalreRio.Bookshelf.Base.NativeFigureManager m, uint i) { var l = Scoped(m); return i >= 1 && i <= l.Count ? (Figure*)l[(int)i - 1] : null; }
	internal static int gElementID(JalreRio.Bookshelf.Base.NativeFigureManager m, uint i) { var f = gFigure(m, i); return f == null ? 0 : NativeHeap.State<Figure.S>(f)?.ElementID ?? 0; }
}
