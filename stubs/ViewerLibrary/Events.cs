// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// its notifier (observers registered by the wrapper get Notify(note, param)), and the lists and exports
// the wrapper's own classes open through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalreRio.Bookshelf.Base;

/// <summary>An engine observer forwarding notes to a managed IEventObserver.</summary>
internal unsafe struct EventObserver
{
	internal int h;
	static readonly List<IntPtr> sObservers = new List<IntPtr>();
	internal static EventObserver* New(IEventObserver target)
	{
		EventObserver* p = NativeHeap.New<EventObserver>(target);
		lock (sObservers) sObservers.Add((IntPtr)p);
		return p;
	}
	/// <summary>Unregisters and frees the observer.</summary>
	internal static void Delete(EventObserver* p) { lock (sObservers) sObservers.Remove((IntPtr)p); NativeHeap.Free(p); }
	/// <summary>Sends a note to every registered observer.</summary>
	internal static void Post(int note, void* param)
	{
		IntPtr[] all; lock (sObservers) all = sObservers.ToArray();
		foreach (var p in all) (NativeHeap.State<IEventObserver>((void*)p))?.Notify(note, param);
		if (note >= Notes.HighlightChanged && note <= Notes.MarkerRemoved) Module1.NotesChanged();
	}
}

internal static unsafe partial class Module1
{
	const int kRecentItemsChanged = 1010, kRecentSearchesChanged = 1017;

	#region highlights and their RTF export
	static int sNextHighlight;
	/// <summary>A new highlight of marker at an element, with its note text.</summary>
	internal static dorrezo.Highlight* NewHighlight(int marker, int elementID, string note)
	{
		var n = new MarkerStore.Note { Marker = marker, ElementID = elementID, Text = note ?? "" };
		dorrezo.Highlight* p = (dorrezo.Highlight*)NativeHeap.Alloc(sizeof(dorrezo.Highlight));
		lock (MarkerStore.Highlights) MarkerStore.Highlights[p->h = ++sNextHighlight] = n;
		PostTexts(Notes.HighlightAdded, p->h.ToString());
		return p;
	}
	internal static string HighlightText(dorrezo.Highlight* h) => Note(h).Text;
	internal static void SetHighlightText(dorrezo.Highlight* h, string s) { Note(h).Text = s ?? ""; Note(h).Modified = DateTime.Now; if (h != null) PostTexts(Notes.HighlightChanged, h->h.ToString()); }
	internal static RtfExporter* NewRtfExporter() => NativeHeap.New<RtfExporter>(new List<int>());
	internal static void RtfAdd(RtfExporter* r, dorrezo.Highlight* h) { if (h != null) NativeHeap.Of<List<int>>(r).Add(h->h); }
	/// <summary>The added notes, one paragraph each, as RTF or as plain text.</summary>
	internal static string RtfText(RtfExporter* r, bool rtf)
	{
		var notes = NativeHeap.Of<List<int>>(r).Select(id => Highlight(id)).Where(n => n != null).Select(n => n.Text.Length == 0 ? n.Passage : n.Passage.Length == 0 ? n.Text : n.Passage + Environment.NewLine + n.Text).ToList();
		if (!rtf) return string.Join(Environment.NewLine, notes);
		var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}");
		foreach (var t in notes)
		{
			foreach (char c in t) sb.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
			sb.Append(@"\par ");
		}
		return sb.Append('}').ToString();
	}
	#endregion

	#region recently viewed, recent searches, downloads
	static RecentlyViewed* sRecent;
	/// <summary>The recently viewed books (kept in the preferences).</summary>
	internal static RecentlyViewed* RecentlyViewedList()
		=> sRecent != null ? sRecent : (sRecent = NativeHeap.New<RecentlyViewed>(PrefsStore.Get("RecentlyViewed", "").Split('\n').Where(s => s.Length > 0).ToList()));
	internal static List<string> RecentlyViewedItems(RecentlyViewed* r) => NativeHeap.Of<List<string>>(r);
	/// <summary>Most recent first, at most MaxRecentlyViewed (preference, 10 by default).</summary>
	internal static void AddRecentlyViewed(RecentlyViewed* r, string path)
	{
		int max = int.TryParse(PrefsStore.Get("MaxRecentlyViewed", null), out int m) ? m : 10;
		var l = RecentlyViewedItems(r); l.Remove(path); l.Insert(0, path); if (l.Count > max) l.RemoveRange(max, l.Count - max);
		PrefsStore.Set("RecentlyViewed", string.Join("\n", l));
		EventObserver.Post(kRecentItemsChanged, null);
	}
	static RecentSearches* sSearches;
	internal static RecentSearches* RecentSearchesList() => sSearches != null ? sSearches : (sSearches = NativeHeap.New<RecentSearches>("RecentSearches"));
	internal static void RecentSearchesChanged() => EventObserver.Post(kRecentSearchesChanged, null);
	/// <summary>Queues an asset for download unless it is already queued.</summary>
	internal static void AssetDownloadAdd(JalreRioNative.AssetDownload* a, string asset) { var q = AD(a); if (!q.Queue.Contains(asset)) { q.Queue.Add(asset); PostTexts(1044, asset, ""); PostTexts(1040, "", ""); } }
	internal static List<string> AssetDownloadQueued(JalreRioNative.AssetDownload* a) => AD(a).Queue;
	#endregion
}
