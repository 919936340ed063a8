using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// The search hits of a book as rows for the contents pane: one row a page with hits, in page
	/// order.
	/// </summary>
	public partial class MContentSearchResults
	{
		private readonly ArrayList fResults = new ArrayList();
		private bool fShowOutline;

		/// <summary>
		/// Null when there are no results or no hits.
		/// </summary>
		public static unsafe MContentSearchResults Create(MVBKPictureBook inBook, MSearchTerms inTerms, MPictureBookSearchResults inResults)
		{
			if (inBook == null || inResults == null || inResults.CountResults() == 0)
				return null;
			std.NativeHitList* hits = (std.NativeHitList*)inResults.Get();
			SortedList pages = new SortedList();
			for (int i = 0; i < inResults.CountResults(); i++)
			{
				int page = NativeMethods.hitPageIndex(hits, i);
				pages[page] = (pages.ContainsKey(page) ? (int)pages[page] : 0) + 1;
			}
			MContentSearchResults results = new MContentSearchResults();
			foreach (DictionaryEntry entry in pages)
			{
				int page = (int)entry.Key;
				string label = (page + 1).ToString();
				string url = inBook.URL + "/page/" + label;
				string title = String.Format(UIAssets.GetString("SearchHitPage"), label, (int)entry.Value);
				results.fResults.Add(new MContentSearchResultRow(title, label, page, true, url, inBook.Title + ", " + title));
			}
			return results;
		}

		/// <summary>
		/// MContentSearchResultRow items.
		/// </summary>
		public ArrayList Results
		{
			get { return fResults; }
		}

		public bool IsOutlineShown
		{
			get { return fShowOutline; }
		}

		public void ShowOutline(bool inShow)
		{
			fShowOutline = inShow;
		}
	}
}
