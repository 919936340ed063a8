using System;
using System.Collections;
using System.Collections.Generic;

// Members of the partial book, book view, outline, contents, search, terms, movie window and download wrappers that their callers use.
namespace JalreRio.Bookshelf.Base
{
	public partial class MVBKPictureBook
	{
		public unsafe bool HasPageNumbers
		{
			get { return HasBookRef && Module1.PictureBookHasPages(SharedPtrHandle.op_MemberSelection(fBook)); }
		}

		/// <summary>
		/// Every occurrence of the terms in the page texts, as hits on their pages.
		/// </summary>
		public unsafe MPictureBookSearchResults Search(string inTerms)
		{
			return new MPictureBookSearchResults(Module1.SearchPictureBook(SharedPtrHandle.op_MemberSelection(fBook), inTerms));
		}

		/// <summary>
		/// The root of the book's outline; its children are the top-level entries.
		/// </summary>
		public unsafe MPDFOutlineNode GetOutlineRoot()
		{
			return new MPDFOutlineNode(Module1.PictureBookOutline(SharedPtrHandle.op_MemberSelection(fBook)), URL);
		}

		/// <summary>
		/// Draws a page (by index) on a print device context, its origin moved by the offsets; false for a page the
		/// book has not.
		/// </summary>
		public unsafe bool PrintPage(int inPrintDC, int inPage, int inXOffset, int inYOffset)
		{
			return Module1.PrintPictureBookPage(SharedPtrHandle.op_MemberSelection(fBook), inPrintDC, inPage, inXOffset, inYOffset);
		}

		internal unsafe SharedObject* BookRef() { return SharedPtrHandle.op_MemberSelection(fBook); }
	}

	public partial class MPDFOutlineNode
	{
		public bool HasChildren() { return Children.Count > 0; }

		public unsafe string GetOutlineText() { return IsValid() ? Module1.OutlineText(fNode.Get()) : string.Empty; }

		public unsafe string GetPageLabel() { return IsValid() ? Module1.OutlinePageLabel(fNode.Get()) : string.Empty; }

		public unsafe MPDFLocation GetLocation() { return new MPDFLocation(IsValid() ? Module1.OutlineLocation(fNode.Get()) : null); }

		public string GetURL() { return fBaseURL + "/page/" + GetPageLabel(); }

		public string GetCopyableURL() { return GetURL(); }

		public unsafe MPDFOutlineRole GetRoleType()
		{
			MPDFOutlineRole role;
			return IsValid() && Enum.TryParse(Module1.OutlineRole(fNode.Get()), true, out role) ? role : MPDFOutlineRole.Undefined;
		}
	}

	public partial class MPDFLocation
	{
		internal unsafe MPDFLocation(dorrezo.OPDFLocation* inLocation)
		{
			fLoc = new NativeLocation(inLocation);
		}
	}

	public partial class MTermsManager
	{
		internal unsafe MTermsManager(TermsManager* inManager)
		{
			fMgr = new TermsManagerHandle(inManager);
		}

		/// <summary>
		/// The glossary terms of a book.
		/// </summary>
		public unsafe MTermsManager(MLormeFen inBook)
			: this(Module1.NewTermsManager(inBook.LormeFenRef(), inBook.URL))
		{
			fBook = inBook;
		}

		public unsafe int TermsCount { get { return Module1.TermsCount(TermsManagerHandle.op_MemberSelection(fMgr)); } }

		public unsafe string URL { get { return Module1.TermsURL(TermsManagerHandle.op_MemberSelection(fMgr)); } }

		/// <summary>
		/// Narrows the terms to those whose term or definition holds inText; empty text shows all.
		/// </summary>
		public unsafe void SearchTermsAndDefinitions(string inText) { Module1.SearchTerms(TermsManagerHandle.op_MemberSelection(fMgr), inText); }

		public unsafe int GetTermID(int inIndex) { return Module1.TermID(TermsManagerHandle.op_MemberSelection(fMgr), inIndex); }

		public unsafe string GetTerm(int inIndex) { return Module1.TermText(TermsManagerHandle.op_MemberSelection(fMgr), inIndex, false); }

		public unsafe string GetDefinition(int inIndex) { return Module1.TermText(TermsManagerHandle.op_MemberSelection(fMgr), inIndex, true); }
	}

	public partial class MAssetDownload
	{
		/// <summary>
		/// Queues the assets of a &lt;library&gt; answer; throws XmlException on malformed XML.
		/// </summary>
		unsafe public void AddDownloadsFromXML(string inXML) { Module1.AssetDownloadAddXML(fAD, inXML); }

		unsafe public void Cancel(string inURL) { Module1.AssetDownloadCancel(fAD, inURL); }

		unsafe public bool IsPendingOrActive(string inURL) { return Module1.AssetDownloadPending(fAD, inURL); }
	}

	public partial class MDashView
	{
		/// <summary>
		/// The selected passage; reading it does not count against the book's copy limit.
		/// </summary>
		public unsafe string GetSelectedText() { return Module1.SelectedText(fView.m_Our); }

		/// <summary>
		/// The place the view shows now.
		/// </summary>
		public unsafe MDashBookmark MakeBookmark()
		{
			JalreRioNative.DashBookmark* b = Module1.ViewBookmark(fView.m_Our);
			try { return new MDashBookmark(b); }
			finally { NativeHeap.Free(b); }
		}

