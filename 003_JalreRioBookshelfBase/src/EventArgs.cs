/*
 * Event argument classes pass data from the bookshelf core to handlers: search progress and
 * results, library folders, highlight and marker changes, downloads, asset installs, license
 * updates, HTTP requests, string localisation and quick lookup. Most are read-only once built;
 * SearchEventArgs.Cancel and both LocalizeStringEventArgs properties are the only setters, letting
 * a handler hand an answer back to the raiser. Several constructors turn null strings into empty
 * ones so handlers need not test for null.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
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

		/// <summary>
		/// A handler sets this to true to ask the raiser to stop; the constructor starts it false.
		/// </summary>
		public bool Cancel
		{
            // U1 marshals the bool as a single byte, as on the other bool members in this file.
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
        /// Both counts are stored as given with no range check, so CurrentCount is not guaranteed
        /// to stay within TotalBookCount.
        /// </summary>
        public SearchEventArgs(int inTotalCount, int inCurrentCount)
		{
			fTotalCount = inTotalCount;
			fCurrentCount = inCurrentCount;
			fCancel = false;
		}
	}

	public sealed class SearchResultsEventArgs : System.EventArgs
	{
		// Attributes
		private ArrayList fMissingBooks;
		private bool fCancelled;

		/// <summary>
		/// Returns the very list passed to the constructor, so a handler's changes to it are seen
		/// by the raiser; it is null if null was passed.
		/// </summary>
		public ArrayList MissingBooks
		{
			get
			{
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
	/// <summary>
	/// A highlight was added, changed or removed; ID names it (empty for a bulk change).
	/// </summary>
	public sealed class HighlightEventArgs : System.EventArgs
	{
		private string fID;

		public string ID
		{
			get { return fID; }
		}

		public HighlightEventArgs(string inID)
		{
			// A null ID becomes empty, which the summary treats as a bulk change.
			fID = inID ?? string.Empty;
		}
	}

	/// <summary>
	/// A marker (highlighter) was added, changed or removed. A null Marker means a bulk change.
	/// </summary>
	public sealed class MarkerEventArgs : System.EventArgs
	{
		private MMarker fMarker;
		private string fID;

		public MMarker Marker
		{
			get { return fMarker; }
		}

		public string ID
		{
			get { return fID; }
		}

		public MarkerEventArgs(MMarker inMarker, string inID)
		{
			// Only the ID is turned from null to empty; Marker stays null when null is passed.
			fMarker = inMarker;
			fID = inID ?? string.Empty;
		}
	}

	public class DownloadEventArgs : System.EventArgs
	{
		private string fAssetURL;
		private string fMessage;

		public string AssetURL
		{
			get { return fAssetURL; }
		}

		public string Message
		{
			get { return fMessage; }
		}

		public DownloadEventArgs(string inAssetURL, string inMessage)
		{
			// Both strings become empty instead of null, so handlers can read them without a null
			// test.
			fAssetURL = inAssetURL ?? string.Empty;
			fMessage = inMessage ?? string.Empty;
		}
	}

	/// <summary>
	/// Pos and Max are byte counts; Max is 0 when the size is not known.
	/// </summary>
	public sealed class DownloadProgressEventArgs : DownloadEventArgs
	{
		private int fPos;
		private int fMax;

		public int Pos
		{
			get { return fPos; }
		}

		public int Max
		{
			get { return fMax; }
		}

		/// <summary>
		/// Message is always empty here. Because Max is 0 when the size is unknown, a percentage
		/// such as Pos 512 of Max 2048 giving 25 must check Max first to avoid dividing by zero.
		/// </summary>
		public DownloadProgressEventArgs(string inAssetURL, int inPos, int inMax)
			: base(inAssetURL, string.Empty)
		{
			fPos = inPos;
			fMax = inMax;
		}
	}

	public sealed class AssetInstallEventArgs : System.EventArgs
	{
		private string fAssetURL;
		private MOFileRef fFile;

		public string AssetURL
		{
			get { return fAssetURL; }
		}

		public MOFileRef File
		{
			get { return fFile; }
		}

		/// <summary>
		/// Unlike DownloadEventArgs, both values are stored exactly as passed, so either may be
		/// null.
		/// </summary>
		public AssetInstallEventArgs(string assetURL, MOFileRef file)
		{
			fAssetURL = assetURL;
			fFile = file;
		}
	}

	public sealed class LicenseUpdateProgressEventArgs : System.EventArgs
	{
		private string fMessage;
		private int fPos;
		private int fMax;

		public string Message
		{
			get { return fMessage; }
		}

		public int Pos
		{
			get { return fPos; }
		}

		public int Max
		{
			get { return fMax; }
		}

		/// <summary>
		/// Pos and Max are stored as given, with no check that Pos lies within Max.
		/// </summary>
		public LicenseUpdateProgressEventArgs(string message, int pos, int max)
		{
			fMessage = message;
			fPos = pos;
			fMax = max;
		}
	}

	public sealed class LicenseUpdateErrorEventArgs : System.EventArgs
	{
		private string fMessage;

		public string Message
		{
			get { return fMessage; }
		}

		/// <summary>
		/// The message is stored as passed and may be null.
		/// </summary>
		public LicenseUpdateErrorEventArgs(string message)
		{
			fMessage = message;
		}
	}

	public sealed class HttpRequestEventArgs : System.EventArgs
	{
		private MHttpRequest fRequestData;

		public MHttpRequest RequestData
		{
			get { return fRequestData; }
		}

		public HttpRequestEventArgs(MHttpRequest inRequest)
		{
			fRequestData = inRequest;
		}
	}

	/// <summary>
	/// Handlers read Name and fill in LocalizedString.
	/// </summary>
	public sealed class LocalizeStringEventArgs : System.EventArgs
	{
		/// <summary>
		/// With no constructor, both fields start null, so LocalizedString stays null when no
		/// handler fills it in.
		/// </summary>
		private string fName;
		private string fLocalizedString;

		public string Name
		{
			get { return fName; }
			set { fName = value; }
		}

		public string LocalizedString
		{
			get { return fLocalizedString; }
			set { fLocalizedString = value; }
		}
	}

	/// <summary>
	/// IsDone is true on the last batch of quick-lookup results.
	/// </summary>
	public sealed class QuickLookupSearchEventArgs : System.EventArgs
	{
		private bool fIsDone;

		public bool IsDone
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fIsDone; }
		}

		public QuickLookupSearchEventArgs([MarshalAs(UnmanagedType.U1)] bool isDone)
		{
			fIsDone = isDone;
		}
	}
}
