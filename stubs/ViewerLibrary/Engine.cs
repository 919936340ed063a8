// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// the engine objects that the wrapper reaches through Module1 and through "->" member calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>Markers, highlights and the note-sharing state of the marker database.</summary>
internal static class MarkerStore
{
	internal static int Active;
	internal sealed class Note { internal int Marker, ElementID; internal bool Visible = true, WindowRect, Subscribed; internal string Text = "", ISBN = "", Passage = ""; internal DateTime Modified = DateTime.Now, Synced; }
	internal static readonly Dictionary<int, Note> Highlights = new Dictionary<int, Note>();
	internal static List<Note> HighlightsOf(int marker) { lock (Highlights) return Highlights.Values.Where(n => n.Marker == marker).ToList(); }
	/// <summary>Sharing conflicts: id → (local, server) highlight blocks; the winner replaces the local one.</summary>
	internal static readonly Dictionary<int, (IntPtr Local, IntPtr Server)> Conflicts = new Dictionary<int, (IntPtr, IntPtr)>();
	/// <summary>The service's versions of conflicting highlights, kept out of the highlight lists.</summary>
	internal static readonly Dictionary<int, Note> ServerVersions = new Dictionary<int, Note>();
	internal sealed class Db { internal bool TasksReady, Running, Quit, Busy, DiscussedRequested, FriendsSynced; internal DateTime LastRun; }
}

/// <summary>Preferences kept as strings and saved to a plain settings file in the user data folder.</summary>
internal static class PrefsStore
{
	static Dictionary<string, string> sValues;
	internal static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bookshelf", "ViewerPrefs.txt");
	static Dictionary<string, string> Values
	{
		get
		{
			if (sValues != null) return sValues;
			sValues = new Dictionary<string, string>();
			try { foreach (var l in File.ReadAllLines(FilePath)) { int i = l.IndexOf('='); if (i > 0) sValues[l.Substring(0, i)] = Uri.UnescapeDataString(l.Substring(i + 1)); } }
			catch (IOException) { } catch (UnauthorizedAccessException) { }
			return sValues;
		}
	}
	internal static string Get(string key, string def) { lock (typeof(PrefsStore)) return Values.TryGetValue(key, out var v) ? v : def; }
	internal static void Set(string key, string value) { lock (typeof(PrefsStore)) Values[key] = value; }
	internal static bool GetBool(string key, bool def) => bool.TryParse(Get(key, null), out bool b) ? b : def;
	internal static void SetBool(string key, bool v) => Set(key, v.ToString());
	internal static void Save()
	{
		lock (typeof(PrefsStore))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
		}
	}
}

