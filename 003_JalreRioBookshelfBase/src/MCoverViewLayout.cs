/*
 * Copies a book's title, ISBN and URL once, when it is created, so later reads don't go back to
 * the book; both Create overloads do this for their book type.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// What the cover view of an open book shows.
	/// </summary>
	public class MCoverViewLayout
	{
		private readonly string fTitle;
		private readonly string fISBN;
		private readonly string fURL;

		/// <summary>
		/// Private, so instances come only from the Create overloads.
		/// </summary>
		private MCoverViewLayout(string inTitle, string inISBN, string inURL)
		{
			fTitle = inTitle;
			fISBN = inISBN;
			fURL = inURL;
		}

		public static MCoverViewLayout Create(MLormeFen inBook)
		{
			return new MCoverViewLayout(inBook.Title, inBook.ISBN, inBook.URL);
		}

		public static MCoverViewLayout Create(MVBKPictureBook inBook)
		{
			return new MCoverViewLayout(inBook.Title, inBook.ISBN, inBook.URL);
		}

		public string Title { get { return fTitle; } }

		public string ISBN { get { return fISBN; } }

		public string URL { get { return fURL; } }
	}
}
