// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// pages, search hits and outlines of books and picture books, the glossary terms, figure scopes, quick
// lookup in the opened dictionaries, the location a book view shows, and print ranges. It stands in for the
// renderer too, in the plainest drawing of a picture-book page for printing: the page's label on a blank page.
using System;
using System.Collections.Generic;
using System.Linq;
using JalreRioNative;

/// <summary>Terms of a book (id, term, definition, element) and the current search over them.</summary>
internal sealed class TermsState { internal LormeFen.S Book; internal List<int> Shown = new List<int>(); internal string URL = ""; }

internal static unsafe partial class Module1
{
	#region pages, search hits
	static string A(LormeFen.S b, int id, string k) => b != null && b.Elements.TryGetValue(id, out var a) && a.TryGetValue(k, out var v) ? v : "";
	internal static bool HasPages(LormeFen.S b) => b != null && b.Elements.Values.Any(a => a.ContainsKey("page"));
	internal static bool BookHasPages(LormeFen* b) => HasPages(B(b));
	static LormeFen.S PB(SharedObject* p) => NativeHeap.State<LormeFen.S>(NativeMethods.GetPictureBook(p));
	internal static bool PictureBookHasPages(SharedObject* p) => HasPages(PB(p));
	/// <summary>Elements that start a page, in book order.</summary>
	internal static List<int> Pages(LormeFen.S b) => b == null ? new List<int>() : b.Elements.Where(e => e.Value.ContainsKey("page")).Select(e => e.Key).ToList();
	/// <summary>Index of the page holding an element (the last page started at or before it).</summary>
	internal static int PageOf(LormeFen.S b, int id) => Math.Max(0, Pages(b).Count(p => p <= id) - 1);
	internal static List<string> PageLabels(LormeFen.S b) => Pages(b).Select(p => A(b, p, "page")).ToList();
	/// <summary>Case-insensitive occurrences of the terms in each element's text, as the page of each hit.</summary>
	internal static List<int> Hits(LormeFen.S b, string terms) => HitElements(b, terms).Select(id => PageOf(b, id)).ToList();
	internal static VBKPictureBook.SearchResults* SearchPictureBook(SharedObject* p, string terms) => NativeMethods.NewPictureBookHits(Hits(PB(p), terms));
	#endregion

	#region outlines
	internal static boost.NativeObject* PictureBookOutline(SharedObject* p) => PB(p) == null ? null : NativeHeap.New<boost.NativeObject>(new OutlineNode { Book = PB(p) });
	static int OutlineElement(boost.NativeObject* n) { var o = NativeHeap.State<OutlineNode>(n); return o == null || o.Number.Length == 0 ? -1 : o.Book.Find("outline", o.Number); }
	static LormeFen.S OutlineBook(boost.NativeObject* n) => NativeHeap.State<OutlineNode>(n)?.Book;
	internal static string OutlineText(boost.NativeObject* n) => A(OutlineBook(n), OutlineElement(n), "title");
	internal static int OutlinePage(boost.NativeObject* n) => OutlineElement(n) < 0 ? 0 : PageOf(OutlineBook(n), OutlineElement(n));
	internal static string OutlinePageLabel(boost.NativeObject* n) { var l = PageLabels(OutlineBook(n)); int i = OutlinePage(n); return i < l.Count ? l[i] : (i + 1).ToString(); }
	/// <summary>The element's role= when given; else Root for the root, Chapter with children, Page (leaf) without.</summary>
	internal static string OutlineRole(boost.NativeObject* n)
	{
		if (OutlineElement(n) < 0) return "Root";
		string r = A(OutlineBook(n), OutlineElement(n), "role");
		return r.Length > 0 ? r : OutlineChildCount(n) > 0 ? "Chapter" : "Page";
	}
	internal static dorrezo.OPDFLocation* OutlineLocation(boost.NativeObject* n) { var l = (dorrezo.OPDFLocation*)NativeHeap.Alloc(16); l->page = OutlinePage(n); return l; }
	#endregion

