// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// a book's contents tree and back-of-book index, searches in its text, the hits and selection of a book
// view, the quick lookup's "no results" message, movie windows and resources unpacked from a book file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalreRioNative;

internal static unsafe partial class Module1
{
	#region contents, index
	/// <summary>The contents tree: a node per section (outline, title), under the section whose number prefixes its own.</summary>
	internal static TableOfContents* NewTableOfContents(LormeFen* book, string url)
	{
		var b = B(book); var root = new NavNode("toc", b.Title); var nodes = new Dictionary<string, NavNode>();
		foreach (var e in b.Elements.Where(e => e.Value["kind"] == "section" && e.Value.ContainsKey("outline")))
		{
			string n = e.Value["outline"]; int dot = n.LastIndexOf('.');
			var parent = dot > 0 && nodes.TryGetValue(n.Substring(0, dot), out var p) ? p : root;
			nodes[n] = parent.Add(new NavNode("toc", A(b, e.Key, "title")) { ElementID = e.Key, URL = url + "#outline(" + Uri.EscapeDataString(n) + ")" });
		}
		return NativeHeap.New<TableOfContents>(root);
	}
	internal static NavNode TocRoot(TableOfContents* t) => NativeHeap.State<NavNode>(t) ?? new NavNode("toc", "");
	/// <summary>
	/// The index: index elements (term=, sub=, at= the element indexed, else the index element) by term
	/// A–Z, a separator between initial letters; a term's first place is its target, its sub-terms its children.
	/// </summary>
	internal static NavNode IndexTree(LormeFen* book, string url)
	{
		var b = B(book); var root = new NavNode("index", b.Title);
		NavNode Entry(string title, IEnumerable<KeyValuePair<int, Dictionary<string, string>>> at)
		{
			int id = at.Select(e => int.TryParse(A(b, e.Key, "at"), out int x) ? x : e.Key).First();
			return new NavNode("index", title) { ElementID = id, URL = url + "#element(" + id + ")" };
		}
		var terms = b.Elements.Where(e => e.Value["kind"] == "index" && A(b, e.Key, "term").Length > 0).GroupBy(e => A(b, e.Key, "term"), StringComparer.CurrentCultureIgnoreCase);
		foreach (var t in terms.OrderBy(t => t.Key, StringComparer.CurrentCultureIgnoreCase))
		{
			if (root.Children.Count > 0 && char.ToUpperInvariant(root.Children.Last().Title[0]) != char.ToUpperInvariant(t.Key[0])) root.Add(new NavNode("separator", ""));
			var node = root.Add(Entry(t.Key, t.OrderBy(e => A(b, e.Key, "sub").Length > 0)));
			foreach (var s in t.Where(e => A(b, e.Key, "sub").Length > 0).GroupBy(e => A(b, e.Key, "sub"), StringComparer.CurrentCultureIgnoreCase).OrderBy(s => s.Key, StringComparer.CurrentCultureIgnoreCase))
				node.Add(Entry(s.Key, s));
		}
		return root;
	}
	#endregion

	#region book search
	/// <summary>The element of each case-insensitive occurrence of the terms in the elements' texts, in book order.</summary>
	internal static List<int> HitElements(LormeFen.S b, string terms)
	{
		var hits = new List<int>();
		if (b == null || string.IsNullOrWhiteSpace(terms)) return hits;
		terms = terms.Trim();
		foreach (var e in b.Elements)
			if (e.Value.TryGetValue("text", out var t))
				for (int i = t.IndexOf(terms, StringComparison.CurrentCultureIgnoreCase); i >= 0; i = t.IndexOf(terms, i + terms.Length, StringComparison.CurrentCultureIgnoreCase))
					hits.Add(e.Key);
		return hits;
	}
	internal static LormeFen.SearchResults* SearchBook(LormeFen* book, string terms)
	{
		var r = (LormeFen.SearchResults*)NativeHeap.Alloc(sizeof(LormeFen.SearchResults));
		r->fSearchResults.h = NativeHeap.Put(HitElements(B(book), terms));
		return r;
	}
	internal static List<int> SearchHits(LormeFen.SearchResults* r) => (r == null ? null : NativeHeap.Get(r->fSearchResults.h) as List<int>) ?? new List<int>();
	/// <summary>Hits by section (title, page label): each hit element with the text around its first hit.</summary>
	internal static List<(int Section, string Title, string Page, List<(int Element, string Text, string Page)> Hits)> SearchRows(LormeFen* book, List<int> hits, string terms)
	{
		var b = B(book); var labels = PageLabels(b); terms = (terms ?? "").Trim();
		string Page(int id) => HasPages(b) ? labels[PageOf(b, id)] : "";
		string Near(int id)
		{
			string t = A(b, id, "text"); int i = Math.Max(0, t.IndexOf(terms, StringComparison.CurrentCultureIgnoreCase)), from = Math.Max(0, i - 30);
			return (from > 0 ? "…" : "") + t.Substring(from, Math.Min(t.Length - from, i - from + terms.Length + 30)) + (i + terms.Length + 30 < t.Length ? "…" : "");
		}
		return hits.Distinct().GroupBy(id => b.SectionOfElement.TryGetValue(id, out int s) ? s : id)
			.Select(g => (g.Key, A(b, g.Key, "title"), Page(g.Key), g.Select(id => (id, Near(id), Page(id))).ToList())).ToList();
	}
	#endregion

