using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

// Constructors and members of the highlighter, highlight, collection, sharing and bookshelf-tree
// wrappers, and of the preference, colour and tooltip wrappers, that the application calls.
namespace JalreRio.Bookshelf.Base
{
	public partial class MMarker
	{
		/// <summary>
		/// A new highlighter of the reader's own, with the next free colour.
		/// </summary>
		public unsafe MMarker() : this(Module1.MarkerRef(Module1.NewMarker("Highlighter " + (Module1.Markers().Count + 1), null, ViewLib.MarkerType.NORMAL, null)))
		{
		}

		internal unsafe int MarkerID { get { return MarkerHandle.op_MemberSelection(fMarker)->h; } }

		/// <summary>
		/// Null when there is no highlighter of the reader's own.
		/// </summary>
		public static unsafe MMarker ActiveMarker
		{
			get { int h = Module1.ActiveMarker(); return h == 0 ? null : new MMarker(Module1.MarkerRef(h)); }
		}

		public static unsafe ArrayList GetMarkers()
		{
			ArrayList list = new ArrayList();
			foreach (int h in Module1.Markers())
				list.Add(new MMarker(Module1.MarkerRef(h)));
			return list;
		}

		/// <summary>
		/// The reader's highlighters, then a group per owner of subscribed ones.
		/// </summary>
		public static unsafe MNavTreeItem GetGroupedMarkers() { return new MNavTreeItem(Module1.GroupedMarkers().Share()); }

		public MColor HighlightColor
		{
			get { byte[] c = Module1.MarkerColor(MarkerID); return new MColor(c[0], c[1], c[2]); }
			set { Module1.SetMarkerColor(MarkerID, value.R, value.G, value.B); }
		}

		/// <summary>
		/// Removes the highlighter with all its highlights.
		/// </summary>
		public void Delete() { Module1.DeleteMarker(MarkerID); }

		/// <summary>
		/// Moves every highlight to inTarget (the active highlighter when null).
		/// </summary>
		public void MigrateHighlights(MMarker inTarget)
		{
			Module1.MigrateHighlights(MarkerID, inTarget != null ? inTarget.MarkerID : Module1.ActiveMarker());
		}

		public System.Drawing.Image GetColorBox(int inSize, int inLeftMargin, int inTopMargin, bool inSelected)
		{
			return MarkerColor.GetColorBox(inSize, inSize, inLeftMargin, inTopMargin, HighlightColor, inSelected);
		}
	}

	public sealed partial class MAnnotation
	{
		unsafe int HighlightID { get { return Module1.HighlightID(HighlightHandle.op_MemberSelection(fHighlight)); } }

		MarkerStore.Note Note
		{
			get { MarkerStore.Note n = Module1.Highlight(HighlightID); if (n == null) throw new ObjectDisposedException("MAnnotation"); return n; }
		}

		public string ID { get { return HighlightID.ToString(); } }

		public string ISBN { get { return Note.ISBN; } }

		public string HighlightText { get { return Note.Passage; } }

		/// <summary>
		/// Setting it edits the note and tells the observers.
		/// </summary>
		public string NoteText
		{
			get { return Note.Text; }
			set { Module1.SetNote(HighlightID, value); }
		}

		public DateTime LastModified { get { return Note.Modified; } }

		/// <summary>
		/// Setting it moves the highlight to another highlighter.
		/// </summary>
		public unsafe MMarker Marker
		{
			get { int h = Note.Marker; return Module1.MS(h) == null ? null : new MMarker(Module1.MarkerRef(h)); }
			set { if (value != null) Module1.SetHighlightMarker(HighlightID, value.MarkerID); }
		}

		public void Delete() { Module1.DeleteHighlight(HighlightID); }

		internal static unsafe MAnnotation FromID(int inID)
		{
			dorrezo.Highlight* h = Module1.HighlightRef(inID);
			return new MAnnotation(new HighlightHandle(h));
		}

		MAnnotation(HighlightHandle inHighlight) { fHighlight = inHighlight; }
	}

	public partial class MSingleBookCollection
	{
		/// <summary>
		/// The highlights and notes of one book.
		/// </summary>
		public unsafe MSingleBookCollection(string inISBN)
		{
			fSingleBookCollection = new NativeCollectionHandle(Module1.NewCollection(inISBN));
			fObserver = new EventObserverHandle(this);
		}

		/// <summary>
		/// Keeps the highlights whose text and note hold every note term (all of them for no terms).
		/// </summary>
		public unsafe void Filter(MSearchTerms inTerms)
		{
			Module1.FilterCollection(NativeCollectionHandle.op_MemberSelection(fSingleBookCollection), inTerms == null ? null : inTerms.Note);
		}

