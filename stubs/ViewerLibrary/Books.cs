// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// books and picture books opened from the engine's plain book files, their figures, links and outlines,
// copies of engine objects handed to the wrapper, menus, movies, tooltips and the activity log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalreRioNative;

internal static unsafe partial class Module1
{
	const int kActivityChanged = 6025;

	#region copies (new blocks the wrapper frees with delete)
	static T* Dup<T>(T* src) where T : unmanaged { T* p = (T*)NativeHeap.Alloc(sizeof(T)); if (src != null) *p = *src; return p; }
	/// <summary>A new shared pointer to the same object, holding its own reference.</summary>
	static T* ShareCopy<T>(void* src) where T : unmanaged { T* p = (T*)NativeHeap.Alloc(8); if (src != null) NativeHeap.CopyShared(p, src); return p; }
	internal static NativeRequestHandle* CopyRequestHandle(NativeRequestHandle* r) => ShareCopy<NativeRequestHandle>(r);
	internal static DashBookmark* CopyBookmark(DashBookmark* b) => Dup(b);
	internal static dorrezo.Highlight* CopyHighlight(dorrezo.Highlight* h) => Dup(h);
	/// <summary>The copy shares the marker's state.</summary>
	internal static dorrezo.Marker* CopyMarker(dorrezo.Marker* m) { if (m != null) NativeHeap.Of<dorrezo.Marker.S>(ref m->h); return Dup(m); }
	internal static int HighlightElementID(dorrezo.Highlight* h) { lock (MarkerStore.Highlights) return h != null && MarkerStore.Highlights.TryGetValue(h->h, out var n) ? n.ElementID : -1; }
	#endregion

	#region books
	static LormeFen.S B(LormeFen* b) => NativeHeap.State<LormeFen.S>(b) ?? new LormeFen.S();
	internal static JalreRio.Bookshelf.Base.DashLormeFen_Info* NewBookInfo(boost.NativeBook* b) => ShareCopy<JalreRio.Bookshelf.Base.DashLormeFen_Info>(b);
	internal static boost.NativeBook* OpenBookFile(string path) => (boost.NativeBook*)LormeFen.Open(path);
	internal static string BookPath(LormeFen* b) => B(b).Path ?? "";
	internal static int ElementIDForID(LormeFen* b, string id) => B(b).Find("id", id);
	internal static int ElementIDForOutline(LormeFen* b, string outline) => B(b).Find("outline", outline);
	internal static int ElementIDForPage(LormeFen* b, string page) => B(b).Find("page", page);
	/// <summary>A picture book in the same plain format (pages are elements with page= and image=); no target when the file is missing.</summary>
	internal static SharedObject* OpenPictureBook(string path)
		=> NativeHeap.NewShared<SharedObject>(File.Exists(path) ? NativeHeap.New<VBKPictureBook>(LormeFen.Load(path)) : null);
	/// <summary>An outline node: a book and a section's outline number ("" is the root); its children are the sections numbered one level below.</summary>
	sealed class OutlineNode { internal LormeFen.S Book; internal string Number = ""; }
	static List<string> Children(boost.NativeObject* n)
	{
		var o = NativeHeap.State<OutlineNode>(n);
		if (o == null) return new List<string>();
		return o.Book.Elements.Values.Select(a => a.TryGetValue("outline", out var v) ? v : null)
			.Where(v => v != null && (v.LastIndexOf('.') < 0 ? "" : v.Substring(0, v.LastIndexOf('.'))) == o.Number).ToList();
	}
	internal static int OutlineChildCount(boost.NativeObject* n) => Children(n).Count;
	internal static boost.NativeObject* OutlineChild(boost.NativeObject* n, int i)
	{
		var c = Children(n);
		return i >= 0 && i < c.Count ? NativeHeap.New<boost.NativeObject>(new OutlineNode { Book = NativeHeap.State<OutlineNode>(n).Book, Number = c[i] }) : null;
	}
	/// <summary>Dictionaries are opened books with terms; for a book, those with a term that its text uses (all for "").</summary>
	internal static string[] DefinedDictionaries(string bookURL)
	{
		List<LormeFen.S> books; lock (LormeFen.Opened) books = LormeFen.Opened.Values.ToList();
		var dicts = books.Where(b => b.OfKind("term").Any());
		if (bookURL.Length > 0)
		{
			var book = books.FirstOrDefault(b => string.Equals(b.Path, bookURL, StringComparison.OrdinalIgnoreCase) || string.Equals(b.URL, bookURL, StringComparison.OrdinalIgnoreCase));
			string text = book == null ? "" : string.Join("\n", book.Elements.Values.Select(a => a.TryGetValue("text", out var t) ? t : ""));
			dicts = dicts.Where(d => d != book && d.OfKind("term").Any(a => a.TryGetValue("term", out var t) && t.Length > 0 && text.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0));
		}
		return dicts.Select(d => d.URL).Distinct().ToArray();
	}
	#endregion