		/// <summary>
		/// Highlights the hits in the view; ClearSearchResults removes them.
		/// </summary>
		public unsafe void SetSearchResults(MSearchResults inResults) { Module1.SetViewHits(fView.m_Our, inResults == null ? null : inResults.Hits); }
	}

	public partial class MSearchResults
	{
		internal unsafe MSearchResults(LormeFen.SearchResults* inResults)
		{
			fSearchResults = new SearchResultsHandle();
			fSearchResults.Reset(inResults);
		}

		/// <summary>
		/// The element of each hit, in book order.
		/// </summary>
		internal unsafe List<int> Hits { get { return Module1.SearchHits(fSearchResults.Get()); } }
	}

	public partial class MLormeFen
	{
		/// <summary>
		/// Every occurrence of the content terms in the book's text.
		/// </summary>
		public unsafe MSearchResults Search(MSearchTerms inTerms)
		{
			return new MSearchResults(Module1.SearchBook(LormeFenRef(), inTerms == null ? string.Empty : inTerms.Content));
		}
	}

	public partial class MTableOfContents
	{
		public unsafe MTableOfContents(MLormeFen inBook)
		{
			fBook = inBook;
			fTOC = new TocHandle();
			fTOC.Reset(Module1.NewTableOfContents(inBook.LormeFenRef(), inBook.URL));
		}

		/// <summary>
		/// MNavTreeItem of each top-level entry of the book's outline.
		/// </summary>
		public unsafe ArrayList Items
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (NavNode n in Module1.TocRoot(TocHandle.op_MemberSelection(fTOC)).Children)
					list.Add(new MNavTreeItem(n.Share()));
				return list;
			}
		}
	}

	public partial class MContentSearchResults
	{
		/// <summary>
		/// A row per section with hits and under it a row per hit element; null when there are no hits.
		/// </summary>
		public static unsafe MContentSearchResults Create(MLormeFen inBook, MSearchTerms inTerms, MSearchResults inResults)
		{
			if (inBook == null || inResults == null || inResults.BookHitCount == 0)
				return null;
			MContentSearchResults results = new MContentSearchResults();
			foreach (var section in Module1.SearchRows(inBook.LormeFenRef(), inResults.Hits, inTerms == null ? string.Empty : inTerms.Content))
			{
				string url = inBook.URL + "#element(" + section.Section + ")";
				MContentSearchResultRow row = new MContentSearchResultRow(section.Title, section.Page, section.Section, false, url, inBook.Title + ", " + section.Title);
				foreach (var hit in section.Hits)
					row.Children.Add(new MContentSearchResultRow(hit.Text, hit.Page, hit.Element, true, inBook.URL + "#element(" + hit.Element + ")", inBook.Title + ", " + section.Title));
				results.fResults.Add(row);
			}
			return results;
		}
	}

	public partial class MQTWindow
	{
		private unsafe MQTWindow(WindowInfo* inInfo) { fInfo = new WindowInfoHandle(inInfo); }

		/// <summary>
		/// The movie at an asset URL (or file path).
		/// </summary>
		public unsafe MQTWindow(string inURL) : this(Module1.NewMovieWindow(MAssetManager.Instance.GetFileReference(inURL) is MOFileRef f ? f.FullPath : inURL)) { }

		public unsafe MQTWindow(MOFileRef inFile) : this(Module1.NewMovieWindow(inFile.FullPath)) { }

		public unsafe MQTWindow(MLormeFen inBook, MFigure inFigure) : this(Module1.NewMovieWindow(Module1.FigureMoviePath(inBook.LormeFenRef(), inFigure.FigureRef()))) { }

		public unsafe MQTWindow(MMovieLoader inLoader) : this(Module1.NewMovieWindow(Module1.LoaderPath(inLoader.GetLoader()))) { }

		/// <summary>
		/// Opens the movie in the window at full size; a movie that cannot be opened gets no controller.
		/// </summary>
		public unsafe void Init(IntPtr inWindow)
		{
			float[] size = Module1.OpenMovieWindow(WindowInfoHandle.op_MemberSelection(fInfo), inWindow);
			if (size == null)
				return;
			fWidth = size[0];
			fHeight = size[1];
			fScaleX = fScaleY = 1.0f;
			ResizeView();
		}
	}

	public partial class MAssetDownload
	{
		/// <summary>
		/// Queues the asset to be fetched from inDownloadURL; downloading starts unless paused.
		/// </summary>
		unsafe public void AddDownload(string inAssetURL, string inDownloadURL)
		{
			Module1.AssetDownloadAdd(fAD, inAssetURL, inDownloadURL);
			Module1.NextDownload(fAD);
		}

		/// <summary>
		/// Copies the resources of the book file inContainerPath (the one inBaseURL names, else all) into
		/// the library; existing files are replaced only with inReplace.
		/// </summary>
		public void UnpackContainerResource(string inBaseURL, string inContainerPath, bool inReplace)
		{
			Module1.UnpackContainer(inBaseURL, inContainerPath, inReplace);
		}
	}

	public partial class MPDFLocation
	{
		/// <summary>
		/// The top of the page at inPageIndex (0 is the first page).
		/// </summary>
		public static unsafe MPDFLocation ForPage(int inPageIndex)
		{
			dorrezo.OPDFLocation* l = (dorrezo.OPDFLocation*)NativeHeap.Alloc(sizeof(dorrezo.OPDFLocation));
			l->page = inPageIndex;
			return new MPDFLocation(l);
		}
	}
}
