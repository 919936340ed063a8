// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// the user's highlighters (markers) and their colours, highlights per book and their notes database file, the note collections and
// item lists built from them, note sharing with the notes web service (friends, published and subscribed highlighters), the
// collections tree of the bookshelf, book lists and autocomplete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using JalreRio.Bookshelf.Base;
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
	internal static List<int> Markers() { LoadOnce(); lock (sMarkers) { if (sMarkers.Count == 0) NewMarker("Highlighter", null, ViewLib.MarkerType.NORMAL, null, false); return sMarkers.ToList(); } }
	internal static int NewMarker(string label, string owner, ViewLib.MarkerType type, byte[] color, bool post = true, string id = null)
	{
		var m = new dorrezo.Marker.S { Label = label ?? "", Owner = owner ?? Me(), Type = type };
		int h = NativeHeap.Put(m); if (id != null) m.ID = id;
		lock (sMarkers) { sColors[h] = color ?? kPalette[sMarkers.Count % kPalette.Length]; sMarkers.Add(h); }
		if (post) PostMarker(Notes.MarkerAdded, h);
		return h;
	}
	/// <summary>A new block referring to marker h; the wrapper frees it.</summary>
	internal static dorrezo.Marker* MarkerRef(int h) { var p = (dorrezo.Marker*)NativeHeap.Alloc(sizeof(dorrezo.Marker)); p->h = h; return p; }
	internal static void PostMarker(int note, int h) { var p = MarkerRef(h); try { EventObserver.Post(note, p); } finally { NativeHeap.Free(p); } }
	internal static int FindMarker(string id) { LoadOnce(); lock (sMarkers) return sMarkers.FirstOrDefault(h => MS(h)?.ID == id); }
	/// <summary>The active highlighter: the one the preferences name, else the first of the user's own.</summary>
	internal static int ActiveMarker()
	{
		var all = Markers();
		int h = FindMarker(PrefsStore.Get("ActiveMarkerID", ""));
		if (h == 0 && all.Contains(MarkerStore.Active)) h = MarkerStore.Active;
		return h != 0 ? h : all.FirstOrDefault(m => MS(m).Type != ViewLib.MarkerType.SUBSCRIBED);
	}
	internal static void SetActiveMarker(int h) { MarkerStore.Active = h; SetPrefString(null, "ActiveMarkerID", MS(h)?.ID ?? ""); PostMarker(Notes.MarkerChanged, h); }
	internal static byte[] MarkerColor(int h) { lock (sMarkers) return sColors.TryGetValue(h, out var c) ? c : kPalette[0]; }
	internal static void SetMarkerColor(int h, byte r, byte g, byte b) { lock (sMarkers) sColors[h] = new[] { r, g, b }; PostMarker(Notes.MarkerChanged, h); }
	internal static void SetMarkerLabel(int h, string label) { MS(h).Label = label ?? ""; PostMarker(Notes.MarkerChanged, h); }
	internal static void SetMarkerVisible(int h, bool v) { MS(h).Visible = v; PostMarker(Notes.MarkerChanged, h); }
	/// <summary>Removes a highlighter and its highlights.</summary>
	internal static void DeleteMarker(int h)
	{
		lock (sMarkers) if (!sMarkers.Remove(h)) return;
		foreach (int id in HighlightIDs(n => n.Marker == h)) DeleteHighlight(id);
		PostMarker(Notes.MarkerRemoved, h);
	}
	/// <summary>Moves every highlight of one highlighter to another.</summary>
	internal static void MigrateHighlights(int from, int to)
	{
		if (to == 0 || from == to) return;
		foreach (int id in HighlightIDs(n => n.Marker == from)) { Highlight(id).Marker = to; PostTexts(Notes.HighlightChanged, id.ToString()); }
		PostMarker(Notes.MarkerChanged, from); PostMarker(Notes.MarkerChanged, to);
	}
	#endregion

	#region highlights
	static DateTime sLastStamp;
	static void Touch(MarkerStore.Note n) { var t = DateTime.Now; lock (sMarkers) n.Modified = sLastStamp = t > sLastStamp ? t : sLastStamp.AddTicks(1); }
	internal static MarkerStore.Note Highlight(int id) { LoadOnce(); lock (MarkerStore.Highlights) return MarkerStore.Highlights.TryGetValue(id, out var n) || MarkerStore.ServerVersions.TryGetValue(id, out n) ? n : null; }
	internal static List<int> HighlightIDs(Func<MarkerStore.Note, bool> which) { LoadOnce(); lock (MarkerStore.Highlights) return MarkerStore.Highlights.Where(p => which(p.Value)).Select(p => p.Key).OrderBy(i => i).ToList(); }
	/// <summary>A highlight of the passage at an element of a book, with the active highlighter.</summary>
	internal static int AddHighlight(string isbn, int elementID, string passage, string note, int marker = 0)
	{
		var n = new MarkerStore.Note { Marker = marker != 0 ? marker : ActiveMarker(), ElementID = elementID, Text = note ?? "", ISBN = isbn ?? "", Passage = passage ?? "" };
		n.Subscribed = MS(n.Marker)?.Type == ViewLib.MarkerType.SUBSCRIBED;
		Touch(n);
		int id;
		lock (MarkerStore.Highlights) MarkerStore.Highlights[id = ++sNextHighlight] = n;
		PostTexts(Notes.HighlightAdded, id.ToString());
		return id;
	}
	internal static dorrezo.Highlight* HighlightRef(int id) { var p = (dorrezo.Highlight*)NativeHeap.Alloc(sizeof(dorrezo.Highlight)); p->h = id; return p; }
	internal static int HighlightID(dorrezo.Highlight* h) => h == null ? 0 : h->h;
	internal static void SetNote(int id, string text) { var n = Highlight(id); if (n == null) return; n.Text = text ?? ""; Touch(n); PostTexts(Notes.HighlightChanged, id.ToString()); }
	internal static void DeleteHighlight(int id) { lock (MarkerStore.Highlights) if (!MarkerStore.Highlights.Remove(id)) return; PostTexts(Notes.HighlightRemoved, id.ToString()); }
	static bool sLoaded, sLoading;
	static string NotesFile => MOFileRef.NotesFile;
	/// <summary>The notes database is read when the highlighters or highlights are first asked for.</summary>
	static void LoadOnce()
	{
		lock (sMarkers) { if (sLoaded) return; sLoaded = true; }
		if (System.IO.File.Exists(NotesFile)) LoadNotes(NotesFile);
	}
	/// <summary>Every change of a highlight or highlighter (notes 1020-1032) is written to the notes database.</summary>
	internal static void NotesChanged()
	{
		if (!sLoaded || sLoading) return;
		try { SaveNotes(NotesFile, MOFileRef.NotesFileHeader); } catch (System.IO.IOException) { } catch (UnauthorizedAccessException) { }
	}
	static string Line(params string[] f) => string.Join("\t", f.Select(Uri.EscapeDataString));
	static string Hex(byte[] c) => string.Concat(c.Select(b => b.ToString("x2")));
	static byte[] Rgb(string hex) => hex?.Length == 6 ? Enumerable.Range(0, 3).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray() : null;
	/// <summary>Writes the notes database: the header, a "#" line per highlighter (id, label, owner, type, colour, visible, published id
	/// of a subscription), then one line per highlight (highlighter, book, element, time, note, passage).</summary>
	internal static void SaveNotes(string file, string header)
	{
		var lines = new List<string> { header };
		lines.AddRange(Markers().Select(h => Line("#", MS(h).ID, MS(h).Label, MS(h).Owner, ((int)MS(h).Type).ToString(), Hex(MarkerColor(h)), MS(h).Visible ? "1" : "0", sSources.TryGetValue(h, out var src) ? src : "")));
		lock (MarkerStore.Highlights) lines.AddRange(MarkerStore.Highlights.Values.Select(n => Line(MS(n.Marker)?.ID ?? "", n.ISBN, n.ElementID.ToString(), n.Modified.Ticks.ToString(), n.Text, n.Passage)));
		lock (typeof(MarkerStore))
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			System.IO.File.WriteAllLines(file, lines);
		}
		PrefsStore.Set("NotesDatabaseVersion", NotesVersion.ToString());
	}
	/// <summary>Replaces every highlight with those of the notes database, adding its highlighters not here yet; a highlighter no longer there gives the active one.</summary>
	internal static void LoadNotes(string file)
	{
		var lines = System.IO.File.ReadAllLines(file).Skip(1).Select(l => l.Split('\t').Select(Uri.UnescapeDataString).ToArray()).ToList();
		sLoading = true;
		try
		{
			foreach (int id in HighlightIDs(n => true)) DeleteHighlight(id);
			foreach (var f in lines.Where(f => f.Length == 8 && f[0] == "#" && FindMarker(f[1]) == 0))
			{
				int h = NewMarker(f[2], f[3], (ViewLib.MarkerType)int.Parse(f[4]), Rgb(f[5]), true, f[1]);
				MS(h).Visible = f[6] == "1";
				if (f[7].Length > 0) sSources[h] = f[7];
			}
			foreach (var f in lines.Where(f => f.Length == 6))
				Highlight(AddHighlight(f[1], int.Parse(f[2]), f[5], f[4], FindMarker(f[0]))).Modified = new DateTime(long.Parse(f[3]));
		}
		finally { sLoading = false; }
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
	/// <summary>Asks the notes service which friends have an account.</summary>
	internal static void SyncFriendAccounts()
	{
		if (Friends().Count == 0) return;
		Begin();
		NotesRequest("friends", "&emails=" + Uri.EscapeDataString(string.Join(",", Friends().Select(f => f.Email))), null, (x, error) =>
		{
			if (x != null)
			{
				foreach (var f in Friends()) f.Valid = x.Elements("friend").Any(e => Same((string)e.Attribute("email"), f.Email) && (string)e.Attribute("valid") == "yes");
				SaveFriends();
			}
			End(error);
		});
	}
	static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	static int sJobs;
	/// <summary>A sharing job starts (Busy, WebServiceStarted) and ends in WebServiceReady, or WebServiceFailed with the error.</summary>
	static void Begin() { Db(MarkersDatabaseInstance()).Busy = ++sJobs > 0; EventObserver.Post(Notes.WebServiceStarted, null); }
	static void End(string error) { Db(MarkersDatabaseInstance()).Busy = --sJobs > 0; if (error == null) EventObserver.Post(Notes.WebServiceReady, null); else PostTexts(Notes.WebServiceFailed, error); }
	/// <summary>
	/// A request to the notes service (the locations' notes address, else the one under the service base) with the
	/// signed-in account's credentials; answer gets the parsed answer, or null and the error of a failed request or error-response.
	/// </summary>
	static void NotesRequest(string path, string query, string post, Action<XElement, string> answer)
	{
		string home = DORREZOServices.NotesBaseHREF.Length > 0 ? DORREZOServices.NotesBaseHREF : Constants.DORREZOServiceBaseHREF + "notes/";
		Request(home + path + "?" + LicenseService.Instance.Credentials.TrimStart('&') + query, post, r =>
		{
			if (r.State != kSuccess) { answer(null, Get(r, "error") is var e && e.Length > 0 ? e : Localize("NetworkErrorCaption")); return; }
			XElement x;
			try { x = XElement.Parse(Get(r, "response")); }
			catch (XmlException ex) { answer(null, ex.Message); return; }
			if (x.Name == "error-response") answer(null, (string)x.Element("error-text") ?? ""); else answer(x, null);
		}, r => { if (post?.StartsWith("<") == true) r.Text["type"] = "text/xml"; });
	}
	/// <summary>The published form of a highlighter (no book) or of one of its highlights (book, element, time, passage; the note as text).</summary>
	static XElement Published(int h, MarkerStore.Note n = null) => new XElement("highlight",
		new XAttribute("id", n == null ? MS(h).ID : MS(h).ID + "/" + n.ISBN + "/" + n.ElementID), new XAttribute("marker", MS(h).ID), new XAttribute("label", MS(h).Label), new XAttribute("color", Hex(MarkerColor(h))),
		n == null ? null : new object[] { new XAttribute("isbn", n.ISBN), new XAttribute("element", n.ElementID), new XAttribute("modified", n.Modified.Ticks), new XAttribute("passage", n.Passage), n.Text });
	/// <summary>Ids last published per highlighter, so that highlights removed since are withdrawn.</summary>
	static readonly Dictionary<int, HashSet<string>> sSent = new Dictionary<int, HashSet<string>>();
	/// <summary>Publishes one of the user's highlighters with its highlights; it becomes shared.</summary>
	internal static void PublishMarker(int h)
	{
		var m = MS(h);
		Begin();
		if (m == null || m.Type == ViewLib.MarkerType.SUBSCRIBED) { End("Only your own highlighters can be published"); return; }
		var now = new[] { Published(h) }.Concat(HighlightIDs(n => n.Marker == h).Select(id => Published(h, Highlight(id)))).ToList();
		var ids = new HashSet<string>(now.Select(e => (string)e.Attribute("id")));
		HashSet<string> sent; lock (sSent) sSent.TryGetValue(h, out sent);
		var body = new XElement("highlights", now, (sent ?? ids).Except(ids).Select(id => new XElement("highlight", new XAttribute("id", id), new XAttribute("deleted", "yes"))));
		NotesRequest("highlights", "", body.ToString(SaveOptions.DisableFormatting), (x, error) =>
		{
			if (x != null)
			{
				lock (sSent) sSent[h] = ids;
				if (m.Type == ViewLib.MarkerType.NORMAL) { m.Type = ViewLib.MarkerType.SHARED; PostMarker(Notes.MarkerChanged, h); }
			}
			End(error);
		});
	}
	/// <summary>Subscribed highlighter → the id its publisher (its owner) gave it.</summary>
	static readonly Dictionary<int, string> sSources = new Dictionary<int, string>();
	/// <summary>Subscribes to the highlighters published under the address, then fetches them.</summary>
	internal static void Subscribe(string email)
	{
		Begin();
		NotesRequest("subscriptions", "&publisher=" + Uri.EscapeDataString(email ?? ""), "publisher=" + Uri.EscapeDataString(email ?? ""), (x, error) =>
		{
			if (x == null) { PostTexts(Notes.SubscribeFailed, error); End(error); return; }
			Fetch(0, email, e => { if (e == null) EventObserver.Post(Notes.SubscribeSuccess, null); else PostTexts(Notes.SubscribeFailed, e); End(e); });
		});
	}
	/// <summary>Brings a subscribed highlighter (every one when h is 0) up to date with the service.</summary>
	internal static void SyncMarker(int h) => SyncMarker(h, null);
	internal static void SyncMarker(int h, Action<string> then)
	{
		Begin();
		if (h != 0 && !sSources.ContainsKey(h)) { End("Not a subscription"); return; }
		Fetch(h, null, e => { End(e); then?.Invoke(e); });
	}
	/// <summary>
	/// Fetches the highlights of the accounts subscribed to. A highlighter published by the given publisher (any when null) that
	/// is not here yet is added; the subscribed highlighter's highlights are replaced by the published ones, except those changed
	/// here since the last sync: kept, and when also changed on the service, listed as conflicts (note 1066, after the sync) to be settled.
	/// </summary>
	static void Fetch(int only, string publisher, Action<string> done) => NotesRequest("highlights", "", null, (x, error) =>
	{
		bool found = only == 0;
		var conflicts = new List<int>();
		foreach (var g in x?.Elements("highlight").GroupBy(e => ((string)e.Attribute("publisher") ?? "", (string)e.Attribute("marker") ?? "")) ?? Enumerable.Empty<IGrouping<(string, string), XElement>>())
		{
			int h = Markers().FirstOrDefault(m => sSources.TryGetValue(m, out var id) && id == g.Key.Item2 && Same(MS(m).Owner, g.Key.Item1));
			if (only != 0 ? h != only : h == 0 && publisher != null && !Same(publisher, g.Key.Item1)) continue;
			found = true;
			var head = g.First();
			if (h == 0) { h = NewMarker((string)head.Attribute("label"), g.Key.Item1, ViewLib.MarkerType.SUBSCRIBED, Rgb((string)head.Attribute("color"))); sSources[h] = g.Key.Item2; }
			else if (MS(h).Label != (string)head.Attribute("label")) SetMarkerLabel(h, (string)head.Attribute("label"));
			var got = g.Where(e => e.Attribute("isbn") != null).ToList();
			foreach (int id in HighlightIDs(n => n.Marker == h))
			{
				var n = Highlight(id);
				var e = got.FirstOrDefault(s => (string)s.Attribute("isbn") == n.ISBN && (int)s.Attribute("element") == n.ElementID);
				if (e == null || n.Synced == default(DateTime) || n.Modified == n.Synced) { DeleteHighlight(id); continue; }
				got.Remove(e);
				if ((long)e.Attribute("modified") != n.Synced.Ticks && e.Value != n.Text) conflicts.Add(AddConflict(id, new MarkerStore.Note { Marker = h, ElementID = n.ElementID, ISBN = n.ISBN, Passage = n.Passage, Text = e.Value, Subscribed = true, Modified = new DateTime((long)e.Attribute("modified")) }));
			}
			foreach (var e in got)
			{
				var n = Highlight(AddHighlight((string)e.Attribute("isbn"), (int)e.Attribute("element"), (string)e.Attribute("passage"), e.Value, h));
				n.Modified = n.Synced = new DateTime((long)e.Attribute("modified"));
			}
		}
		done(error ?? (found ? null : "The highlighter is no longer shared"));
		if (conflicts.Count > 0) EventObserver.Post(Notes.WebServiceConflict, NativeMethods.NewConflictList(conflicts.ToArray()));
	});
	/// <summary>Holds the service's version of a highlight changed on both sides aside till the conflict (the local highlight's id) is settled.</summary>
	static int AddConflict(int local, MarkerStore.Note server)
	{
		int s = ++sNextHighlight;
		lock (MarkerStore.Highlights) MarkerStore.ServerVersions[s] = server;
		(IntPtr, IntPtr) old; bool had;
		lock (MarkerStore.Conflicts) { had = MarkerStore.Conflicts.TryGetValue(local, out old); MarkerStore.Conflicts[local] = ((IntPtr)HighlightRef(local), (IntPtr)HighlightRef(s)); }
		if (had) DropConflict(old);
		return local;
	}
	static void DropConflict((IntPtr Local, IntPtr Server) c)
	{
		lock (MarkerStore.Highlights) MarkerStore.ServerVersions.Remove(((dorrezo.Highlight*)c.Server)->h);
		NativeHeap.Free((void*)c.Local); NativeHeap.Free((void*)c.Server);
	}
	/// <summary>
	/// Settles a conflict: when the service's version wins the local highlight takes its note, else the local note stays; either way
	/// it counts as synced with that version, so the next sync keeps a local winner (a subscriber cannot publish to the owner's highlighter).
	/// </summary>
	internal static void SettleConflict(int local, bool serverWins)
	{
		(IntPtr Local, IntPtr Server) c;
		lock (MarkerStore.Conflicts) { if (!MarkerStore.Conflicts.TryGetValue(local, out c)) return; MarkerStore.Conflicts.Remove(local); }
		MarkerStore.Note n = Highlight(local), s = Highlight(((dorrezo.Highlight*)c.Server)->h);
		DropConflict(c);
		if (n == null) return;
		n.Synced = s.Modified;
		if (serverWins) { n.Text = s.Text; n.Modified = s.Modified; }
		PostTexts(Notes.HighlightChanged, local.ToString());
	}
	#endregion

	#region collections tree, book lists, autocomplete
	static NavNode sRoot;
	/// <summary>The bookshelf's sources: fixed categories (titled in the user interface's strings) and the user's collections (kept in the preferences); the wrapper lists the highlighters beside them.</summary>
	internal static NavNode SourceTree()
	{
		if (sRoot != null) return sRoot;
		sRoot = new NavNode("root", "");
		foreach (var k in new[] { ("welcome", "Welcome"), ("library", "Library"), ("downloads", "Downloads"), ("bookswithnotes", "BooksWithNotes"), ("reference", "References") }) sRoot.Add(new NavNode(k.Item1, Localize(k.Item2), 11));
		var shelf = sRoot.Add(new NavNode("bookshelf", "Bookshelf", 23));
		foreach (var line in PrefsStore.Get("Collections", "").Split('\n').Where(l => l.Length > 0))
		{
			var f = line.Split('\t'); var c = shelf.Add(new NavNode("collection", f[0], 11));
			for (int i = 1; i + 2 < f.Length; i += 3) c.Add(new NavNode("book", f[i + 1], 1) { URL = f[i], Author = f[i + 2] });
		}
		return sRoot;
	}
	/// <summary>The tree, with a category before the Bookshelf for each ready CD-ROM or removable drive that holds a library folder ("Books").</summary>
	internal static NavNode ListDrives()
	{
		var root = SourceTree();
		root.Children.RemoveAll(c => c.Folder.Length > 0);
		foreach (var d in System.IO.DriveInfo.GetDrives())
		{
			string books = System.IO.Path.Combine(d.Name, "Books"); bool cd = d.DriveType == System.IO.DriveType.CDRom;
			if ((cd || d.DriveType == System.IO.DriveType.Removable) && d.IsReady && System.IO.Directory.Exists(books))
				root.Children.Insert(root.Children.Count - 1, new NavNode(cd ? "optical" : "removable", d.VolumeLabel.Length > 0 ? d.VolumeLabel : d.Name, cd ? 38 : 39) { Folder = books, Parent = root });
		}
		return root;
	}
	internal static void SaveCollections()
	{
		var shelf = SourceTree().Children.First(c => c.NodeKind == "bookshelf");
		PrefsStore.Set("Collections", string.Join("\n", shelf.Children.Select(c => string.Join("\t", new[] { c.Title }.Concat(c.Children.SelectMany(b => new[] { b.URL, b.Title, b.Author }))))));
	}
	static readonly Dictionary<int, NavNode> sMarkerNodes = new Dictionary<int, NavNode>();
	/// <summary>A highlighter's tree item: the same one, and so the same category, each time it is listed.</summary>
	internal static NavNode MarkerNode(int h)
	{
		lock (sMarkerNodes)
		{
			if (!sMarkerNodes.TryGetValue(h, out var n)) sMarkerNodes[h] = n = new NavNode("marker", "", 40) { Marker = h };
			n.Title = MS(h).Label; n.Author = MS(h).Owner;
			return n;
		}
	}
	/// <summary>The user's highlighters, then one group per owner of subscribed ones.</summary>
	internal static NavNode GroupedMarkers()
	{
		var root = new NavNode("root", "");
		NavNode Item(int h) => MarkerNode(h);
		foreach (int h in Markers().Where(h => MS(h).Type != ViewLib.MarkerType.SUBSCRIBED)) root.Add(Item(h));
		foreach (var g in Markers().Where(h => MS(h).Type == ViewLib.MarkerType.SUBSCRIBED).GroupBy(h => MS(h).Owner))
		{
			var group = root.Add(new NavNode("markergroup", g.Key, 40));
			foreach (int h in g) group.Add(Item(h));
		}
		return root;
	}
	/// <summary>
	/// Books of the given categories (all when none): a collection's books (the Bookshelf's: all of them), the library's installed books, its references and dictionaries,
	/// the books with highlights (or with those of a highlighter or a group of them), the download queue and history; with search terms, those whose title or author, text or highlights hold them.
	/// </summary>
	internal static List<NavNode> BookList(IEnumerable<int> categories, BookListManager* p)
	{
		var cats = new HashSet<int>(categories);
		var s = p == null ? new BookListManager.S() : NativeHeap.Of<BookListManager.S>(ref p->h);
		bool Chosen(string kind) => cats.Count == 0 || SourceTree().Children.Any(c => c.NodeKind == kind && cats.Contains(c.Category));
		var all = SourceTree().Children.First(c => c.NodeKind == "bookshelf").Children.Where(c => Chosen("bookshelf") || cats.Contains(c.Category)).SelectMany(c => c.Children);
		if (Chosen("library")) all = all.Concat(InstalledBooks());
		if (Chosen("reference")) all = all.Concat(InstalledBooks().Where(b => MAssetManager.Instance.IsDictionaryOrReference(b.URL)));
		if (Chosen("bookswithnotes")) all = all.Concat(HighlightIDs(n => true).Select(id => "vbk:" + Highlight(id).ISBN).Distinct().Select(BookNode));
		if (Chosen("downloads")) all = all.Concat(AD(AssetDownloadQueue()).Queue.Concat(AD(AssetDownloadQueue()).History).Select(BookNode));
		List<int> marked; lock (sMarkerNodes) marked = sMarkerNodes.Values.Where(m => cats.Contains(m.Category) || m.Parent != null && cats.Contains(m.Parent.Category)).Select(m => m.Marker).ToList();
		if (marked.Count > 0) all = all.Concat(HighlightIDs(n => marked.Contains(n.Marker)).Select(id => "vbk:" + Highlight(id).ISBN).Distinct().Select(BookNode));
		bool any = (s.Terms + s.Content + s.Note).Trim().Length > 0;
		return all.GroupBy(b => b.URL, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).Where(b => !any || Holds(s.Terms, () => b.Title + " " + b.Author) || Holds(s.Content, () => BookText(b.URL))
			|| s.Note.Trim().Length > 0 && HighlightIDs(n => Same(n.ISBN, new MVSTILink(b.URL).ISBN) && Matches(n, s.Note)).Count > 0).ToList();
	}
	static bool Holds(string terms, Func<string> text) => terms.Trim().Length > 0 && text().IndexOf(terms.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
	/// <summary>The text of an installed book's elements.</summary>
	static string BookText(string url)
	{
		var f = MAssetManager.Instance.GetFileReference(url);
		return f == null ? "" : string.Join("\n", LormeFen.Load(f.FullPath, false).Elements.Values.Select(a => a.TryGetValue("text", out var t) ? t : ""));
	}
	static IEnumerable<NavNode> InstalledBooks()
	{
		var am = MAssetManager.Instance;
		for (int i = 0; am.GetURL(i).Length > 0; i++) yield return BookNode(am.GetURL(i));
	}
	/// <summary>A book's row: its title (the ISBN when it has none), author and kind.</summary>
	static NavNode BookNode(string u)
	{
		var am = MAssetManager.Instance;
		string title = am.GetTitle(u);
		return new NavNode("book", title.Length > 0 ? title : new MVSTILink(u).ISBN, 1) { URL = u, Author = am.GetAuthor(u), Kind = am.GetKind(u) };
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