/// <summary>An open book: its file and metadata.</summary>
internal unsafe struct LormeFen
{
	internal int h;
	internal Metadata fMetadata;
	internal BookFile fFile;
	internal sealed class S
	{
		internal string Path, Title = "", Author = "", Kind = ""; internal bool ShowOutline = true, QuickRef; internal int PrintLimit, CopyLimit, Version = 1, RequiredVersion = 1;
		internal readonly Dictionary<int, int> SectionOfElement = new Dictionary<int, int>();
		/// <summary>Elements in book order: id → attributes ("kind" is the element's kind).</summary>
		internal readonly SortedDictionary<int, Dictionary<string, string>> Elements = new SortedDictionary<int, Dictionary<string, string>>();
		internal readonly List<IntPtr> Figures = new List<IntPtr>();
		internal string URL => "vbk:" + System.IO.Path.GetFileNameWithoutExtension(Path ?? "");
		/// <summary>The first element whose attribute has the value; -1 when none.</summary>
		internal int Find(string attr, string value)
		{
			foreach (var e in Elements) if (e.Value.TryGetValue(attr, out var v) && string.Equals(v, value, StringComparison.OrdinalIgnoreCase)) return e.Key;
			return -1;
		}
		internal IEnumerable<Dictionary<string, string>> OfKind(string kind) => Elements.Values.Where(a => a["kind"] == kind);
	}
	/// <summary>Books the engine has opened, by path.</summary>
	internal static readonly Dictionary<string, S> Opened = new Dictionary<string, S>(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Reads the engine's plain book file: "key=value" metadata lines (version, requires, printlimit,
	/// copylimit, showoutline, quickref, title, author, kind), "#" comments, and element lines "id|kind|attr=value|...".
	/// Kinds: section (outline=, title=), p (text=), figure (fig=, title=, image=, movie=, caption=,
	/// markup=), term (term=, text=), index (term=, sub=, at=); any element may carry id= (its anchor) and page= (a page starts there).
	/// A book read but not opened (open false) is not listed in Opened.
	/// </summary>
	internal static S Load(string path, bool open = true)
	{
		var s = new S { Path = path };
		if (!File.Exists(path)) return s;
		int section = 0;
		foreach (var line in File.ReadAllLines(path))
		{
			string[] f = line.Split('|');
			int i = line.IndexOf('=');
			if (line.StartsWith("#")) continue;
			if (f.Length == 1 && i > 0)
			{
				string k = line.Substring(0, i).Trim().ToLowerInvariant(), v = line.Substring(i + 1).Trim();
				int.TryParse(v, out int n); bool.TryParse(v, out bool b);
				if (k == "version") s.Version = n; else if (k == "requires") s.RequiredVersion = n; else if (k == "printlimit") s.PrintLimit = n;
				else if (k == "copylimit") s.CopyLimit = n; else if (k == "showoutline") s.ShowOutline = b; else if (k == "quickref") s.QuickRef = b; else if (k == "title") s.Title = v;
				else if (k == "author") s.Author = v; else if (k == "kind") s.Kind = v;
				continue;
			}
			if (f.Length < 2 || !int.TryParse(f[0], out int id)) continue;
			var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["kind"] = f[1].Trim() };
			foreach (var x in f.Skip(2)) if ((i = x.IndexOf('=')) > 0) a[x.Substring(0, i).Trim()] = x.Substring(i + 1);
			if (a["kind"] == "section") section = id;
			s.Elements[id] = a; s.SectionOfElement[id] = section;
			if (a["kind"] == "figure")
				s.Figures.Add((IntPtr)NativeHeap.New<Figure>(new Figure.S { ID = int.TryParse(a.TryGetValue("fig", out var fid) ? fid : "", out int n) ? n : id, ElementID = id, Section = section, Title = a.TryGetValue("title", out var t) ? t : "", Book = s, A = a }));
		}
		if (open) lock (Opened) Opened[path] = s;
		return s;
	}
	static S Book(int h) => NativeHeap.Get(h) as S ?? new S();
	internal struct Metadata
	{
		internal int h;
		internal bool GetShowOutline() => Book(h).ShowOutline;
		internal void SetShowOutline(bool v) => Book(h).ShowOutline = v;
		internal int GetPrintLimit() => Book(h).PrintLimit;
		internal int GetCopyLimit() => Book(h).CopyLimit;
		internal int GetVersion() => Book(h).Version;
		internal bool PrefersQuickRef() => Book(h).QuickRef;
		/// <summary>The book needs a newer reader than this engine's format version.</summary>
		internal bool RequiresNewerVersion() => Book(h).RequiredVersion > EngineVersion;
	}
	internal const int EngineVersion = 1;
	internal struct BookFile { internal int h; internal bool IsValid() => Book(h).Path is string p && File.Exists(p); }
	internal struct SearchResults
	{
		internal int h;
		internal HitList fSearchResults;
		internal struct HitList { internal int h; internal uint BookHitCount() => (uint)((NativeHeap.Get(h) as List<int>)?.Count ?? 0); }
	}
	internal int GetSectionIDForElementID(int id) => Book(h).SectionOfElement.TryGetValue(id, out int s) ? s : id;
	internal static void GetSharedPtr(boost.NativeBook* outShared, JalreRio.Bookshelf.Base.DashLormeFen_Info* info)
	{
		NativeHeap.AddRef((byte*)info + 4);
		*(int*)outShared = *(int*)info; ((int*)outShared)[1] = ((int*)info)[1];
	}
	/// <summary>Opens the book file at path: a new shared_ptr to it.</summary>
	internal static JalreRio.Bookshelf.Base.DashLormeFen_Info* Open(string path)
	{
		LormeFen* b = NativeHeap.New<LormeFen>(Load(path));
		b->fMetadata.h = b->fFile.h = b->h;
		return NativeHeap.NewShared<JalreRio.Bookshelf.Base.DashLormeFen_Info>(b);
	}
}

