// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// the user's highlighters (markers) and their colours, highlights per book and their notes database file, the note collections and
// item lists built from them, note sharing (friends, published and subscribed highlighters), the
// collections tree of the bookshelf, book lists and autocomplete.
using System;
using System.Collections.Generic;
using System.Linq;
using JalreRioNative;

/// <summary>A node of the collections tree (also a highlighter or a separator).</summary>
internal sealed class NavNode : boost.SharedHandle.S
{
	internal string NodeKind = "collection", URL = "", Folder = "";
	internal int Category, Icon, Marker, ElementID = -1;
	internal NavNode Parent;
	internal readonly List<NavNode> Children = new List<NavNode>();
	static int sNextCategory = 100;
	internal NavNode(string kind, string title, int icon = 0) { NodeKind = kind; Title = title ?? ""; Icon = icon; Category = sNextCategory++; }
	internal NavNode Add(NavNode c) { c.Parent = this; Children.Add(c); return c; }
	internal unsafe boost.SharedHandle* Share() => NativeHeap.NewShared<boost.SharedHandle>(NativeHeap.New<boost.NativeObject>(this));
	internal static unsafe NavNode Of(boost.SharedHandle* p) => NativeHeap.State<NavNode>(NativeHeap.Target(p));
}

internal static unsafe partial class Module1
{
	#region highlighters
	static readonly List<int> sMarkers = new List<int>();
	static readonly byte[][] kPalette = { new byte[] { 255, 255, 0 }, new byte[] { 128, 255, 128 }, new byte[] { 128, 192, 255 }, new byte[] { 255, 160, 208 }, new byte[] { 255, 192, 96 } };
	static readonly Dictionary<int, byte[]> sColors = new Dictionary<int, byte[]>();
	internal static dorrezo.Marker.S MS(int h) => NativeHeap.Get(h) as dorrezo.Marker.S;
	internal static string Me() => PrefsStore.Get("email", "") is var e && e.Length > 0 ? e : Environment.UserName;
	/// <summary>The highlighters; the user always starts with one.</summary>
	internal static List<int> Markers() { lock (sMarkers) { if (sMarkers.Count == 0) NewMarker("Highlighter", null, ViewLib.MarkerType.NORMAL, null, false); return sMarkers.ToList(); } }
	internal static int NewMarker(string label, string owner, ViewLib.MarkerType type, byte[] color, bool post = true)
	{
		int h = NativeHeap.Put(new dorrezo.Marker.S { Label = label ?? "", Owner = owner ?? Me(), Type = type });
		lock (sMarkers) { sColors[h] = color ?? kPalette[sMarkers.Count % kPalette.Length]; sMarkers.Add(h); }
		if (post) PostMarker(1031, h);
		return h;
	}
	/// <summary>A new block referring to marker h; the wrapper frees it.</summary>
	internal static dorrezo.Marker* MarkerRef(int h) { var p = (dorrezo.Marker*)NativeHeap.Alloc(sizeof(dorrezo.Marker)); p->h = h; return p; }
	internal static void PostMarker(int note, int h) { var p = MarkerRef(h); try { EventObserver.Post(note, p); } finally { NativeHeap.Free(p); } }
	internal static int FindMarker(string id) => Markers().FirstOrDefault(h => MS(h)?.ID == id);
	/// <summary>The active highlighter: the one the preferences name, else the first of the user's own.</summary>
	internal static int ActiveMarker()
	{
		var all = Markers();
		int h = FindMarker(PrefsStore.Get("ActiveMarkerID", ""));
		if (h == 0 && all.Contains(MarkerStore.Active)) h = MarkerStore.Active;
		return h != 0 ? h : all.FirstOrDefault(m => MS(m).Type != ViewLib.MarkerType.SUBSCRIBED);
	}
	internal static void SetActiveMarker(int h) { MarkerStore.Active = h; SetPrefString(null, "ActiveMarkerID", MS(h)?.ID ?? ""); PostMarker(1030, h); }
	internal static byte[] MarkerColor(int h) { lock (sMarkers) return sColors.TryGetValue(h, out var c) ? c : kPalette[0]; }
	internal static void SetMarkerColor(int h, byte r, byte g, byte b) { lock (sMarkers) sColors[h] = new[] { r, g, b }; PostMarker(1030, h); }
	internal static void SetMarkerLabel(int h, string label) { MS(h).Label = label ?? ""; PostMarker(1030, h); }
	internal static void SetMarkerVisible(int h, bool v) { MS(h).Visible = v; PostMarker(1030, h); }
	/// <summary>Removes a highlighter and its highlights.</summary>
	internal static void DeleteMarker(int h)
	{
		lock (sMarkers) if (!sMarkers.Remove(h)) return;
		foreach (int id in HighlightIDs(n => n.Marker == h)) DeleteHighlight(id);
		PostMarker(1032, h);
	}
	/// <summary>Moves every highlight of one highlighter to another.</summary>
	internal static void MigrateHighlights(int from, int to)
	{
		if (to == 0 || from == to) return;
		foreach (int id in HighlightIDs(n => n.Marker == from)) { Highlight(id).Marker = to; PostTexts(1020, id.ToString()); }
		PostMarker(1030, from); PostMarker(1030, to);
	}
	#endregion