	#region figures, links
	static Figure.S Fig(Figure* f) => NativeHeap.State<Figure.S>(f) ?? new Figure.S();
	static string FA(Figure* f, string k) => Fig(f).A.TryGetValue(k, out var v) ? v : "";
	internal static int GetFigureID(Figure* f) => Fig(f).ID;
	internal static string GetFigureTitle(Figure* f) => Fig(f).Title;
	internal static bool FigureHasMovie(Figure* f) => FA(f, "movie").Length > 0;
	internal static bool FigureHasMarkup(Figure* f) => FA(f, "markup").Length > 0;
	internal static bool FigureHasCaption(Figure* f) => FA(f, "caption").Length > 0;
	/// <summary>The figure's image file, beside the book file; null when it has none.</summary>
	internal static byte[] GetFigureImage(Figure* f, LormeFen* book)
	{
		string img = FA(f, "image"), dir = Path.GetDirectoryName((book != null ? B(book).Path : Fig(f).Book?.Path) ?? "") ?? "";
		return img.Length > 0 && File.Exists(Path.Combine(dir, img)) ? File.ReadAllBytes(Path.Combine(dir, img)) : null;
	}
	internal static string GetXMLAttribute(XMLElement* e, string name) => NativeHeap.State<Dictionary<string, string>>(e) is var a && a != null && a.TryGetValue(name, out var v) ? v : null;
	#endregion

	#region menus, movies, tooltips, autocomplete
	/// <summary>A weak pointer holds the item's state handle; it expires when the item is freed.</summary>
	internal static boost.NativeWeakPointer* MenuItemWeakPtr(NativeMenuItem* m) { var w = (boost.NativeWeakPointer*)NativeHeap.Alloc(8); if (m != null) w->px = m->h; return w; }
	internal static void ExecuteMenuItem(boost.NativeWeakPointer* w) { if (w != null && NativeHeap.Get(w->px) is NativeMenuItem.S s) s.Run?.Invoke(); }
	/// <summary>The movie file at path inside the container's folder; movies packed in a book file are encrypted.</summary>
	internal static boost.NativeMovieLoader* NewMovieLoader(string container, string path)
	{
		string dir = string.IsNullOrEmpty(container) ? "" : Directory.Exists(container) ? container : Path.GetDirectoryName(container) ?? "";
		return NativeHeap.New<boost.NativeMovieLoader>(new boost.NativeMovieLoader.S { Path = Path.Combine(dir, path ?? ""), Encrypted = string.Equals(Path.GetExtension(container ?? ""), ".vbk", StringComparison.OrdinalIgnoreCase) });
	}
	internal static void ResizeMovieView(WindowInfo* w, float width, float height) { var s = NativeHeap.Of<WindowInfo.S>(w); s.Width = Math.Max(0, width); s.Height = Math.Max(0, height); }
	internal static string ToolTipText(ToolTip_Info* t) => t == null ? "" : NativeHeap.State<string>(NativeHeap.Target(t)) ?? "";
	/// <summary>Each text line wraps in 7-pixel characters at the width, 16 pixels a line, plus padding.</summary>
	internal static int ToolTipHeight(ToolTip_Info* t, int width)
		=> 4 + 16 * ToolTipText(t).Split('\n').Sum(l => Math.Max(1, (l.Length * 7 + Math.Max(width, 1) - 1) / Math.Max(width, 1)));
	internal static void CancelAutocomplete(AutocompleteJob* j) { if (j != null && j->__Instance != null) NativeHeap.Of<SearchAutocompleteJob.S>(j->__Instance).Canceled = true; }
	#endregion

	#region activity log, notes
	static readonly List<string[]> sActivity = new List<string[]>();
	/// <summary>Logs an engine activity {timestamp, description, status, message} and tells the observers.</summary>
	internal static void Activity(string desc, string status, string message = "")
	{
		lock (sActivity) sActivity.Add(new[] { DateTime.Now.ToString("G"), desc, status, message });
		EventObserver.Post(kActivityChanged, null);
	}
	internal static List<string[]> ActivityEntries() { lock (sActivity) return sActivity.ToList(); }
	/// <summary>Posts a note whose payload is 28-byte string blocks (at 0, 28, ...) followed by two ints.</summary>
	internal static void PostTexts(int note, params string[] texts)
	{
		byte* p = (byte*)NativeHeap.Alloc(28 * texts.Length + 8);
		for (int i = 0; i < texts.Length; i++) NativeHeap.SetText(p + 28 * i, texts[i]);
		try { EventObserver.Post(note, p); }
		finally { for (int i = 0; i < texts.Length; i++) NativeMethods.DestroyString((std.NativeString*)(p + 28 * i)); NativeHeap.Free(p); }
	}
	#endregion
}
