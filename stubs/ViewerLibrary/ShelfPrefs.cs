// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// book places rebuilt from the preferences, the live book colours, moving one highlight to another
// highlighter, the bookshelf search box's terms and the tooltips of bookshelf items.
using System.Linq;
using JalreRio.Bookshelf.Base;
using JalreRioNative;

internal static unsafe partial class Module1
{
	/// <summary>A new place at a section and item element; the caller frees it.</summary>
	internal static DashBookmark* NewBookmark(int section, int item)
	{
		var b = (DashBookmark*)NativeHeap.Alloc(sizeof(DashBookmark));
		b->SectionElementID = section; b->ItemElementID = item;
		return b;
	}
	/// <summary>The colour the views draw with is kept under its preference key; a change posts the colours note.</summary>
	internal static void SetViewColor(string key, byte r, byte g, byte b) => SetPrefString(null, key, r + "," + g + "," + b);
	internal static void SetHighlightMarker(int id, int marker)
	{
		var n = Highlight(id); if (n == null || MS(marker) == null || n.Marker == marker) return;
		int from = n.Marker; n.Marker = marker; n.Subscribed = MS(marker).Type == ViewLib.MarkerType.SUBSCRIBED;
		PostTexts(Notes.HighlightChanged, id.ToString()); PostMarker(Notes.MarkerChanged, from); PostMarker(Notes.MarkerChanged, marker);
	}
	/// <summary>The search box takes the title/author, content and note terms and searches every bookshelf book's title and author.</summary>
	internal static void SetBookListTerms(BookListManager* p, string terms, string content, string note)
	{
		var s = NativeHeap.Of<BookListManager.S>(ref p->h);
		s.Terms = terms ?? ""; s.Content = content ?? ""; s.Note = note ?? ""; s.Texts.Clear(); s.Texts.AddRange(BookList(new int[0], null).Select(b => b.Title + " " + b.Author));
	}
	/// <summary>An item's tip: its title, then its author or how many items it holds.</summary>
	internal static ToolTip_Info* NavToolTip(NavNode n)
	{
		string more = n.Children.Count > 0 ? n.Children.Count + " items" : n.Author;
		return NativeHeap.NewShared<ToolTip_Info>(NativeHeap.New<boost.NativeObject>(string.IsNullOrEmpty(more) ? n.Title : n.Title + "\n" + more));
	}
}