	#region highlights
	static DateTime sLastStamp;
	static void Touch(MarkerStore.Note n) { var t = DateTime.Now; lock (sMarkers) n.Modified = sLastStamp = t > sLastStamp ? t : sLastStamp.AddTicks(1); }
	internal static MarkerStore.Note Highlight(int id) { lock (MarkerStore.Highlights) return MarkerStore.Highlights.TryGetValue(id, out var n) ? n : null; }
	internal static List<int> HighlightIDs(Func<MarkerStore.Note, bool> which) { lock (MarkerStore.Highlights) return MarkerStore.Highlights.Where(p => which(p.Value)).Select(p => p.Key).OrderBy(i => i).ToList(); }
	/// <summary>A highlight of the passage at an element of a book, with the active highlighter.</summary>
	internal static int AddHighlight(string isbn, int elementID, string passage, string note, int marker = 0)
	{
		var n = new MarkerStore.Note { Marker = marker != 0 ? marker : ActiveMarker(), ElementID = elementID, Text = note ?? "", ISBN = isbn ?? "", Passage = passage ?? "" };
		n.Subscribed = MS(n.Marker)?.Type == ViewLib.MarkerType.SUBSCRIBED;
		Touch(n);
		int id;
		lock (MarkerStore.Highlights) MarkerStore.Highlights[id = ++sNextHighlight] = n;
		PostTexts(1021, id.ToString());
		return id;
	}
	internal static dorrezo.Highlight* HighlightRef(int id) { var p = (dorrezo.Highlight*)NativeHeap.Alloc(sizeof(dorrezo.Highlight)); p->h = id; return p; }
	internal static int HighlightID(dorrezo.Highlight* h) => h == null ? 0 : h->h;
	internal static void SetNote(int id, string text) { var n = Highlight(id); if (n == null) return; n.Text = text ?? ""; Touch(n); PostTexts(1020, id.ToString()); }
	internal static void DeleteHighlight(int id) { lock (MarkerStore.Highlights) if (!MarkerStore.Highlights.Remove(id)) return; PostTexts(1022, id.ToString()); }
	/// <summary>Writes the notes database: the header, then one line per highlight (highlighter, book, element, time, note, passage).</summary>
	internal static void SaveNotes(string file, string header)
	{
		var lines = new List<string> { header };
		lock (MarkerStore.Highlights) lines.AddRange(MarkerStore.Highlights.Values.Select(n => string.Join("\t", new[] { MS(n.Marker)?.ID ?? "", n.ISBN, n.ElementID.ToString(), n.Modified.Ticks.ToString(), n.Text, n.Passage }.Select(Uri.EscapeDataString))));
		System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
		System.IO.File.WriteAllLines(file, lines);
		PrefsStore.Set("NotesDatabaseVersion", NotesVersion.ToString());
	}
	/// <summary>Replaces every highlight with those of the notes database; a highlighter no longer there gives the active one.</summary>
	internal static void LoadNotes(string file)
	{
		foreach (int id in HighlightIDs(n => true)) DeleteHighlight(id);
		foreach (var f in System.IO.File.ReadAllLines(file).Skip(1).Select(l => l.Split('\t').Select(Uri.UnescapeDataString).ToArray()).Where(f => f.Length == 6))
			Highlight(AddHighlight(f[1], int.Parse(f[2]), f[5], f[4], FindMarker(f[0]))).Modified = new DateTime(long.Parse(f[3]));
	}
	static bool Matches(MarkerStore.Note n, string terms) => string.IsNullOrWhiteSpace(terms) || terms.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
		.All(t => (n.Passage + " " + n.Text).IndexOf(t, StringComparison.CurrentCultureIgnoreCase) >= 0);
	#endregion

