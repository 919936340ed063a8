/*
 * Gives each native handle wrapper its release path: the private FreePointer, DestroyPointer or
 * FreeNative member calls Reset(), and the pointer-typed Reset overloads shown here swap in the
 * new pointer and free the old one. Reset(int) casts its number to the handle's pointer type and
 * forwards it, so Reset(0) frees whatever the handle held and leaves it empty. Reset(bool) ignores
 * its flag and releases the same way.
 */
using System;
using std;

// The cleanup and Reset members the partial handle classes call but do not declare. Reset(int)
// serves the Reset(0) calls (C++ Reset(nullptr)).
namespace JalreRio.Bookshelf.Base
{
	internal partial class BookInfoHandle
	{
		private void FreePointer() { Reset(); }
		public unsafe DashLormeFen_Info* Get() { return fPtr; }
	}

	internal partial class BookItemsHandle
	{
		private void DestroyPointer() { Reset(); }
	}

	internal partial class BoostHandle
	{
		private void DestroyPointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((boost.SharedHandle*)ptr); }
	}

	internal partial class BoostRefHolder
	{
		private void DestroyPointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((boost.SharedRef*)ptr); }
	}

	internal partial class TocHandle
	{
		private void DestroyPointer() { Reset(); }
		/// <summary>
		/// Reset(0) here deletes the held table of contents through the typed overload below.
		/// </summary>
		public unsafe void Reset(int ptr) { Reset((TableOfContents*)ptr); }

		/// <summary>
		/// The handle frees what it held when given a different pointer, and does nothing when
		/// given the one it already has, so Reset(fPtr) never deletes the object it keeps. Holding
		/// q, Reset(p) stores p and deletes q; Reset(null) stores null and deletes q.
		/// </summary>
		public unsafe void Reset(TableOfContents* ptr)
		{
			TableOfContents* old = fPtr;
			if (ptr != old)
			{
				// The field is updated before the delete, so the handle no longer refers to the
				// old object while that object is being destroyed.
				fPtr = ptr;
				if (old != null)
					Module1.delete(old);
			}
		}
	}

	internal partial class SearchResultsHandle
	{
		private void DestroyPointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((LormeFen.SearchResults*)ptr); }
	}

	internal partial class SharedPtrHandle
	{
		private void FreeNative() { Reset(); }
	}

	internal partial class HighlightHandle
	{
		private void FreeNative() { Reset(); }
		/// <summary>
		/// The parameterless form releases the held highlight and leaves the handle null.
		/// </summary>
		public unsafe void Reset() { Reset((dorrezo.Highlight*)null); }
		public unsafe void Reset(int ptr) { Reset((dorrezo.Highlight*)ptr); }

		public unsafe void Reset(dorrezo.Highlight* ptr)
		{
			dorrezo.Highlight* old = fPtr;
			if (ptr != old)
			{
				fPtr = ptr;
				if (old != null)
					Module1.delete(old);
			}
		}
	}

	internal partial class ToolTipInfoHandle
	{
		private void FreeNative() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((ToolTip_Info*)ptr); }
	}

	internal partial class PictureBookSearchResultsHandle
	{
		private void FreeNative() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((VBKPictureBook.SearchResults*)ptr); }
	}

	internal partial class FileInfoHandle
	{
		private void FreePointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((VBKFileInfo*)ptr); }
	}

	internal partial class NativeSharedPtr
	{
		private void FreePointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((boost.NativeSharedPointer*)ptr); }
	}

	internal partial class NativeWeakPtr
	{
		private void FreePointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((boost.NativeWeakPointer*)ptr); }
	}

	internal partial class NativeLocation
	{
		private void FreePointer() { Reset(); }
		public unsafe void Reset(int ptr) { Reset((dorrezo.OPDFLocation*)ptr); }
	}

	internal partial class NativeResource
	{
		private void FreePointer() { Reset(); }
	}

	internal partial class NativePdfView
	{
		private void FreePointer() { Reset(); }

		public unsafe void Reset(dorrezo.PDFView* ptr)
		{
			dorrezo.PDFView* old = fPtr;
			if (ptr != old)
			{
				fPtr = ptr;
				if (old != null)
					Module1.delete(old);
			}
		}
	}

	internal partial class VstiLinkHandle
	{
		private void FreePointer() { Reset(); }

		public unsafe void Reset(VSTILink* ptr)
		{
			VSTILink* old = fPtr;
			if (ptr != old)
			{
				fPtr = ptr;
				if (old != null)
					Module1.delete(old);
			}
		}
	}

	internal partial class MarkerHandle
	{
		private void FreePointer() { Reset(); }

		public unsafe void Reset(dorrezo.Marker* ptr)
		{
			dorrezo.Marker* old = fPtr;
			if (ptr != old)
			{
				fPtr = ptr;
				if (old != null)
					Module1.delete(old);
			}
		}

		/// <summary>
		/// Every marker a wrapper holds is its own copy, so both kinds of release free it.
		/// </summary>
		public void Reset(bool defaultRelease) { Reset(); }
	}

	internal partial class EventObserverHandle
	{
		/// <summary>
		/// Registers inTarget with the engine's notifier.
		/// </summary>
		public unsafe EventObserverHandle(IEventObserver inTarget)
		{
			// The new observer is stored directly, since a fresh handle has nothing to free.
			fPtr = EventObserver.New(inTarget);
		}

		private void FreePointer() { Reset(); }

		/// <summary>
		/// Freeing an observer unregisters it, so no note reaches its target afterwards.
		/// </summary>
		public unsafe void Reset(EventObserver* ptr)
		{
			EventObserver* old = fPtr;
			if (ptr != old)
			{
				fPtr = ptr;
				if (old != null)
					EventObserver.Delete(old);
			}
		}

		public unsafe void Reset() { Reset((EventObserver*)null); }
		public unsafe void Reset(int ptr) { Reset((EventObserver*)ptr); }
		/// <summary>
		/// Both release kinds unregister the observer, the same as the parameterless Reset.
		/// </summary>
		public void Reset(bool defaultRelease) { Reset(); }
	}
}