	#region book view: selection, location, hits
	/// <summary>The selection is the text of the element the view went to last.</summary>
	internal static string SelectedText(DashView* m) { var s = V(m); return s.HasSelection ? A(s.Book, s.ElementID, "text") : ""; }
	internal static void SetViewHits(DashView* m, List<int> hits) { var s = V(m); s.Hits = hits?.ToList() ?? new List<int>(); s.SearchShown = s.Hits.Count > 0; }
	#endregion

	#region quick lookup message
	/// <summary>The message element: its text and the terms that found nothing.</summary>
	internal static XMLElement* NoResultsMessage(QuickLookup* q)
		=> NativeHeap.New<XMLElement>(new Dictionary<string, string> { ["class"] = "noresults", ["text"] = Localize("NoLookupResults"), ["terms"] = LK(q).Terms });
	#endregion

	#region movie windows, container resources
	internal static string LoaderPath(boost.NativeMovieLoader* l) => NativeHeap.State<boost.NativeMovieLoader.S>(l)?.Path ?? "";
	/// <summary>The figure's movie file, beside the book file.</summary>
	internal static string FigureMoviePath(LormeFen* book, Figure* f) => Path.Combine(Path.GetDirectoryName(B(book).Path ?? "") ?? "", FA(f, "movie"));
	internal static WindowInfo* NewMovieWindow(string path) => NativeHeap.New<WindowInfo>(new WindowInfo.S { Path = path ?? "" });
	/// <summary>Shows the movie in the window with a controller: its width and height, 0 × 0 for sound only; null when it cannot be opened.</summary>
	internal static float[] OpenMovieWindow(WindowInfo* w, IntPtr window)
	{
		var s = NativeHeap.Of<WindowInfo.S>(w); s.Window = window;
		if (!File.Exists(s.Path)) return null;
		if (NativeHeap.Target(&w->Controller) == null) NativeHeap.Share(&w->Controller, NativeHeap.New<QTController>(new QTController.S()));
		return MovieSize(s.Path);
	}
	/// <summary>The first track with a picture size in the movie atom (tkhd: 16.16 width and height at its end).</summary>
	static float[] MovieSize(string path)
	{
		int BE(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
		try
		{
			using (var f = File.OpenRead(path))
				for (var head = new byte[8]; f.Read(head, 0, 8) == 8;)
				{
					long size = (uint)BE(head, 0), start = f.Position - 8;
					if (size < 8) break;
					if (System.Text.Encoding.ASCII.GetString(head, 4, 4) != "moov") { f.Position = start + size; continue; }
					var d = new byte[size - 8]; f.Read(d, 0, d.Length);
					for (int i = 4; i + 4 <= d.Length; i++)
						if (d[i] == 't' && d[i + 1] == 'k' && d[i + 2] == 'h' && d[i + 3] == 'd' && BE(d, i - 4) is int n && i - 4 + n <= d.Length && n >= 16 && BE(d, i - 4 + n - 8) > 0)
							return new[] { BE(d, i - 4 + n - 8) / 65536f, BE(d, i - 4 + n - 4) / 65536f };
					break;
				}
		}
		catch (IOException) { } catch (UnauthorizedAccessException) { }
		return new float[2];
	}
	/// <summary>
	/// Copies the resources the book file uses (image=, movie=, kept beside it) to ISBN/ in the default
	/// library folder: the one that baseURL ("ISBN/resource") names, or all; existing files only with replace.
	/// A copy that fails is logged as a failed activity.
	/// </summary>
	internal static void UnpackContainer(string baseURL, string container, bool replace)
	{
		string isbn = Path.GetFileNameWithoutExtension(container), dir = Path.GetDirectoryName(container) ?? "", url = baseURL ?? "";
		if (url.StartsWith("vbk:", StringComparison.OrdinalIgnoreCase)) url = url.Substring(4);
		url = url.TrimStart('/'); string only = url.IndexOf('/') > 0 ? url.Substring(url.IndexOf('/') + 1) : "";
		var names = LormeFen.Load(container).Elements.Values.SelectMany(a => new[] { "image", "movie" }.Select(k => a.TryGetValue(k, out var v) ? v : "")).Where(v => v.Length > 0);
		foreach (string name in names.Distinct().Where(n => only.Length == 0 || string.Equals(n.Replace('\\', '/'), only, StringComparison.OrdinalIgnoreCase)))
		{
			string from = Path.Combine(dir, name), to = Path.Combine(JalreRio.Bookshelf.Base.MOFileRef.DefaultLibraryFolder, isbn, name);
			if (!File.Exists(from) || (File.Exists(to) && !replace)) continue;
			try { Directory.CreateDirectory(Path.GetDirectoryName(to)); File.Copy(from, to, true); }
			catch (IOException ex) { Activity("Unpack " + name, "Failed", ex.Message); } catch (UnauthorizedAccessException ex) { Activity("Unpack " + name, "Failed", ex.Message); }
		}
	}
	#endregion
}