	#region one book's notes, item lists
	sealed class BookNotes : List<int> { internal string ISBN, Terms; }
	internal static Collection* NewCollection(string isbn) { var c = NativeHeap.New<Collection>(new BookNotes { ISBN = isbn ?? "" }); FilterCollection(c, null); return c; }
	/// <summary>The book's highlights whose passage and note hold every term.</summary>
	internal static void FilterCollection(Collection* c, string terms)
	{
		var l = NativeHeap.State<BookNotes>(c); if (l == null) return;
		l.Terms = terms; l.Clear(); l.AddRange(HighlightIDs(n => n.ISBN == l.ISBN && Matches(n, terms)));
	}
	/// <summary>The collection follows the book's highlights: gone ones leave, new ones join at the end.</summary>
	internal static int[] CollectionIDs(Collection* c)
	{
		var l = NativeHeap.State<BookNotes>(c); if (l == null) return new int[0];
		var now = HighlightIDs(n => n.ISBN == l.ISBN && Matches(n, l.Terms));
		l.RemoveAll(id => !now.Contains(id)); l.AddRange(now.Where(id => !l.Contains(id)));
		return l.ToArray();
	}
	internal static BookItemsManager* NewBookItems(string isbn)
	{
		var p = (BookItemsManager*)NativeHeap.Alloc(sizeof(BookItemsManager));
		NativeHeap.Of<BookItemsManager.S>(ref p->h).ISBN = isbn ?? "";
		p->Reset();
		return p;
	}
	static BookItemsManager.S BI(BookItemsManager* p) => NativeHeap.Of<BookItemsManager.S>(ref p->h);
	/// <summary>Rebuilds the highlight rows: the book's highlights of the shown highlighters (all when none is named).</summary>
	internal static void RefillBookItems(BookItemsManager* p)
	{
		var s = BI(p);
		s.Items.RemoveAll(i => i.HighlightID != 0);
		foreach (int id in HighlightIDs(n => n.ISBN == s.ISBN && (s.Shown.Count == 0 || s.Shown.Contains(MS(n.Marker)?.ID))))
		{
			var n = Highlight(id);
			s.Items.Add(new BookItemsManager.Item { Kind = 0, HighlightID = id, ElementID = n.ElementID, Text = n.Passage + " " + n.Text, Icon = MS(n.Marker)?.Label ?? "", Modified = n.Modified, Hit = s.Smart && Matches(n, s.NoteTerms) });
		}
		p->SetNotesOrderBy(s.Order);
	}
	internal static void ShowMarkers(BookItemsManager* p, IEnumerable<string> ids) { var s = BI(p); s.Shown.Clear(); s.Shown.AddRange(ids); RefillBookItems(p); }
	/// <summary>Search hits become rows; a note search marks the highlights whose notes match.</summary>
	internal static void SetBookHits(BookItemsManager* p, IEnumerable<int> elements, string noteTerms)
	{
		var s = BI(p);
		s.Items.RemoveAll(i => i.Hit && i.HighlightID == 0);
		foreach (int e in elements) s.Items.Add(new BookItemsManager.Item { Kind = 3, ElementID = e, Hit = true });
		s.NoteTerms = noteTerms ?? ""; s.Smart = s.NoteTerms.Length > 0; s.Available = true;
		RefillBookItems(p);
	}
	internal static int BookItemCount(BookItemsManager* p) => BI(p).Items.Count;
	internal static int BookItemHighlight(BookItemsManager* p, uint i) => i < BI(p).Items.Count ? BI(p).Items[(int)i].HighlightID : 0;
	internal static int BookItemNotes(BookItemsManager* p) => BI(p).Items.Count(i => i.HighlightID != 0 && Highlight(i.HighlightID)?.Text.Length > 0);
	#endregion

