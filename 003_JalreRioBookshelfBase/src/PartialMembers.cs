/*
 * Supplies members of partial wrapper classes that sit over native engine objects reached through
 * the handle classes and Module1 calls. Most getters check HasRef, IsValid or HasBookRef first and
 * return an empty string, -1 or an empty result instead of touching a missing native object.
 * MLormeFen.GetBook keeps a static cache of weak references keyed by URL and opens the book file
 * only on a miss. MViewerPrefs stores every typed preference as a string through GetPrefString and
 * SetPrefString, parsing on each read and falling back to the given default when the text does not
 * parse. Outline children and recent-search lists are built from native counts and index
 * accessors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

// Members of the partial wrapper classes that their other halves call but do not declare.
namespace JalreRio.Bookshelf.Base
{
	public partial class MPDFLocation
	{
		/// <summary>
		/// Reading order: page, then top to bottom, then left to right; anything after null.
		/// </summary>
		public int CompareTo(object obj)
		{
			// A null or non-MPDFLocation argument returns 1, so this instance sorts after it.
			MPDFLocation other = obj as MPDFLocation;
			if (other == null)
				return 1;
			// Example: two locations on page 3 with Y of 100 and 200 compare as -1 before X is
			// looked at.
			int result = Page.CompareTo(other.Page);
			if (result == 0)
				result = PositionY.CompareTo(other.PositionY);
			return result != 0 ? result : PositionX.CompareTo(other.PositionX);
		}
	}
}

namespace JalreRio.Bookshelf.Base
{
	public sealed partial class MAnnotation
	{
		/// <summary>
		/// Keeps its own copy of the engine's highlight.
		/// </summary>
		internal unsafe MAnnotation(JalreRioNative.Highlight* inHighlight)
		{
			// A null highlight leaves the handle empty, so HighlightRef later returns null and
			// GetHighlightText returns an empty string.
			fHighlight = new HighlightHandle(inHighlight == null ? null : Module1.CopyHighlight((dorrezo.Highlight*)inHighlight));
		}

		internal unsafe dorrezo.Highlight* HighlightRef() { return fHighlight.Get(); }

		/// <summary>
		/// The highlighted text and its note as laid out in a cell of the given size.
		/// </summary>
		public unsafe string GetHighlightText(int inWidth, int inHeight, MSearchTerms inTerms)
		{
			return fHighlight.HasRef() ? Module1.HighlightText(fHighlight.Get()) : string.Empty;
		}
	}

	public partial class MToolTip
	{
		/// <summary>
		/// Lays the tip out at inDesiredWidth; the height is capped at inMaxHeight.
		/// </summary>
		public unsafe System.Drawing.Size UpdateLayout(int inDesiredWidth, System.Drawing.Point inLocation, int inMaxHeight)
		{
			if (!IsValid())
				return System.Drawing.Size.Empty;
			// Example: desired width 200, native height 500 and cap 300 give a size of 200 by 300.
			return new System.Drawing.Size(inDesiredWidth, Math.Min(inMaxHeight, Module1.ToolTipHeight(ToolTipInfoHandle.op_MemberSelection(fInfo), inDesiredWidth)));
		}

		public unsafe string GetText()
		{
			return IsValid() ? Module1.ToolTipText(ToolTipInfoHandle.op_MemberSelection(fInfo)) : string.Empty;
		}
	}

	public partial class MarkerColor
	{
		/// <summary>
		/// A swatch of inColor inside the margins, framed in black when selected, else in gray.
		/// </summary>
		public static System.Drawing.Image GetColorBox(int width, int height, int left_margin, int top_margin, MColor inColor, bool selected)
		{
			// Clamped to at least 1 by 1, since a Bitmap throws on a zero width or height.
			System.Drawing.Bitmap box = new System.Drawing.Bitmap(Math.Max(width, 1), Math.Max(height, 1));
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(box))
			{
				// The minus 1 keeps DrawRectangle's outline, which covers width plus 1 pixels,
				// inside the image. Example: width 20 and margin 2 give x 2 and width 15, so the
				// frame spans pixels 2 to 17 and leaves 2 pixels on the right. Margins larger than
				// half the size clamp to an empty rectangle.
				System.Drawing.Rectangle r = new System.Drawing.Rectangle(left_margin, top_margin, Math.Max(width - 2 * left_margin - 1, 0), Math.Max(height - 2 * top_margin - 1, 0));
				using (System.Drawing.SolidBrush fill = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(inColor.R, inColor.G, inColor.B)))
					g.FillRectangle(fill, r);
				// Pens.Black and Pens.Gray are shared system pens, so they are not put in a using
				// block.
				g.DrawRectangle(selected ? System.Drawing.Pens.Black : System.Drawing.Pens.Gray, r);
			}
			// The caller owns the returned bitmap and must dispose it.
			return box;
		}
	}

	public partial class MAnnotationToRTF
	{
		public unsafe MAnnotationToRTF()
		{
			fToRTF = new NativeRtfHandle(Module1.NewRtfExporter());
		}

		public unsafe void AddAnnotation(MAnnotation inAnnotation)
		{
			// Throws ObjectDisposedException once the exporter handle has been emptied; the
			// annotation's native highlight goes to the exporter, which accumulates them for
			// GetRTF and GetPlainText.
			Module1.RtfAdd(NativeRtfHandle.op_MemberSelection(fToRTF), inAnnotation.HighlightRef());
		}

		/// <summary>
		/// The flag picks the output form: true here for RTF, false in GetPlainText.
		/// </summary>
		public unsafe string GetRTF() { return Module1.RtfText(NativeRtfHandle.op_MemberSelection(fToRTF), true); }

		public unsafe string GetPlainText() { return Module1.RtfText(NativeRtfHandle.op_MemberSelection(fToRTF), false); }

		/// <summary>
		/// The annotations as RTF and as plain text, for the clipboard.
		/// </summary>
		public System.Windows.Forms.DataObject GetDataObject()
		{
			System.Windows.Forms.DataObject data = new System.Windows.Forms.DataObject();
			// Both formats go on one DataObject so a paste target can take whichever it supports.
			data.SetData(System.Windows.Forms.DataFormats.Rtf, GetRTF());
			data.SetData(System.Windows.Forms.DataFormats.UnicodeText, GetPlainText());
			return data;
		}
	}

	public partial class MLormeFen
	{
		private string fURL;

		internal unsafe MLormeFen(boost.NativeBook* inBook)
		{
			fInfo = new BookInfoHandle(Module1.NewBookInfo(inBook));
			// Whether the book has page numbers is read once here and not refreshed afterwards.
			fHasPageNumbers = Module1.BookHasPages(LormeFenRef());
		}

		/// <summary>
		/// The open book for a URL (or file path): the cached one while it is alive, else the book
		/// file is opened. Throws FileNotFoundException when the file cannot be opened.
		/// </summary>
		public static unsafe MLormeFen GetBook(string inURL)
		{
			if (fNameBookMap == null)
				fNameBookMap = new Hashtable();
			// Weak references let unused books be collected. A collected target, or a book whose
			// native reference has gone, falls through to reopening the file.
			WeakReference cached = fNameBookMap[inURL] as WeakReference;
			MLormeFen book = cached == null ? null : cached.Target as MLormeFen;
			if (book != null && book.HasBookRef)
				return book;
			// When the asset manager knows no file for the URL, the URL itself is used as the
			// path.
			MOFileRef file = MAssetManager.Instance.GetFileReference(inURL);
			boost.NativeBook* shared = Module1.OpenBookFile(file != null ? file.FullPath : inURL);
			try
			{
				book = OpenBook(shared);
			}
			finally
			{
				// Frees the shared-pointer holder the way NativeSharedHandle.Free does: the count
				// 4 bytes in first, then the holder. Being in finally, this also runs when
				// OpenBook throws.
				Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)shared + 4));
				Module1.delete(shared);
			}
			// Stored so URL returns the string that was asked for rather than one rebuilt from the
			// book path.
			book.fURL = inURL;
			// Overwrites any stale entry for the same URL.
			fNameBookMap[inURL] = new WeakReference(book, false);
			return book;
		}

		public unsafe string URL
		{
			// Without a stored URL it is rebuilt from the book file name; for example, a path
			// ending in abc.vbk gives "vbk:abc".
			get { return fURL ?? (HasBookRef ? "vbk:" + Path.GetFileNameWithoutExtension(Module1.BookPath(LormeFenRef())) : string.Empty); }
		}

		public string ISBN { get { return new MVSTILink(URL).ISBN; } }

		public string Title { get { return MAssetManager.Instance.GetTitle(URL); } }

		private void Cleanup()
		{
			fInfo.Reset();
		}

		/// <summary>
		/// -1 when the book has no element with that id.
		/// </summary>
		unsafe public int GetElementIDForID(string inID)
		{
			return HasBookRef ? Module1.ElementIDForID(LormeFenRef(), inID) : -1;
		}

		unsafe public SectionInfo GetSectionForOutline(string inOutline)
		{
			// -1 when there is no book or the outline is not found, and an empty SectionInfo is
			// returned then.
			int elementID = HasBookRef ? Module1.ElementIDForOutline(LormeFenRef(), inOutline) : -1;
			return elementID >= 0 ? GetSectionForElementID(elementID) : new SectionInfo();
		}

		unsafe public SectionInfo GetSectionForPage(string inPage)
		{
			int elementID = HasBookRef ? Module1.ElementIDForPage(LormeFenRef(), inPage) : -1;
			return elementID >= 0 ? GetSectionForElementID(elementID) : new SectionInfo();
		}

		/// <summary>
		/// The section holding the annotation; AnnotationFound is false when it is not in this book.
		/// </summary>
		unsafe public SectionInfo GetSectionForAnnotation(MAnnotation inAnnotation)
		{
			// Takes the element id from the annotation's highlight and does not check HasBookRef.
			int elementID = Module1.HighlightElementID(inAnnotation.HighlightRef());
			SectionInfo si = elementID >= 0 ? GetSectionForElementID(elementID) : new SectionInfo();
			si.Annotation = inAnnotation;
			si.AnnotationFound = elementID >= 0;
			return si;
		}
	}

	public partial class MVBKPictureBook
	{
		private string fURL;

		public unsafe MVBKPictureBook(string inURL)
		{
			fURL = inURL;
			MOFileRef file = MAssetManager.Instance.GetFileReference(inURL);
			fBook = new SharedPtrHandle(Module1.OpenPictureBook(file != null ? file.FullPath : inURL));
		}

		private void Cleanup()
		{
			fBook.Reset();
		}

		public string URL { get { return fURL; } }

		public string ISBN { get { return new MVSTILink(fURL).ISBN; } }

		public string Title { get { return MAssetManager.Instance.GetTitle(fURL); } }
	}

	public partial class MNavTreeItem
	{
		/// <summary>
		/// GetRef throws ObjectDisposedException if the item handle is empty.
		/// </summary>
		public unsafe string Title { get { return fItem.GetRef()->GetTitle(); } }
	}

	public partial class MPDFOutlineNode
	{
		private bool fChildrenLoaded;

		internal unsafe MPDFOutlineNode(boost.NativeObject* inNode, string inBaseURL)
		{
			fNode = new NativeResource(inNode);
			fChildren = new List<MPDFOutlineNode>();
			fBaseURL = inBaseURL;
		}

		private unsafe void InitChildList()
		{
			// Children are loaded once. With a null node the flag stays unset, so a later call
			// tries again.
			if (fChildrenLoaded || fNode.Get() == null)
				return;
			// The flag is set before the loop, so a second call never adds the children twice.
			fChildrenLoaded = true;
			int count = Module1.OutlineChildCount(fNode.Get());
			for (int i = 0; i < count; i++)
				fChildren.Add(new MPDFOutlineNode(Module1.OutlineChild(fNode.Get(), i), fBaseURL));
		}
	}

	public partial class MQTWindow
	{
		private unsafe void ResizeQTView()
		{
			Module1.ResizeMovieView(WindowInfoHandle.op_MemberSelection(fInfo), FullMovieWidth, FullMovieHeight);
		}
	}

	public partial class MViewerPrefs
	{
		/// <summary>
		/// The typed getters and ValueExists pass null as the default, so a null result here means
		/// the key is absent.
		/// </summary>
		unsafe public string GetStringValue(string inKey, string inDefault) { return Module1.GetPrefString(fPrefs, inKey, inDefault); }

		public int GetIntValue(string inKey, int inDefault)
		{
			int value;
			// Example: "12" reads as 12, while "abc" or a missing key gives inDefault.
			return int.TryParse(GetStringValue(inKey, null), out value) ? value : inDefault;
		}

		public bool GetBooleanValue(string inKey, bool inDefault)
		{
			bool value;
			// The setters write bool.ToString(), "True" or "False", which bool.TryParse reads back
			// regardless of case.
			return bool.TryParse(GetStringValue(inKey, null), out value) ? value : inDefault;
		}

		public bool ValueExists(string inKey) { return GetStringValue(inKey, null) != null; }

		unsafe public void SetValue(string inKey, string inValue) { Module1.SetPrefString(fPrefs, inKey, inValue); }
		public void SetValue(string inKey, int inValue) { SetValue(inKey, inValue.ToString()); }
		public void SetValue(string inKey, bool inValue) { SetValue(inKey, inValue.ToString()); }

		/// <summary>
		/// Each property below names its key and its default when the stored value is missing or
		/// does not parse.
		/// </summary>
		public bool RememberMe { get { return GetBooleanValue("RememberMe", false); } set { SetValue("RememberMe", value); } }
		public bool Logging { get { return GetBooleanValue("Logging", false); } set { SetValue("Logging", value); } }
		public bool AutoBookmark { get { return GetBooleanValue("AutoBookmark", true); } set { SetValue("AutoBookmark", value); } }
		public bool ShowCaret { get { return GetBooleanValue("ShowCaret", false); } set { SetValue("ShowCaret", value); } }
		public bool SoftwareRendering { get { return GetBooleanValue("SoftwareRendering", false); } set { SetValue("SoftwareRendering", value); } }
		public bool DownloadNotifications { get { return GetBooleanValue("DownloadNotifications", true); } set { SetValue("DownloadNotifications", value); } }
		public bool IncludeBibliographicInfo { get { return GetBooleanValue("IncludeBibliographicInfo", true); } set { SetValue("IncludeBibliographicInfo", value); } }
		public bool OverrideLanguage { get { return GetBooleanValue("OverrideLanguage", false); } set { SetValue("OverrideLanguage", value); } }
		public bool PreferVBKLinkFormat { get { return GetBooleanValue("PreferVBKLinkFormat", false); } set { SetValue("PreferVBKLinkFormat", value); } }
		public bool ShowSearchSuggestions { get { return GetBooleanValue("ShowSearchSuggestions", true); } set { SetValue("ShowSearchSuggestions", value); } }
		public int MaxRecentlyViewed { get { return GetIntValue("MaxRecentlyViewed", 10); } set { SetValue("MaxRecentlyViewed", value); } }
		public int DownloadHistoryMaxDays { get { return GetIntValue("DownloadHistoryMaxDays", 30); } set { SetValue("DownloadHistoryMaxDays", value); } }
		public string ActiveMarkerID { get { return GetStringValue("ActiveMarkerID", string.Empty); } set { SetValue("ActiveMarkerID", value); } }

		/// <summary>
		/// Colours are stored as "r,g,b".
		/// </summary>
		private MColor GetColor(string inKey, byte r, byte g, byte b)
		{
			// A missing key gives an empty string, which splits into one part and so falls back to
			// the default.
			string[] parts = GetStringValue(inKey, string.Empty).Split(',');
			byte[] rgb = new byte[3];
			// Example: "255,128,0" gives (255,128,0); "300,0,0" fails the byte parse and returns
			// the default colour.
			if (parts.Length != 3 || !byte.TryParse(parts[0], out rgb[0]) || !byte.TryParse(parts[1], out rgb[1]) || !byte.TryParse(parts[2], out rgb[2]))
				return new MColor(r, g, b);
			return new MColor(rgb[0], rgb[1], rgb[2]);
		}

		private void SetColor(string inKey, MColor inColor) { SetValue(inKey, inColor.R + "," + inColor.G + "," + inColor.B); }

		public MColor BookTextColor { get { return GetColor("BookTextColor", 0, 0, 0); } set { SetColor("BookTextColor", value); } }
		public MColor BookBackgroundColor { get { return GetColor("BookBackgroundColor", 255, 255, 255); } set { SetColor("BookBackgroundColor", value); } }
		public MColor LinkTextColor { get { return GetColor("LinkTextColor", 0, 0, 255); } set { SetColor("LinkTextColor", value); } }
		public MColor FigureBackColor { get { return GetColor("FigureBackColor", 255, 255, 255); } set { SetColor("FigureBackColor", value); } }
		public MColor FigureBorderColor { get { return GetColor("FigureBorderColor", 128, 128, 128); } set { SetColor("FigureBorderColor", value); } }
		public MColor BlockBackColor { get { return GetColor("BlockBackColor", 240, 240, 240); } set { SetColor("BlockBackColor", value); } }
		public MColor BlockBorderColor { get { return GetColor("BlockBorderColor", 128, 128, 128); } set { SetColor("BlockBorderColor", value); } }
		public MColor BoxBackColor { get { return GetColor("BoxBackColor", 255, 255, 224); } set { SetColor("BoxBackColor", value); } }
		public MColor BoxBorderColor { get { return GetColor("BoxBorderColor", 128, 128, 128); } set { SetColor("BoxBorderColor", value); } }
	}

	public partial class MTermsManager
	{
		/// <summary>
		/// URLs of the installed dictionaries that define terms for the book at inBookURL (all of
		/// them for an empty URL).
		/// </summary>
		public static ArrayList GetDefinedDictionaries(string inBookURL)
		{
			// A null URL is sent as empty, which the summary says means all dictionaries.
			return new ArrayList(Module1.DefinedDictionaries(inBookURL ?? string.Empty));
		}
	}

	public unsafe partial class MAutocompleteJob
	{
		/// <summary>
		/// Stops the job; with inNotify the listeners are told to clear their results.
		/// </summary>
		public void Cancel(bool inNotify)
		{
			// The native cancel runs only while a job is held, but listeners are still notified
			// when inNotify is true.
			if (fJob.HasRef())
				Module1.CancelAutocomplete(fJob.Get());
			if (inNotify)
				ClearAutocompleteResults(this, EventArgs.Empty);
		}
	}

	public unsafe partial class MBookListManager
	{
		private void DisposeNative()
		{
			fManager.Reset();
		}
	}

	public partial class MRecentSearches
	{
		/// <summary>
		/// The recent searches of one scope, most recent first.
		/// </summary>
		private unsafe ArrayList SearchList(SearchKind inKind)
		{
			std.SearchBucket* bucket = NativeMethods.getBucket(fRecentSearches, inKind);
			ArrayList list = new ArrayList();
			// Indexes run from 0 to one less than the bucket size, which is read again on each
			// pass.
			for (uint i = 0; i < NativeMethods.size(bucket); i++)
				list.Add(new MRecentSearch(NativeMethods.at(bucket, i)));
			return list;
		}
	}
}

namespace JalreRio.Bookshelf.Base
{
	public partial class MRecentSearches
	{
		private unsafe MRecentSearches()
		{
			fRecentSearches = Module1.RecentSearchesList();
			fObserver = new EventObserverHandle(this);
		}

		/// <summary>
		/// inKind is "book", "dictionary", "browser" or anything else for the bookshelf, as in
		/// ClearRecentlySearched.
		/// </summary>
		public unsafe void AddRecentlySearched(string inTerm, string inKind)
		{
			// Null or empty terms are not recorded.
			if (string.IsNullOrEmpty(inTerm))
				return;
			// The match is exact and case-sensitive, so "Book" or any unknown string is filed
			// under Bookshelf.
			SearchKind kind = inKind == "book" ? SearchKind.Book : inKind == "dictionary" ? SearchKind.Dictionary : inKind == "browser" ? SearchKind.Browser : SearchKind.Bookshelf;
			NativeMethods.addSearch(fRecentSearches, kind, inTerm);
		}
	}
}
