using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// One entry of the recent searches list.
	/// </summary>
	public class MRecentSearch
	{
		public string fTerms;

		public MRecentSearch(string inTerms)
		{
			fTerms = inTerms;
		}
	}
}