	#region note sharing
	sealed class Friend { internal string Name, Email; internal bool Valid; }
	static List<Friend> sFriends;
	static List<Friend> Friends()
	{
		if (sFriends == null)
			sFriends = PrefsStore.Get("Friends", "").Split('\n').Select(l => l.Split('\t')).Where(f => f.Length == 3)
				.Select(f => new Friend { Name = f[0], Email = f[1], Valid = f[2] == "1" }).ToList();
		return sFriends;
	}
	static void SaveFriends() => PrefsStore.Set("Friends", string.Join("\n", sFriends.Select(f => f.Name + "\t" + f.Email + "\t" + (f.Valid ? "1" : "0"))));
	internal static void AddFriend(string name, string email)
	{
		if (string.IsNullOrWhiteSpace(email) || Friends().Any(f => string.Equals(f.Email, email, StringComparison.OrdinalIgnoreCase))) return;
		Friends().Add(new Friend { Name = name ?? "", Email = email.Trim() }); SaveFriends();
	}
	internal static void DeleteFriend(string email) { Friends().RemoveAll(f => string.Equals(f.Email, email, StringComparison.OrdinalIgnoreCase)); SaveFriends(); }
	internal static List<string[]> FriendList() => Friends().Select(f => new[] { f.Name, f.Email, f.Valid ? "1" : "" }).ToList();
	/// <summary>A friend has a valid account once the sharing service holds highlighters published under that address.</summary>
	internal static void SyncFriendAccounts() { foreach (var f in Friends()) lock (sPublished) f.Valid = sPublished.Keys.Any(k => string.Equals(k, f.Email, StringComparison.OrdinalIgnoreCase)); SaveFriends(); }
	/// <summary>The sharing service's copy: owner → published highlighters (id, label, colour, notes).</summary>
	sealed class Published { internal string ID, Label; internal byte[] Color; internal List<MarkerStore.Note> Notes; }
	static readonly Dictionary<string, List<Published>> sPublished = new Dictionary<string, List<Published>>(StringComparer.OrdinalIgnoreCase);
	static void Service(Action run)
	{
		EventObserver.Post(1060, null);
		try { run(); EventObserver.Post(1061, null); }
		catch (InvalidOperationException e) { PostTexts(1063, e.Message); }
	}
	/// <summary>Publishes one of the user's highlighters with its highlights; it becomes shared.</summary>
	internal static void PublishMarker(int h) => Service(() =>
	{
		var m = MS(h);
		if (m == null || m.Type == ViewLib.MarkerType.SUBSCRIBED) throw new InvalidOperationException("Only your own highlighters can be published");
		var notes = HighlightIDs(n => n.Marker == h).Select(id => { var n = Highlight(id); return new MarkerStore.Note { ElementID = n.ElementID, Text = n.Text, ISBN = n.ISBN, Passage = n.Passage }; }).ToList();
		lock (sPublished)
		{
			if (!sPublished.TryGetValue(m.Owner, out var l)) sPublished[m.Owner] = l = new List<Published>();
			l.RemoveAll(p => p.ID == m.ID);
			l.Add(new Published { ID = m.ID, Label = m.Label, Color = MarkerColor(h), Notes = notes });
		}
		if (m.Type == ViewLib.MarkerType.NORMAL) { m.Type = ViewLib.MarkerType.SHARED; PostMarker(1030, h); }
	});
	sealed class Source { internal string Owner, ID; }
	static readonly Dictionary<int, Source> sSources = new Dictionary<int, Source>();
	/// <summary>Subscribes to every highlighter published under the address.</summary>
	internal static void Subscribe(string email)
	{
		List<Published> l;
		lock (sPublished) l = sPublished.TryGetValue(email ?? "", out var x) ? x.ToList() : null;
		if (l == null || l.Count == 0) { PostTexts(1064, "No shared highlighters for " + email); return; }
		foreach (var p in l)
		{
			if (sSources.Any(s => s.Value.ID == p.ID && string.Equals(s.Value.Owner, email, StringComparison.OrdinalIgnoreCase) && Markers().Contains(s.Key))) continue;
			int h = NewMarker(p.Label, email, ViewLib.MarkerType.SUBSCRIBED, p.Color);
			sSources[h] = new Source { Owner = email, ID = p.ID };
			SyncMarker(h);
		}
		EventObserver.Post(1065, null);
	}
	/// <summary>Replaces a subscribed highlighter's highlights with the published ones.</summary>
	internal static void SyncMarker(int h) => Service(() =>
	{
		if (!sSources.TryGetValue(h, out var src)) throw new InvalidOperationException("Not a subscription");
		Published p; lock (sPublished) p = sPublished.TryGetValue(src.Owner, out var l) ? l.FirstOrDefault(x => x.ID == src.ID) : null;
		if (p == null) throw new InvalidOperationException("The highlighter is no longer shared");
		foreach (int id in HighlightIDs(n => n.Marker == h)) DeleteHighlight(id);
		foreach (var n in p.Notes) AddHighlight(n.ISBN, n.ElementID, n.Passage, n.Text, h);
	});
	#endregion

