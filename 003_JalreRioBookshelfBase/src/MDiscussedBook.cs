/*
 * Holds an ISBN and title pair, set once in the constructor and exposed read-only; disposal does
 * no work because Dispose(bool) is empty.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	public class MDiscussedBook : IDisposable
	{
		private string fISBN;

		private string fTitle;

		public MDiscussedBook(string inISBN, string inTitle)
		{
			this.fISBN = inISBN;
			this.fTitle = inTitle;
		}

		private void Cleanup()
		{
		}

		public string ISBN => this.fISBN;

		public string Title => this.fTitle;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