	#region terms, figures
	static TermsState TS(TermsManager* t) => NativeHeap.Of<TermsState>(t);
	static IEnumerable<int> Terms(LormeFen.S b) => b == null ? Enumerable.Empty<int>() : b.Elements.Where(e => e.Value["kind"] == "term").Select(e => e.Key);
	/// <summary>The book's terms, all of them shown until a search narrows them.</summary>
	internal static TermsManager* NewTermsManager(LormeFen.S b, string url) => NativeHeap.New<TermsManager>(new TermsState { Book = b, URL = url ?? "", Shown = Terms(b).ToList() });
	internal static TermsManager* NewTermsManager(LormeFen* b, string url) => NewTermsManager(B(b), url);
	internal static int TermsCount(TermsManager* t) => TS(t).Shown.Count;
	internal static string TermsURL(TermsManager* t) => TS(t).URL;
	/// <summary>Terms whose term or definition holds the text; all for empty text.</summary>
	internal static void SearchTerms(TermsManager* t, string text)
	{
		var s = TS(t);
		s.Shown = Terms(s.Book).Where(id => string.IsNullOrEmpty(text) || (A(s.Book, id, "term") + "\n" + A(s.Book, id, "text")).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
	}
	static int Term(TermsManager* t, int i) => i >= 0 && i < TS(t).Shown.Count ? TS(t).Shown[i] : -1;
	internal static int TermID(TermsManager* t, int i) => Term(t, i);
	internal static string TermText(TermsManager* t, int i, bool definition) => A(TS(t).Book, Term(t, i), definition ? "text" : "term");
	internal static FigureManager* NewFigureManager(LormeFen* b) { var s = new FigureManager.S(); s.All.AddRange(B(b).Figures); s.Figures.AddRange(s.All); return NativeHeap.New<FigureManager>(s); }
	/// <summary>Figures whose title or caption holds the text; all for empty text.</summary>
	internal static void FilterFigures(FigureManager* m, string text)
	{
		var s = NativeHeap.Of<FigureManager.S>(m);
		s.Figures.Clear();
		s.Figures.AddRange(s.All.Where(f => { var x = NativeHeap.State<Figure.S>((void*)f); return string.IsNullOrEmpty(text) || (x.Title + "\n" + (x.A.TryGetValue("caption", out var c) ? c : "")).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0; }));
	}
	/// <summary>Sections that hold figures, by section element: their titles.</summary>
	internal static SortedDictionary<int, string> FigureScopes(FigureManager* m)
	{
		var d = new SortedDictionary<int, string>();
		foreach (var f in NativeHeap.Of<FigureManager.S>(m).All) { var x = NativeHeap.State<Figure.S>((void*)f); d[x.Section] = A(x.Book, x.Section, "title"); }
		return d;
	}
	/// <summary>The sections enclosing a figure: its section and those whose outline number prefixes it.</summary>
	internal static SortedDictionary<int, string> FigureOutline(Figure* f)
	{
		var d = new SortedDictionary<int, string>(); var x = NativeHeap.State<Figure.S>(f);
		if (x == null) return d;
		string o = A(x.Book, x.Section, "outline");
		foreach (var e in x.Book.Elements.Where(e => e.Value["kind"] == "section" && e.Value.TryGetValue("outline", out var n) && (o == n || o.StartsWith(n + "."))))
			d[e.Key] = A(x.Book, e.Key, "title");
		return d;
	}
	internal static bool FigureIsTable(Figure* f) => NativeHeap.State<Figure.S>(f)?.A.TryGetValue("table", out var t) == true && t == "true";
	#endregion

	#region quick lookup
	/// <summary>Lookups in the opened dictionaries and references; the current one's terms follow its searches.</summary>
	internal sealed class Lookup { internal object Owner; internal string Current = "", Terms = ""; }
	internal static QuickLookup* NewQuickLookup(object owner)
	{
		var q = NativeHeap.New<QuickLookup>(new QuickLookup.S());
		NativeHeap.Of<QuickLookup.S>(q).Lookup = new Lookup { Owner = owner };
		NativeMethods.updateReferenceList(q);
		return q;
	}
	static Lookup LK(QuickLookup* q) => NativeHeap.Of<QuickLookup.S>(q).Lookup;
	internal static LormeFen.S OpenedBook(string url) { lock (LormeFen.Opened) return LormeFen.Opened.Values.FirstOrDefault(b => string.Equals(b.URL, url, StringComparison.OrdinalIgnoreCase) || string.Equals(b.Path, url, StringComparison.OrdinalIgnoreCase)); }
	internal static void SetLookupURL(QuickLookup* q, string url) { LK(q).Current = url ?? ""; NativeHeap.Of<QuickLookup.S>(q).AllCurrent = false; }
	/// <summary>A new terms manager of the current reference, searched for the lookup's terms (null for all references or an unknown one).</summary>
	internal static TermsManager* CurrentLookup(QuickLookup* q)
	{
		var l = LK(q); var b = OpenedBook(l.Current);
		if (b == null || NativeHeap.Of<QuickLookup.S>(q).AllCurrent) return null;
		var t = NewTermsManager(b, b.URL); SearchTerms(t, l.Terms);
		return t;
	}
	/// <summary>Searches the references for the terms: partial results per reference, then the final one.</summary>
	internal static void LookupSearch(QuickLookup* q, string terms)
	{
		var l = LK(q); l.Terms = terms ?? "";
		var owner = l.Owner as JalreRio.Bookshelf.Base.MQuickLookup;
		foreach (var r in NativeHeap.Of<QuickLookup.S>(q).References) owner?.DoSendSearchResultsChanged(false);
		owner?.DoSendSearchResultsChanged(true);
	}
	/// <summary>Every opened book with terms is a reference: its URL, title and kind.</summary>
	internal static List<string[]> LookupReferences(QuickLookup* q)
	{
		List<LormeFen.S> books; lock (LormeFen.Opened) books = LormeFen.Opened.Values.Where(b => b.OfKind("term").Any()).ToList();
		var refs = NativeHeap.Of<QuickLookup.S>(q).References; refs.Clear(); refs.AddRange(books.Select(b => b.Path));
		return books.Select(b => new[] { b.URL, b.Title.Length > 0 ? b.Title : System.IO.Path.GetFileNameWithoutExtension(b.Path ?? ""), b.OfKind("term").Count() > b.Elements.Count / 2 ? "dictionary" : "reference" }).ToList();
	}
	#endregion

	#region book view location, print ranges
	/// <summary>The element at the top of the view: the last one laid out at or above the scroll position.</summary>
	static void Located(DashView* m)
	{
		var s = V(m); if (s.Book == null || s.Owner == null || s.Book.Elements.Count == 0) return;
		var b = ViewBookmark(m);
		try { Owner(m)?.DoSendLocationChanged(b); } finally { NativeHeap.Free(b); }
	}
	/// <summary>A new bookmark of the view's location (empty without a book); the caller frees it.</summary>
	internal static DashBookmark* ViewBookmark(DashView* m)
	{
		var s = V(m); var b = (DashBookmark*)NativeHeap.Alloc(sizeof(DashBookmark));
		if (s.Book == null || s.Book.Elements.Count == 0) return b;
		int line = s.VPos / Math.Max(1, ViewVSmallStep(m)), id = s.Book.Elements.Keys.Where(k => k <= line).DefaultIfEmpty(s.Book.Elements.Keys.First()).Max();
		b->ItemElementID = id; b->SectionElementID = s.Book.SectionOfElement.TryGetValue(id, out int sec) ? sec : id;
		return b;
	}
	/// <summary>A chooser over the view's pages (as laid out for printing) within the book's print limit.</summary>
	internal static boost.NativeSharedPointer* NewRangeChooser(DashView* m)
	{
		var s = V(m); int pages = Math.Max(1, (s.LayoutHeight + s.ViewHeight - 1) / s.ViewHeight);
		var p = NativeMethods.NewRangeChooser(pages, s.Book?.PrintLimit ?? 0);
		var c = NativeHeap.Of<RangeChooser.S>(NativeHeap.Target(p)); c.Selection = s.HasSelection;
		return p;
	}
	static RangeChooser.S RC(boost.NativeSharedPointer* p) => NativeHeap.Of<RangeChooser.S>(NativeHeap.Target(p));
	/// <summary>Page labels of the chooser's pages: the book's labels, else the page numbers.</summary>
	internal static List<string> RangeLabels(boost.NativeSharedPointer* p) { var s = RC(p); return s.Labels ?? Enumerable.Range(1, s.IndexMax + 1).Select(i => i.ToString()).ToList(); }
	internal static bool RangeSelection(boost.NativeSharedPointer* p, bool print) => print ? RC(p).PrintSelection : RC(p).Selection;
	internal static void SetRangePrintSelection(boost.NativeSharedPointer* p, bool v) => RC(p).PrintSelection = v && RC(p).Selection;
	internal static void SetRangePageRect(boost.NativeSharedPointer* p, int[] rect) => RC(p).PageRect = rect;
	internal static boost.NativeSharedPointer* NewRangeChooser(SharedObject* pb)
	{
		var b = PB(pb); var labels = PageLabels(b);
		var p = NativeMethods.NewRangeChooser(Math.Max(1, labels.Count), b?.PrintLimit ?? 0);
		NativeHeap.Of<RangeChooser.S>(NativeHeap.Target(p)).Labels = labels;
		return p;
	}
	/// <summary>Draws a picture-book page (by index) on a print device context whose origin the offsets move to the
	/// page's corner: its label half an inch in (the renderer's stand-in); false for a page the book has not.</summary>
	internal static bool PrintPictureBookPage(SharedObject* pb, int hdc, int page, int x, int y)
	{
		var labels = PageLabels(PB(pb));
		if (page < 0 || page >= labels.Count) return false;
		using (var g = System.Drawing.Graphics.FromHdc((IntPtr)hdc))
		using (var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12))
		{
			g.PageUnit = System.Drawing.GraphicsUnit.Pixel;
			g.DrawString(labels[page], font, System.Drawing.Brushes.Black, x + g.DpiX / 2, y + g.DpiY / 2);
		}
		return true;
	}
	#endregion
}