/// <summary>The item list (highlights, levels, figures, terms) of one book.</summary>
internal unsafe struct BookItemsManager
{
	internal int h;
	internal sealed class Item { internal int Kind, ElementID, HighlightID; internal string Text = "", Icon = ""; internal bool Hit; internal DateTime Modified; }
	internal sealed class S { internal readonly List<Item> Items = new List<Item>(); internal bool Smart, Available; internal JalreRioNative.eNotesSort Order; internal string ISBN = "", NoteTerms = ""; internal readonly List<string> Shown = new List<string>(); }
	S M => NativeHeap.Of<S>(ref h);
	Item At(uint i) => i < M.Items.Count ? M.Items[(int)i] : new Item();
	internal bool GetHasSmartResults() => M.Smart;
	internal bool GetBookAvailable() => M.Available;
	internal void Reset() { M.Items.RemoveAll(i => i.Hit); M.Smart = false; M.NoteTerms = ""; fixed (BookItemsManager* p = &this) Module1.RefillBookItems(p); }
	/// <summary>Lines of 7-pixel characters in the cell width, 16 pixels a line, plus padding.</summary>
	internal int GetResultHeight(uint i, int maxWidth, bool full) => 4 + 16 * Math.Max(1, (At(i).Text.Length * 7 + Math.Max(maxWidth, 1) - 1) / Math.Max(maxWidth, 1));
	internal int GetItemType(uint i) => At(i).Kind;
	internal int GetElementID(uint i) => At(i).ElementID;
	internal bool IsSearchResultHit(uint i) => At(i).Hit;
	internal int CompareIcon(uint a, uint b) => string.CompareOrdinal(At(a).Icon, At(b).Icon);
	internal int CompareResult(uint a, uint b) => string.Compare(At(a).Text, At(b).Text, StringComparison.CurrentCultureIgnoreCase);
	void Sort(Comparison<Item> c, SortDirection d) => M.Items.Sort((x, y) => d == SortDirection.Descending ? c(y, x) : c(x, y));
	internal void SortIconColumn(SortDirection d) => Sort((x, y) => string.CompareOrdinal(x.Icon, y.Icon), d);
	internal void SortResultColumn(SortDirection d) => Sort((x, y) => string.Compare(x.Text, y.Text, StringComparison.CurrentCultureIgnoreCase), d);
	internal void SetNotesOrderBy(JalreRioNative.eNotesSort o)
	{
		M.Order = o;
		if (o == JalreRioNative.eNotesSort.eByLastModified) M.Items.Sort((x, y) => y.Modified.CompareTo(x.Modified));
		else if (o == JalreRioNative.eNotesSort.eByBookOrder || o == JalreRioNative.eNotesSort.eByPage) M.Items.Sort((x, y) => x.ElementID.CompareTo(y.ElementID));
		else if (o == JalreRioNative.eNotesSort.eByMarker) SortIconColumn(SortDirection.Ascending);
		else if (o == JalreRioNative.eNotesSort.eByNote) M.Items.Sort((x, y) => string.Compare(Module1.Highlight(x.HighlightID)?.Text, Module1.Highlight(y.HighlightID)?.Text, StringComparison.CurrentCultureIgnoreCase));
	}
	internal JalreRioNative.eNotesSort GetNotesOrderBy() => M.Order;
}

/// <summary>The bookshelf search box: its terms, the texts it searches and the hits.</summary>
internal struct BookListManager
{
	internal int h;
	internal sealed class S { internal string Terms = "", Content = "", Note = ""; internal readonly List<string> Texts = new List<string>(), Autocomplete = new List<string>(); internal int Hits, SmartHits; }
	S M => NativeHeap.Of<S>(ref h);
	int Count() { var s = M; return s.Texts.Count(t => t.IndexOf(s.Terms, StringComparison.CurrentCultureIgnoreCase) >= 0); }
	internal int GetSearchInBookHits() => M.Hits;
	internal void RefreshSearchAsync() => M.Hits = HasSearchTerms() ? Count() : 0;
	internal void RefreshSmartSearchAsync(bool notes) => M.SmartHits = HasSearchTerms() ? Count() : 0;
	internal bool HasSearchTerms() => !string.IsNullOrWhiteSpace(M.Terms);
	internal void ClearAutocomplete() { M.Terms = M.Content = M.Note = ""; M.Autocomplete.Clear(); M.Hits = M.SmartHits = 0; }
}

/// <summary>Reference to a running autocomplete job.</summary>
internal unsafe struct AutocompleteJob { internal JalreRioNative.SearchAutocompleteJob* __Instance; }
