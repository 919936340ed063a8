using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// A reference book that quick lookup searches.
	/// </summary>
	public class MReferenceInfo
	{
		private readonly string fKind;
		private readonly string fTitle;
		private readonly string fURI;

		/// <summary>
		/// inKind is "dictionary" or "reference".
		/// </summary>
		public MReferenceInfo(string inKind, string inTitle, string inURI)
		{
			fKind = inKind;
			fTitle = inTitle;
			fURI = inURI;
		}

		public string Kind { get { return fKind; } }

		public string Title { get { return fTitle; } }

		public string URI { get { return fURI; } }
	}
}
