/*
 * Holds one read-only row of search results: the constructor fixes every value except the Children
 * list, whose count HasChildren reports. MContentSearchResults.Create builds one such row for each
 * page that has hits.
 */
using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// One row of MContentSearchResults.
	/// </summary>
	public class MContentSearchResultRow
	{
		/// <summary>
		/// Callers nest rows by adding to the list this returns; it starts empty and is never
		/// replaced.
		/// </summary>
		private readonly ArrayList fChildren = new ArrayList();
		private readonly string fTitleText;
		private readonly string fPageNumberText;
		private readonly int fElementID;
		private readonly bool fIsSearchHit;
		private readonly string fURL;
		private readonly string fURLDescription;

		/// <summary>
		/// For a picture book, page index 4 arrives as element 4, page text "5" and a URL ending in
		/// "/page/5".
		/// </summary>
		public MContentSearchResultRow(string inTitleText, string inPageNumberText, int inElementID, bool inIsSearchHit, string inURL, string inURLDescription)
		{
			fTitleText = inTitleText;
			fPageNumberText = inPageNumberText;
			fElementID = inElementID;
			fIsSearchHit = inIsSearchHit;
			fURL = inURL;
			fURLDescription = inURLDescription;
		}

		public ArrayList Children { get { return fChildren; } }

		public bool HasChildren { get { return fChildren.Count > 0; } }

		public string TitleText { get { return fTitleText; } }

		public string PageNumberText { get { return fPageNumberText; } }

		/// <summary>
		/// The element, or for a picture book the page index, that the row shows.
		/// </summary>
		public int ElementID { get { return fElementID; } }

		public bool IsSearchHit { get { return fIsSearchHit; } }

		public string URL { get { return fURL; } }

		public string URLDescription { get { return fURLDescription; } }

		public string CopyableURL { get { return fURL; } }
	}
}
