using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Titles related to a book, for its "Related" menu: the other books by the same author in
	/// the library. An item is a title (AssetID), a collection (CategoryID), a separator, or a
	/// submenu with Items.
	/// </summary>
	public class MBookRank
	{
		private readonly ArrayList fItems = new ArrayList();
		private readonly string fText = string.Empty;
		private readonly int fAssetID = -1;
		private readonly int fCategoryID = -1;
		private readonly bool fIsSeparator;

		public MBookRank(string inURL)
		{
			MAssetManager assets = MAssetManager.Instance;
			foreach (int id in assets.GetAssetIDsByAuthor(inURL))
				fItems.Add(new MBookRank(assets.GetTitle(assets.GetURL(id)), id, -1));
		}

		private MBookRank(string inText, int inAssetID, int inCategoryID)
		{
			fText = inText;
			fAssetID = inAssetID;
			fCategoryID = inCategoryID;
			fIsSeparator = inText.Length == 0 && inAssetID < 0 && inCategoryID < 0;
		}

		public ArrayList Items { get { return fItems; } }

		public bool HasChildren { get { return fItems.Count > 0; } }

		public bool IsSeparator { get { return fIsSeparator; } }

		public string Text { get { return fText; } }

		public int AssetID { get { return fAssetID; } }

		public int CategoryID { get { return fCategoryID; } }
	}
}