	#region collections tree, book lists, autocomplete
	static NavNode sRoot;
	/// <summary>The bookshelf's sources: fixed categories, the user's collections (kept in the preferences) and the highlighters.</summary>
	internal static NavNode SourceTree()
	{
		if (sRoot != null) return sRoot;
		sRoot = new NavNode("root", "");
		foreach (var k in new[] { "welcome", "library", "downloads", "bookswithnotes", "reference" }) sRoot.Add(new NavNode(k, k, 11));
		var shelf = sRoot.Add(new NavNode("bookshelf", "Bookshelf", 23));
		foreach (var line in PrefsStore.Get("Collections", "").Split('\n').Where(l => l.Length > 0))
		{
			var f = line.Split('\t'); var c = shelf.Add(new NavNode("collection", f[0], 11));
			for (int i = 1; i + 2 < f.Length; i += 3) c.Add(new NavNode("book", f[i + 1], 1) { URL = f[i], Author = f[i + 2] });
		}
		return sRoot;
	}
	internal static void SaveCollections()
	{
		var shelf = SourceTree().Children.First(c => c.NodeKind == "bookshelf");
		PrefsStore.Set("Collections", string.Join("\n", shelf.Children.Select(c => string.Join("\t", new[] { c.Title }.Concat(c.Children.SelectMany(b => new[] { b.URL, b.Title, b.Author }))))));
	}
	/// <summary>The user's highlighters, then one group per owner of subscribed ones.</summary>
	internal static NavNode GroupedMarkers()
	{
		var root = new NavNode("root", "");
		NavNode Item(int h) => new NavNode("marker", MS(h).Label, 40) { Marker = h, Author = MS(h).Owner };
		foreach (int h in Markers().Where(h => MS(h).Type != ViewLib.MarkerType.SUBSCRIBED)) root.Add(Item(h));
		foreach (var g in Markers().Where(h => MS(h).Type == ViewLib.MarkerType.SUBSCRIBED).GroupBy(h => MS(h).Owner))
		{
			var group = root.Add(new NavNode("markergroup", g.Key, 40));
			foreach (int h in g) group.Add(Item(h));
		}
		return root;
	}
	/// <summary>Books of the given categories (collection ids, the library's installed books; all when none) whose title or author holds the terms.</summary>
	internal static List<NavNode> BookList(IEnumerable<int> categories, string terms)
	{
		var cats = new HashSet<int>(categories);
		var all = SourceTree().Children.First(c => c.NodeKind == "bookshelf").Children.Where(c => cats.Count == 0 || cats.Contains(c.Category)).SelectMany(c => c.Children);
		if (cats.Count == 0 || SourceTree().Children.Any(c => c.NodeKind == "library" && cats.Contains(c.Category)))
			all = all.Concat(InstalledBooks()).GroupBy(b => b.URL, StringComparer.OrdinalIgnoreCase).Select(g => g.First());
		return all.Where(b => string.IsNullOrWhiteSpace(terms) || (b.Title + " " + b.Author).IndexOf(terms.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
	}
	static IEnumerable<NavNode> InstalledBooks()
	{
		var am = JalreRio.Bookshelf.Base.MAssetManager.Instance;
		for (int i = 0; am.GetURL(i).Length > 0; i++) { string u = am.GetURL(i); yield return new NavNode("book", am.GetTitle(u), 1) { URL = u, Author = am.GetAuthor(u) }; }
	}
	/// <summary>Words of the book's elements that start with the last term, sent one by one to the job's owner.</summary>
	internal static List<string> Autocomplete(string bookPath, string terms)
	{
		string last = (terms ?? "").Split(' ').LastOrDefault() ?? "";
		LormeFen.S b; lock (LormeFen.Opened) b = LormeFen.Opened.Values.FirstOrDefault(x => string.Equals(x.URL, bookPath, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Path, bookPath, StringComparison.OrdinalIgnoreCase));
		if (b == null || last.Length == 0) return new List<string>();
		return b.Elements.Values.SelectMany(a => (a.TryGetValue("text", out var t) ? t : "").Split(new[] { ' ', ',', '.', ';', ':' }, StringSplitOptions.RemoveEmptyEntries))
			.Where(w => w.StartsWith(last, StringComparison.CurrentCultureIgnoreCase)).Select(w => w.ToLowerInvariant()).Distinct().OrderBy(w => w).Take(10).ToList();
	}
	#endregion
}
