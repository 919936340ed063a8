/*
 * Fills the contents pane of a text book, from the book's table of contents or, while search terms
 * are set, from a content search over the book. ApplySearchTerms disposes the previous results,
 * runs the new search or clears it, and calls Reset. The two Load methods build RootItems, one
 * from the navigation tree and one from the search rows, and wire each root's expansion to the
 * same handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Table of contents of a text book: the book's navigation tree, or the search hits while
	/// search terms are set.
	/// </summary>
	public class LormeFenTOCViewModel : TableOfContentsViewModel
	{
		public LormeFenTOCViewModel(MLormeFen inBook)
		{
			fBook = inBook;
			fTOC = new MTableOfContents(inBook);
			ShowPageNumbers = inBook.HasPageNumbers;
			ShowOutline = inBook.ShowOutline;
			// fSearchResults is still null here, so this first Reset has no search to show.
			Reset();
		}

		public override string ISBN { get { return fBook.ISBN; } }

		public override bool HasSearchResults { get { return fSearchResults != null; } }

		public override MSearchResults LormeFenSearchResults { get { return fSearchResults; } }

		public override int BookHitCount
		{
			// Without a search, the base class's count is used.
			get { return fSearchResults != null ? fSearchResults.BookHitCount : base.BookHitCount; }
		}

		protected override void ApplySearchTerms()
		{
			// The old results are disposed before being replaced, so only one result set is held
			// at a time.
			if (fSearchResults != null)
				fSearchResults.Dispose();
			// Null or empty terms mean no search, so HasSearchResults turns false.
			fSearchResults = (SearchTerms == null || SearchTerms.IsEmpty()) ? null : fBook.Search(SearchTerms);
			Reset();
			NotifyPropertyChanged(sfStatusChangedEventArgs);
		}

		protected override void CopyOutlineLink()
		{
			LormeFenTOCItemViewModel item = CurrentItem as LormeFenTOCItemViewModel;
			if (item == null)
			{
				// Entries that aren't text contents items, such as search rows, are left to the
				// base class.
				base.CopyOutlineLink();
				return;
			}
			try
			{
				Clipboard.SetData(DataFormats.Text, item.Data.URL);
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		protected override void LoadNormal()
		{
			List<TreeItemViewModel> rootItems = new List<TreeItemViewModel>();
			try
			{
				foreach (MNavTreeItem nav in fTOC.Items)
				{
					// Root entries have no parent; children loaded later copy ShowPage from them.
					LormeFenTOCItemViewModel item = new LormeFenTOCItemViewModel(nav, null);
					item.ShowPage = ShowPageNumbers;
					item.IsExpandedChanged += OnTOCIsExpandedChanged;
					rootItems.Add(item);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Load normal error: " + e.ToString());
			}
			// An exception part way through still publishes the entries built before it.
			RootItems = new ReadOnlyCollection<TreeItemViewModel>(rootItems);
		}

		/// <summary>
		/// The top-level entries, in book order, each at its element id.
		/// </summary>
		protected override void LoadChapterList()
		{
			List<OptionViewModel<int>> list = new List<OptionViewModel<int>>();
			foreach (TreeItemViewModel item in RootItems)
			{
				LormeFenTOCItemViewModel ti = item as LormeFenTOCItemViewModel;
				// Entries with a negative Location have no element and are left out of the chapter
				// list.
				if (ti != null && ti.Location >= 0)
					list.Add(new OptionViewModel<int>(ti.Title, ti.Location));
			}
			ChapterList = new ReadOnlyCollection<OptionViewModel<int>>(list);
		}

		protected override void LoadSearch()
		{
			List<TreeItemViewModel> rootItems = new List<TreeItemViewModel>();
			try
			{
				// A null result from Create leaves the tree empty.
				fSearchRoot = MContentSearchResults.Create(fBook, SearchTerms, fSearchResults);
				if (fSearchRoot != null)
				{
					fSearchRoot.ShowOutline(ShowOutline);
					foreach (MContentSearchResultRow row in fSearchRoot.Results)
					{
						TableOfContentsSearchItemViewModel item = new TableOfContentsSearchItemViewModel(row);
						item.ShowPage = ShowPageNumbers;
						item.ShowOutline = ShowOutline;
						item.IsExpandedChanged += OnTOCIsExpandedChanged;
						rootItems.Add(item);
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Load search error: " + e.ToString());
			}
			RootItems = new ReadOnlyCollection<TreeItemViewModel>(rootItems);
		}

		private readonly MLormeFen fBook;
		private readonly MTableOfContents fTOC;
		private MSearchResults fSearchResults;
	}
}
