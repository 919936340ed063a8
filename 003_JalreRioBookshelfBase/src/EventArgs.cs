using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Progress report for a library search. A handler can set Cancel to ask the search to stop.
	/// </summary>
	public sealed class SearchEventArgs : System.EventArgs
	{
		// Attributes
		private int fTotalCount;
		private int fCurrentCount;
		private bool fCancel;

		public int TotalBookCount
		{
			get 
			{
				return fTotalCount;
			}
		}

		public int CurrentCount
		{
			get 
			{
				return fCurrentCount;
			}
		}

		public bool Cancel
		{
            // Marshalled as a one-byte value so native callers see a single-byte boolean.
            [return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return fCancel;
			}

            [param: MarshalAs(UnmanagedType.U1)]
			set 
			{
                fCancel = value;
			}
		}

        /// <summary>
        /// Cancel always starts out false, so a search only stops if a handler sets it.
        /// </summary>
        public SearchEventArgs(int inTotalCount, int inCurrentCount)
		{
			fTotalCount = inTotalCount;
			fCurrentCount = inCurrentCount;
			fCancel = false;
		}
	}

	/// <summary>
	/// Sent when a library search ends, whether it completed or was cancelled.
	/// </summary>
	public sealed class SearchResultsEventArgs : System.EventArgs
	{
		// Attributes
		private ArrayList fMissingBooks;
		private bool fCancelled;

		public ArrayList MissingBooks
		{
			get
			{
				// Returns the caller's list itself, not a copy.
				return fMissingBooks;
			}
		}

		public bool Cancelled
		{
            [return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return fCancelled;
			}
		}

        public SearchResultsEventArgs(ArrayList inMissingBooks, [MarshalAs(UnmanagedType.U1)] bool inCancelled)
		{
			fMissingBooks = inMissingBooks;
			fCancelled = inCancelled;
		}
	}

	public sealed class LibraryFolderEventArgs : System.EventArgs
	{
		// Attributes
		private string fFolderPath;

		public string FolderPath
		{
			get 
			{
				return fFolderPath;
			}
		}

		public LibraryFolderEventArgs(string inFolderPath)
		{
			fFolderPath = inFolderPath;
		}
	}
}
