// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// its structs. Objects hold an int handle @0 into NativeHeap; shared pointers are {int object @0, int count @4}.
global using VBKPictureBook = JalreRioNative.VBKPictureBook;
global using ManagedBlock28 = std.ManagedBlock28;
global using NativeBook = boost.NativeBook;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace boost.detail
{
	internal struct shared_count { internal int h; }
	internal struct weak_count { internal int h; }
}
namespace boost
{
	/// <summary>shared_ptr&lt;LormeFen&gt;.</summary>
	internal unsafe struct NativeBook { internal int px, pn; internal LormeFen* Get() => (LormeFen*)NativeHeap.Target(px); }
	internal struct NativeSharedPointer { internal int px, pn; }
	internal struct NativeWeakPointer { internal int px, pn; }
	internal struct NativeToolTipInfo { internal int px, pn; }
	internal struct SharedRef { internal int px, pn; }
	internal struct NativeObject { internal int h; }
	internal struct NativeWindowInfo { internal int px, pn; }
	internal struct NativeMovie { internal int h; }
	internal struct NativeMovieLoader { internal int h; internal sealed class S { internal string Path; internal bool Encrypted; } }
	/// <summary>shared_ptr to a bookshelf item (an asset).</summary>
	internal unsafe struct SharedHandle
	{
		internal int px, pn;
		internal class S { internal int MetaAssetID, CollectionsAssetID; internal string Title = "", Author = "", Kind = ""; }
		S Item => NativeHeap.State<S>(NativeHeap.Target(px)) ?? new S();
		/// <summary>A new shared_ptr to a bookshelf item.</summary>
		internal static SharedHandle* New(int metaAssetID, int collectionsAssetID, string title, string author, string kind)
			=> NativeHeap.NewShared<SharedHandle>(NativeHeap.New<NativeObject>(new S { MetaAssetID = metaAssetID, CollectionsAssetID = collectionsAssetID, Title = title ?? "", Author = author ?? "", Kind = kind ?? "" }));
		internal int GetMetaAssetID() => Item.MetaAssetID;
		internal int GetCollectionsAssetID() => Item.CollectionsAssetID;
		internal string GetTitle() => Item.Title;
		internal int CompareByTitle2(SharedHandle* o) => string.Compare(Item.Title, o->Item.Title, StringComparison.CurrentCultureIgnoreCase);
		internal int CompareByAuthor(SharedHandle* o) => string.Compare(Item.Author, o->Item.Author, StringComparison.CurrentCultureIgnoreCase);
		internal int CompareByKind(SharedHandle* o) => string.Compare(Item.Kind, o->Item.Kind, StringComparison.CurrentCultureIgnoreCase);
	}
}
namespace dorrezo
{
	internal struct Highlight { internal int h; }
	internal struct PDFView { internal int h; }
	[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct OPDFLocation { internal int h, page; internal float x, y; }
	internal struct OTextRange { internal int start, end; }
	internal unsafe struct Marker
	{
		internal int h;
		S M => NativeHeap.Of<S>(ref h);
		internal sealed class S
		{
			internal ViewLib.MarkerType Type; internal bool Visible = true, FriendsOnly; internal int Rating;
			internal string ID = Guid.NewGuid().ToString("N"), Label = "", Owner = Environment.UserName;
		}
		/// <summary>Tells the observers that this marker changed (note 1030).</summary>
		void Changed() { fixed (Marker* p = &this) EventObserver.Post(JalreRio.Bookshelf.Base.Notes.MarkerChanged, p); }
		internal void Share() { M.Type = ViewLib.MarkerType.SHARED; Changed(); }
		internal void Unshare() { M.Type = ViewLib.MarkerType.NORMAL; Changed(); }
		internal void Unsubscribe() { if (M.Type == ViewLib.MarkerType.SUBSCRIBED) { M.Type = ViewLib.MarkerType.OLD_IMPORT; Changed(); } }
		internal uint GetHighlightCount() => (uint)MarkerStore.HighlightsOf(h).Count;
		internal bool IsActive() => Module1.ActiveMarker() == h;
		internal void Activate() => Module1.SetActiveMarker(h);
		internal bool IsVisible() => M.Visible;
		internal bool IsFriendsOnly() => M.FriendsOnly;
		internal void SetFriendsOnly(bool v) { M.FriendsOnly = v; Changed(); }
		internal int GetRating() => M.Rating;
		internal void SetRating(int v) { M.Rating = Math.Max(0, Math.Min(5, v)); Changed(); }
		internal string GetID() => M.ID;
		internal string GetLabel() => M.Label;
		internal string GetOwner() => M.Owner;
		internal new ViewLib.MarkerType GetType() => M.Type;
	}
	internal struct ToolTip_Info { internal int px, pn; }
}
namespace ViewLib { internal enum MarkerType { NORMAL, SHARED, OLD_IMPORT, SUBSCRIBED } }
namespace JalreRioNative
{
	internal enum eNotesSort { eByLastModified, eByBookOrder, eByMarker, eByNote, eByPage }
	internal struct Highlight { internal int h; }
	internal struct MarkersDatabase { internal int h; }
	internal struct SharingPrefs { internal int h; }
	internal struct AssetDownload { internal int h; }
	internal struct SearchAutocompleteJob { internal int h; internal sealed class S { internal bool Canceled; } }
	[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct ustring16 { internal int h; }
	/// <summary>A place in a book: section element @+28, item element @+32, XML bookmark shared_ptr @+40.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 48)]
	internal struct DashBookmark { [FieldOffset(0)] internal int h; [FieldOffset(28)] internal int SectionElementID; [FieldOffset(32)] internal int ItemElementID; [FieldOffset(40)] internal NativeBoostHandle XMLBookmark; }
	internal struct VBKPictureBook { internal int h; internal struct SearchResults { internal int h; } }
}
namespace std
{
	internal struct NativeHitList { internal int h; }
	internal struct SearchBucket { internal int h; }
	/// <summary>A native string, as held in a 28-byte string block; DestroyString frees it.</summary>
	internal struct NativeString { }
	/// <summary>Conflict list: int ids in an unmanaged array.</summary>
	public struct ConflictList { internal int h; }
}
namespace JalreRio.Bookshelf.Base
{
	/// <summary>shared_ptr&lt;LormeFen&gt; of an open book.</summary>
	internal unsafe struct DashLormeFen_Info { internal int px, pn; internal LormeFen* Get() => (LormeFen*)NativeHeap.Target(px); }
}

internal struct NativeBoostHandle { internal int px, pn; }
internal struct VBKFileInfo { internal int h; }
internal struct SharedObject { internal int px, pn; }
internal struct ToolTip_Info { internal int px, pn; }
internal struct TableOfContents { internal int h; }
internal struct VSTILink { internal int h; }
/// <summary>A figure of a book; A holds its element's attributes (image, movie, caption, markup).</summary>
internal struct Figure { internal int h; internal sealed class S { internal int ID, ElementID, Section; internal string Title = ""; internal LormeFen.S Book; internal Dictionary<string, string> A = new Dictionary<string, string>(); } }
internal struct XMLElement { internal int h; }
/// <summary>A context menu item: its state holds the command it runs; weak pointers to it hold its state handle.</summary>
internal struct NativeMenuItem { internal int h; internal sealed class S { internal Action Run; } }
internal struct OColor { internal byte r, g, b, a; }
internal struct Collection { internal int h; }
internal struct ViewerPrefs { internal int h; }
internal struct RecentSearches { internal int h; }
internal struct NativeRequestHandle { internal int px, pn; }
internal struct HttpRequest { internal int h; }
internal enum SortDirection { Ascending, Descending }
internal enum SearchKind { Bookshelf, Dictionary, Book, Browser }
internal unsafe struct RecentlyViewed
{
	internal int h;
	internal ItemList* GetItems() { fixed (RecentlyViewed* p = &this) return (ItemList*)p; }
	/// <summary>The recently viewed list (the same block, seen as its item vector).</summary>
	internal struct ItemList { internal int h; internal uint size() => (uint)((NativeHeap.Get(h) as List<string>)?.Count ?? 0); }
}
internal struct BookshelfManager
{
	static readonly object sLock = new object();
	internal static string PreviewSource;
	internal static BookshelfManager instance() => default;
	internal void ClearPreviewSource() { lock (sLock) PreviewSource = null; }
}