		public unsafe ArrayList Annotations
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (int id in Module1.CollectionIDs(NativeCollectionHandle.op_MemberSelection(fSingleBookCollection)))
					list.Add(MAnnotation.FromID(id));
				return list;
			}
		}
	}

	public unsafe partial class MBookItemsManager
	{
		/// <summary>
		/// The item list of the book at inURL.
		/// </summary>
		public MBookItemsManager(string inURL)
		{
			string isbn = new MVSTILink(inURL).ISBN;
			fManager = new BookItemsHandle();
			fManager.Reset(Module1.NewBookItems(isbn.Length > 0 ? isbn : inURL));
			fObserver = new EventObserverHandle(this);
		}

		public int Count { get { return fManager.HasRef() ? Module1.BookItemCount(BookItemsHandle.op_MemberSelection(fManager)) : 0; } }

		/// <summary>
		/// The highlight of a note row; null for any other row.
		/// </summary>
		public MAnnotation GetAnnotation(uint idx)
		{
			int id = fManager.HasRef() ? Module1.BookItemHighlight(BookItemsHandle.op_MemberSelection(fManager), idx) : 0;
			return id == 0 ? null : MAnnotation.FromID(id);
		}

		/// <summary>
		/// Stays with the row across sorting and reloading: "h" and the highlight, else "e" and the element.
		/// </summary>
		public string GetUniqueIDForRow(uint idx)
		{
			if (idx >= Count)
				return string.Empty;
			int id = Module1.BookItemHighlight(BookItemsHandle.op_MemberSelection(fManager), idx);
			return id != 0 ? "h" + id : "e" + GetElementID(idx);
		}

		public int FindRowWithUniqueID(string inID)
		{
			for (uint i = 0; i < Count; i++)
				if (GetUniqueIDForRow(i) == inID)
					return (int)i;
			return -1;
		}

		/// <summary>
		/// Shows only the highlights of the highlighters listed: IDs, MMarkers or their categories (all for none); other categories are ignored.
		/// </summary>
		public void FilterHighlights(ArrayList inMarkerIDs)
		{
			if (fManager.HasRef())
				Module1.ShowMarkers(BookItemsHandle.op_MemberSelection(fManager), (inMarkerIDs ?? new ArrayList()).Cast<object>()
					.Select(o => o is MMarker ? ((MMarker)o).ID : o is MNavTreeItem item ? (item.Marker != null ? item.Marker.ID : null) : Convert.ToString(o)).Where(id => id != null));
		}

		/// <summary>
		/// Adds the search hits as rows and marks the notes that match the note terms.
		/// </summary>
		public void SetSearchResults(MSearchTerms inTerms, MSearchResults inResults)
		{
			if (!fManager.HasRef())
				return;
			LormeFen.SearchResults* r = inResults == null ? null : inResults.SearchResultsRef();
			List<int> hits = r == null ? null : NativeHeap.Get(r->fSearchResults.h) as List<int>;
			Module1.SetBookHits(BookItemsHandle.op_MemberSelection(fManager), hits ?? new List<int>(), inTerms == null ? null : inTerms.Note);
		}

		public string StatusText
		{
			get
			{
				int notes = fManager.HasRef() ? Module1.BookItemNotes(BookItemsHandle.op_MemberSelection(fManager)) : 0, highlights = 0;
				for (uint i = 0; i < Count; i++)
					if (Module1.BookItemHighlight(BookItemsHandle.op_MemberSelection(fManager), i) != 0)
						highlights++;
				return string.Format("{0} highlights, {1} notes", highlights, notes);
			}
		}
	}

	public partial class MMarkerDatabase
	{
		public void AddFriend(MFriend inFriend) { Module1.AddFriend(inFriend.Name, inFriend.Email); }

		public void DeleteFriendEmail(string inEmail) { Module1.DeleteFriend(inEmail); }

		/// <summary>
		/// MFriend items, in the order they were added.
		/// </summary>
		public ArrayList GetFriends()
		{
			ArrayList list = new ArrayList();
			foreach (string[] f in Module1.FriendList())
				list.Add(new MFriend(f[0], f[1], f[2].Length > 0));
			return list;
		}

		/// <summary>
		/// Publishes a highlighter of the reader's own; WebServiceReady or WebServiceFailed follows.
		/// </summary>
		public void PublishHighlights(MMarker inMarker) { Module1.PublishMarker(inMarker.MarkerID); }

		/// <summary>
		/// Brings a subscribed highlighter up to date with its publisher's.
		/// </summary>
		public void SyncHighlights(MMarker inMarker) { Module1.SyncMarker(inMarker.MarkerID); }

		/// <summary>
		/// Subscribes to the highlighters shared under inEmail; SubscribeSuccess or SubscribeFailed follows.
		/// </summary>
		public void SubscribeWithEmail(string inEmail) { Module1.Subscribe(inEmail); }
	}

	public unsafe partial class MAutocompleteJob
	{
		private readonly string fURL;

		public MAutocompleteJob(string inURL)
		{
			fURL = inURL ?? string.Empty;
			fAssetID = MAssetManager.Instance.GetAssetID(fURL);
			AutocompleteJob* job = (AutocompleteJob*)NativeHeap.Alloc(sizeof(AutocompleteJob));
			job->__Instance = NativeHeap.New<JalreRioNative.SearchAutocompleteJob>(new JalreRioNative.SearchAutocompleteJob.S());
			fJob = new AutocompleteJobRef(job);
		}

		/// <summary>
		/// Clears the last suggestions, then sends the book's words that complete the last term.
		/// </summary>
		public void StartJobWithTerms(string inTerms)
		{
			if (!fJob.HasRef())
				return;
			JalreRioNative.SearchAutocompleteJob* inst = fJob.Get()->__Instance;
			NativeHeap.Of<JalreRioNative.SearchAutocompleteJob.S>(inst).Canceled = false;
			ClearAutocompleteResults(this, EventArgs.Empty);
			foreach (string word in Module1.Autocomplete(fURL, inTerms))
				if (!NativeHeap.Of<JalreRioNative.SearchAutocompleteJob.S>(inst).Canceled)
					OnAddAutocompleteResult(inst, word);
		}
	}

	public unsafe partial class MBookListManager
	{
		private ArrayList fResults = new ArrayList();

		public MBookListManager()
		{
			fManager = new BookListManagerRef((BookListManager*)NativeHeap.Alloc(sizeof(BookListManager)));
			Categories = new ArrayList();
		}

		/// <summary>
		/// The collections searched: category IDs or their MNavTreeItems (every collection when empty).
		/// </summary>
		public ArrayList Categories { get; set; }

		/// <summary>
		/// The books of the categories found by the last BuildResults.
		/// </summary>
		public ArrayList BookList()
		{
			fResults = new ArrayList();
			IEnumerable<int> cats = (Categories ?? new ArrayList()).Cast<object>().Select(o => o is MNavTreeItem ? ((MNavTreeItem)o).CategoryID : Convert.ToInt32(o));
			foreach (NavNode n in Module1.BookList(cats, fManager.HasRef() ? BookListManagerRef.op_MemberSelection(fManager) : null))
				fResults.Add(new MNavTreeItem(n.Share()));
			return fResults;
		}
	}

	public partial class MBookshelfBrowse
	{
		/// <summary>
		/// The sources, with the drives' categories as they are now, less those hidden in the preferences (collection_visibility.&lt;title&gt; 0),
		/// and the highlighters between separators before the Bookshelf.
		/// </summary>
		public unsafe MNavTreeItem SourceItems()
		{
			NavNode root = new NavNode("root", string.Empty);
			foreach (NavNode n in Module1.ListDrives().Children)
			{
				if (n.NodeKind == "bookshelf")
				{
					root.Children.Add(new NavNode("separator", string.Empty));
					root.Children.AddRange(Module1.GroupedMarkers().Children);
					root.Children.Add(new NavNode("separator", string.Empty));
				}
				if (MViewerPrefs.Instance.GetIntValue("collection_visibility." + n.Title, 1) == 1)
					root.Children.Add(n);
			}
			return new MNavTreeItem(root.Share());
		}

		/// <summary>
		/// The fixed categories, which the reader may hide from the collections pane.
		/// </summary>
		public unsafe MNavTreeItem HidableSourceItems()
		{
			NavNode root = new NavNode("root", string.Empty);
			foreach (NavNode n in Module1.SourceTree().Children)
				if (n.NodeKind != "bookshelf" && n.Folder.Length == 0)
					root.Children.Add(n);
			return new MNavTreeItem(root.Share());
		}
	}

	public partial class MNavTreeItem
	{
		internal unsafe MNavTreeItem(boost.SharedHandle* inItem)
		{
			fItem = new BoostHandle(inItem);
			if (Node.Marker != 0)
				fMarker = new MMarker(Module1.MarkerRef(Node.Marker));
		}

		/// <summary>
		/// The tree item of one highlighter.
		/// </summary>
		public unsafe MNavTreeItem(MMarker inMarker)
			: this(Module1.MarkerNode(inMarker.MarkerID).Share())
		{
		}

		public static unsafe MNavTreeItem CreateSeparator() { return new MNavTreeItem(new NavNode("separator", string.Empty).Share()); }

		unsafe NavNode Node { get { NavNode n = NavNode.Of(fItem.GetRef()); if (n == null) throw new ObjectDisposedException("MNavTreeItem"); return n; } }

		public unsafe ArrayList Items
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (NavNode c in Node.Children)
					list.Add(new MNavTreeItem(c.Share()));
				return list;
			}
		}

		public string URL { get { return Node.URL; } }
		public string BaseURL { get { return new MVSTILink(Node.URL).BaseURL; } }
		public string Author { get { return Node.Author; } }
		public string FolderPath { get { return Node.Folder; } }
		public int CategoryID { get { return Node.Category; } }
		public int ElementID { get { return Node.ElementID; } }
		public NavTreeIcon IconType { get { return (NavTreeIcon)Node.Icon; } }
		public string SummaryText { get { return Node.Children.Count > 0 ? string.Format("{0} items", Node.Children.Count) : Node.Author; } }
		public bool HasChildren { get { return Node.Children.Count > 0; } }
		public MSearchTerms SearchTerms { get; set; }
		public MSearchResults SearchResults { get; set; }

		bool Is(string inKind) { return Node.NodeKind == inKind; }
		public bool IsSeparator { get { return Is("separator"); } }
		public bool IsMarkerItem { get { return Is("marker"); } }
		public bool IsMarkerGroupCategory { get { return Is("markergroup"); } }
		public bool IsBookshelfCollection { get { return Is("collection") || Is("bookshelf"); } }
		public bool IsBookshelfCategory { get { return Is("bookshelf"); } }
		public bool IsLibraryCollection { get { return Is("library"); } }
		public bool IsDownloadsCategory { get { return Is("downloads"); } }
		public bool IsWelcomeCategory { get { return Is("welcome"); } }
		public bool IsWelcomeCollection { get { return Is("welcome"); } }
		public bool IsReferenceCategory { get { return Is("reference"); } }
		public bool IsBooksWithNotesCategory { get { return Is("bookswithnotes"); } }
		public bool IsOpticalDriveCategory { get { return Is("optical"); } }
		public bool IsRemovableDiskCategory { get { return Is("removable"); } }

		/// <summary>
		/// A new, empty collection inside this one (in the Bookshelf when this is the top of the tree); the collections are kept in the preferences.
		/// </summary>
		public unsafe MNavTreeItem AddCollection()
		{
			NavNode c = (Node.NodeKind == "root" ? Module1.SourceTree().Children.First(n => n.NodeKind == "bookshelf") : Node).Add(new NavNode("collection", "New Collection", (int)NavTreeIcon.BookshelfIcon));
			Module1.SaveCollections();
			return new MNavTreeItem(c.Share());
		}

		/// <summary>
		/// Adds a book once; false when it is already in the collection.
		/// </summary>
		public bool AddItem(string inURL, string inTitle, string inAuthor)
		{
			if (!IsBookshelfCollection || Node.Children.Any(c => c.URL == inURL))
				return false;
			Node.Add(new NavNode("book", inTitle, (int)NavTreeIcon.BookIcon) { URL = inURL ?? string.Empty, Author = inAuthor ?? string.Empty });
			Module1.SaveCollections();
			return true;
		}

		public void RemoveCollection() { Node.Children.Clear(); }

		public void DeleteChild(MNavTreeItem inChild)
		{
			Node.Children.Remove(inChild.Node);
			Module1.SaveCollections();
		}

		public void RenameCollection(string inTitle)
		{
			Node.Title = inTitle ?? string.Empty;
			if (Node.Marker != 0)
				Module1.SetMarkerLabel(Node.Marker, inTitle);
			Module1.SaveCollections();
		}

		/// <summary>
		/// The category IDs from the top of the tree down to inCategoryID; empty when it is not found.
		/// </summary>
		public ArrayList PathToCategoryID(int inCategoryID)
		{
			ArrayList path = new ArrayList();
			Func<NavNode, bool> find = null;
			find = n =>
			{
				if (n.Category == inCategoryID || n.Children.Any(c => find(c)))
				{
					path.Insert(0, n.Category);
					return true;
				}
				return false;
			};
			foreach (NavNode c in Node.Children)
				if (find(c))
					break;
			return path;
		}
	}

	public partial class MViewerPrefs
	{
		/// <summary>
		/// A book's place is kept as "section,item" (its element IDs).
		/// </summary>
		public void SetValue(string inKey, MDashBookmark inValue)
		{
			if (inValue != null && inValue.IsValid())
				SetValue(inKey, inValue.SectionElementID + "," + inValue.ItemElementID);
		}

		/// <summary>
		/// A PDF place is kept as "page,x,y".
		/// </summary>
		public void SetValue(string inKey, MPDFLocation inValue)
		{
			if (inValue != null && !inValue.IsEmpty())
				SetValue(inKey, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", inValue.Page, inValue.PositionX, inValue.PositionY));
		}

		private string[] GetParts(string inKey, int inCount)
		{
			string[] parts = (GetStringValue(inKey, null) ?? string.Empty).Split(',');
			return parts.Length == inCount ? parts : null;
		}

		/// <summary>
		/// An empty bookmark (not valid) when none is stored.
		/// </summary>
		public unsafe MDashBookmark GetDashBookmark(string inKey)
		{
			string[] p = GetParts(inKey, 2);
			int section, item;
			if (p == null || !int.TryParse(p[0], out section) || !int.TryParse(p[1], out item))
				return new MDashBookmark(null);
			JalreRioNative.DashBookmark* b = Module1.NewBookmark(section, item);
			try { return new MDashBookmark(b); } finally { NativeHeap.Free(b); }
		}

		/// <summary>
		/// Null when no PDF place is stored.
		/// </summary>
		public MPDFLocation GetPDFBookmark(string inKey)
		{
			string[] p = GetParts(inKey, 3);
			int page;
			float x, y;
			if (p == null || !int.TryParse(p[0], out page) || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return null;
			MPDFLocation l = MPDFLocation.ForPage(page);
			l.PositionX = x;
			l.PositionY = y;
			return l;
		}
	}

	public sealed partial class MColor
	{
		/// <summary>
		/// Sets a colour the book views draw with; a change tells the PreferencesObserver.
		/// </summary>
		static void SetViewColor(string inKey, MColor inColor) { Module1.SetViewColor(inKey, inColor.R, inColor.G, inColor.B); }

		public static void SetBookTextColor(MColor inColor) { SetViewColor("BookTextColor", inColor); }
		public static void SetBookBackColor(MColor inColor) { SetViewColor("BookBackgroundColor", inColor); }
		public static void SetLinkTextColor(MColor inColor) { SetViewColor("LinkTextColor", inColor); }
		public static void SetFigureBackColor(MColor inColor) { SetViewColor("FigureBackColor", inColor); }
		public static void SetFigureBorderColor(MColor inColor) { SetViewColor("FigureBorderColor", inColor); }
		public static void SetBlockBackColor(MColor inColor) { SetViewColor("BlockBackColor", inColor); }
		public static void SetBlockBorderColor(MColor inColor) { SetViewColor("BlockBorderColor", inColor); }
		public static void SetBoxBackColor(MColor inColor) { SetViewColor("BoxBackColor", inColor); }
		public static void SetBoxBorderColor(MColor inColor) { SetViewColor("BoxBorderColor", inColor); }
	}

	public partial class MMarker
	{
		public System.Drawing.Image GetColorBox(int inWidth, int inHeight, int inLeftMargin, int inTopMargin)
		{
			return MarkerColor.GetColorBox(inWidth, inHeight, inLeftMargin, inTopMargin, HighlightColor, false);
		}
	}

	public partial class MToolTip
	{
		internal unsafe MToolTip(ToolTip_Info* inInfo) { fInfo = new ToolTipInfoHandle(inInfo); }
	}

	public partial class MNavTreeItem
	{
		/// <summary>
		/// The item's tip, for showing within inBounds; UpdateLayout sizes it.
		/// </summary>
		public unsafe MToolTip CreateToolTip(System.Drawing.Rectangle inBounds) { return new MToolTip(Module1.NavToolTip(Node)); }
	}

	public unsafe partial class MBookListManager
	{
		private MSearchTerms fSearchTerms;

		/// <summary>
		/// BookList keeps the books whose title or author, text or highlights' notes hold the title/author, content or note terms.
		/// </summary>
		public MSearchTerms SearchTerms
		{
			get { return fSearchTerms; }
			set
			{
				fSearchTerms = value;
				if (fManager.HasRef())
					Module1.SetBookListTerms(BookListManagerRef.op_MemberSelection(fManager), value == null ? null : value.TitleAuthor, value == null ? null : value.Content, value == null ? null : value.Note);
			}
		}
	}
}
