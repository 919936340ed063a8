/*
 * Declares shared types for the bookshelf base library: enums for tree icons, HTTP request states,
 * text units, sorting and PDF outline roles, several event delegates, a helper that measures a
 * printer's printable area, and a handle that owns a native VBKFileInfo pointer. PrintInfo and
 * FileInfoHandle both call into Module1 for native work. FileInfoHandle runs FreePointer from
 * Dispose or from its finalizer, and Release hands the pointer to the caller so that a later Reset
 * no longer deletes it.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;
using dorrezo;

namespace JalreRio.Bookshelf.Base
{
	internal interface IEventObserver
	{
		/// <summary>
		/// ioParam is an untyped pointer, so this signature does not fix what it points to; it is
		/// passed together with the note code inNote.
		/// </summary>
		unsafe void Notify(int inNote, void *ioParam);
	}

}

namespace JalreRio.Bookshelf.Base
{
	public enum NavTreeIcon
	{
		NoIcon,				//	0
		BookIcon,			//	1
		ChapterIcon,		//	2
		LevelIcon,			//	3
		PageIcon,			//	4
		FigureIcon,			//	5
		TableIcon,			//	6
		MediaIcon,			//	7
		ListingIcon,		//	8
		SectionIcon,		//	9
		WebSiteIcon,		//	10
		BookshelfIcon,		//	11	Bookshelf icon
		RecentIcon,			//	12
		NoteIcon,			//	13
		NoteGroupIcon,		//	14
		PDFIcon,			//	15
		LocalHTMLIcon,		//	16
		PowerPointIcon,		//	17
		WordIcon,			//	18
		TextIcon,			//	19
		GenericIcon,		//	20
		QuickTimeIcon,		//	21
		ExcelIcon,			//	22
		BookshelfGroupIcon,	//	23
		SoundIcon,			//	24
		ReferenceGroupIcon,	//	25
		BooksWithNotesIcon,	//	26
		DictionaryIcon,		//	27
		ReferenceIcon,		//	28
		YellowbookIcon,		//	29
		JournalIcon,		//	30
		QuestionAnswerIcon,	//	31
		GreatBookIcon,		//	32	
		ManualIcon,			//	33
		WarningIcon,		//	34
		DownloadsIcon,		//	35
		BookStoreIcon,		//	36
		/// <summary>
		/// The explicit 38 skips 37, so no member has that value, and the members after it count on
		/// from here as 39, 40 and so on.
		/// </summary>
		OpticalDriveIcon = 38,	//	38
		RemovableDriveIcon,	//	39
		MarkerGroupIcon,	//	40
		STILibrary,			//	41
		CLOSED_CHAPTER,		//	42
		UNKNOWN,			//	43
		SEARCH_CATEGORY_ALL,			//	44
		SEARCH_CATEGORY_DICTIONARY,		//	45
		SEARCH_CATEGORY_REFERENCE,		//	46

		/// <summary>
		/// Implicit members continue from the last explicit value, so FolderOpenIcon is 1001, and
		/// 1002 to 1004 are left unused before NetworkDriveIcon.
		/// </summary>
		FolderIcon		= 1000,	//	1000
		FolderOpenIcon,			//	1001
		NetworkDriveIcon= 1005,	//	1005
		HardDriveIcon	= 1006,	//	1006
		IPodIcon		= 1007,	//	1007

		/// <summary>
		/// Badges sit in their own range, and AssetExpired follows as 5001.
		/// </summary>
		MissingBadge	= 5000,	//	5000
		AssetExpired			//	5001
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum BookItemsSortOrder
	{
		Ascending,
		Descending
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum BookItemType
	{
		HighlightItem,
		LevelItem,
		FigureItem,
		TermItem
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum MHttpRequestState
	{
		Created,			//	The request is hasn't been sent
		Continue,			//	The request will wait for a 100-continue response
		Pending,			//	The request is queued in the HTTP pump
		Active,				//	The HTTP pump is working on it
		Success,			//	The request did not fail
		Suspended,			//	The HTTP pump is working on it but it has timed out (i.e. is stallled)
		Canceled,			//	Canceled prior to being issued.  Check the WasStarted member for startus...
		Failed				//	The request failed, use GetErrorMessage() to get details.
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum XREFType
	{
		NONE = 0,	//	Not a known cross-reference.
		POINTER,	//	A reference to a text element.
		URL,		//	A reference to an external URL.
		ELEMENT,	//	A reference to and element in a specified target resource;  a more compact representation of a pointer.
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum MHttpResponseLocation
	{
		Memory,
		TempFile,
		File
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum MTextUnit
	{
		Character,
		Format,
		Word,
		Line,
		Paragraph,
		Page,
		Document
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum MTextEndpoint
	{
		Start,
		End
	}
}

namespace JalreRio.Bookshelf.Base
{
	public delegate void AddAutocompleteResultHandler(string inResult);
}

namespace JalreRio.Bookshelf.Base
{
	public delegate void LogEventHandler(string msg);
}

namespace JalreRio.Bookshelf.Base
{
	public delegate void HttpRequestEventHandler(HttpRequestEventArgs srea);
}

namespace JalreRio.Bookshelf.Base
{
	public enum MBrand
	{
		JalreRio,
		Bridenex,
		JallaTia
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum NotesSort
	{
		ByLastModified,
		ByBookOrder,
		ByMarker,
		ByNote,
		ByPage
	}
}

namespace JalreRio.Bookshelf.Base
{
	public class PrintInfo
	{
		/// <summary>
		/// Builds the rectangle from device-capability queries on the given device context. Each
		/// raw value is multiplied by 100 before it is divided by the matching per-inch figure, so
		/// with 600 per inch a value of 4800 gives 800. Integer division drops any remainder.
		/// </summary>
		public unsafe static Rectangle GetPrintableArea(int ipHDC)
		{
			int			offsetX;				
			int			offsetY;				
			int			pixelsPerInchX = Module1.GetDeviceCaps(ipHDC, 88);
			int			pixelsPerInchY = Module1.GetDeviceCaps(ipHDC, 90);

			offsetX = Module1.GetDeviceCaps(ipHDC, 112) * 100 / pixelsPerInchX;
			offsetY = Module1.GetDeviceCaps(ipHDC, 113) * 100 / pixelsPerInchY;

			int			width = Module1.GetDeviceCaps(ipHDC, 8) * 100 / pixelsPerInchX;
			int			height = Module1.GetDeviceCaps(ipHDC, 10) * 100 / pixelsPerInchY;

			// The third and fourth arguments are the printable width and height, so the
			// rectangle's size excludes the unprintable margin.
			Rectangle	area = new Rectangle(offsetX, offsetY, width, height);

			return area;
		}

	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum MDashScroll
	{
		LargeDecrement,
		LargeIncrement,
		SmallDecrement,
		SmallIncrement
	}
}

namespace JalreRio.Bookshelf.Base
{
	public enum MDashViewKind
	{
		Book = 0,
		Fragment = 1,
		Caption = 2
	}
}

namespace JalreRio.Bookshelf.Base
{
	public delegate void LocalizeStringEventHandler (LocalizeStringEventArgs mea);
}

namespace JalreRio.Bookshelf.Base
{
	public enum MPDFCursor
	{
		Arrow = 0,
		Hand = 1,
		Text = 2
	};
}

namespace JalreRio.Bookshelf.Base
{
	public enum MPDFOutlineRole
	{
		Undefined,
		Root,
		Book,
		Part,
		Chapter,
		Page,
		Appendix
	}
}

namespace JalreRio.Bookshelf.Base
{
    internal partial class FileInfoHandle : IDisposable  
    {
		/// <summary>
		/// Native pointer owned by this handle; null means nothing is held.
		/// </summary>
		private unsafe VBKFileInfo*		fPtr;
		
		public unsafe FileInfoHandle()
		{
			this.fPtr = null;

		}
          
        /// <summary>
        /// This runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~FileInfoHandle()
        {
             this.Destroy();

        }

		private void Destroy()
		{
			this.FreePointer();
		}

		/// <summary>
		/// Member-access operator: unlike Get, it refuses a null pointer by throwing
		/// ObjectDisposedException, so a released or reset handle cannot be dereferenced through
		/// it.
		/// </summary>
		[SpecialName]
		public unsafe static VBKFileInfo* op_MemberSelection(FileInfoHandle inst)
		{
			VBKFileInfo*	ptr = inst.fPtr;
			if (null == ptr)
			{
				throw new ObjectDisposedException(string.Empty);
			}
			return ptr;
		}

		/// <summary>
		/// Returns the pointer without a null check and leaves it stored, so a later Reset still
		/// deletes it.
		/// </summary>
		public unsafe VBKFileInfo* Get()
		{
			return this.fPtr;
		}

		/// <summary>
		/// Hands the pointer to the caller. The field is cleared first, so a later Reset no longer
		/// deletes the returned pointer.
		/// </summary>
		public unsafe VBKFileInfo* Release()
		{
			VBKFileInfo*	current = this.fPtr;
			this.fPtr = null;
			return current;

		}

		public unsafe void Reset(VBKFileInfo* ptr)
		{
			VBKFileInfo*	previous = this.fPtr;
			// Passing the pointer already held does nothing; without this check, the pointer just
			// stored would be deleted while still in use.
			if (ptr != previous)
			{
				this.fPtr = ptr;
				if (null != previous)
				{
					Module1.DeleteFileInfo(previous, 1);
				}
			}
		}

		public unsafe void Reset()
		{
			VBKFileInfo*	previous = this.fPtr;
			if (null != previous)
			{
				// The field is cleared before deletion, so the handle never keeps a pointer to
				// deleted memory.
				this.fPtr = null;
				if (null != previous)
					Module1.DeleteFileInfo(previous, 1);
			}
		}

		/// <summary>
		/// Both branches call FreePointer, so explicit disposal and finalization release the
		/// pointer the same way.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (!disposing)
			{
				this.FreePointer();
			}
			else
			{
				this.FreePointer();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Prevents FreePointer from running a second time from the finalizer.
			GC.SuppressFinalize(this);
		}
	}
}

namespace std
{
    [DebugInfoInPDB]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    internal struct NativeCopyOps
    {
        /// <summary>
        /// Copy assignment is passed to Module1 with both raw pointers, and neither pointer is
        /// checked here.
        /// </summary>
        [SpecialName]
        public static unsafe void Assign(NativeCopyOps* target, NativeCopyOps* source)
        {
            Module1.CopyAssignNativeCopyOps(target, source);
        }
    }
    
    [MiscellaneousBits(64)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct NativeMoveOps
    {
        /// <summary>
        /// Move assignment is passed to Module1 with both raw pointers, and neither pointer is
        /// checked here.
        /// </summary>
        [SpecialName]
        public static unsafe void MoveFrom(NativeMoveOps* target, NativeMoveOps* source)
        {
            Module1.MoveAssignNativeMoveOps(target, source);
        }
    }
}
