using System;
using System.Collections;
using System.Collections.Generic;

// Members of the book view, contents, search, movie window and download wrappers that the application calls.
namespace JalreRio.Bookshelf.Base
{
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
}
