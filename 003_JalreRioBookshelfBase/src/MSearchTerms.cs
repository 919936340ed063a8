/*
 * Holds a smart search string and three field-specific strings. Each specific getter falls back to
 * the smart string when its own is empty, so setting only Smart searches every field.
 */
using System;
using System.Runtime.InteropServices;
namespace JalreRio.Bookshelf.Base
{
	public class MSearchTerms
	{
		public MSearchTerms()
		{
			fSmartTerms			= String.Empty;
			fTitleAuthorFilter	= String.Empty;
			fContentSearchTerms	= String.Empty;
			fNoteSearchTerms	= String.Empty;
		}

		public string Smart
		{
			get { return fSmartTerms; }
			set { fSmartTerms = value; }
		}

		public string TitleAuthor
		{
			// For example, with Smart set to "cat" and TitleAuthor never set, this returns "cat";
			// after TitleAuthor is set to "dog" it returns "dog". None of the values may be null,
			// because Length is read.
			get { return (fTitleAuthorFilter.Length > 0) ? fTitleAuthorFilter : fSmartTerms; }
			set { fTitleAuthorFilter = value; }
		}

		public string Content
		{
			get { return (fContentSearchTerms.Length > 0) ? fContentSearchTerms : fSmartTerms; }
			set { fContentSearchTerms = value; }
		}

		public string Note
		{
			get { return (fNoteSearchTerms.Length > 0) ? fNoteSearchTerms : fSmartTerms; }
			set { fNoteSearchTerms = value; }
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsEmpty()
		{
			if (fTitleAuthorFilter.Length > 0) return false;
			if (fContentSearchTerms.Length > 0) return false;
			if (fNoteSearchTerms.Length > 0) return false;
			// This line is reached only when all three specific strings are empty, so the result
			// depends on Smart alone.
			return (fSmartTerms.Length <= 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsSmart()
		{
			return (fSmartTerms.Length > 0);
		}

		private string fSmartTerms;
		private string fTitleAuthorFilter;
		private string fContentSearchTerms;
		private string fNoteSearchTerms;
	}
}
