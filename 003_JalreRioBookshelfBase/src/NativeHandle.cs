using System;
using System.Runtime.InteropServices;
using JalreRioNative;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// The auto-pointer template behind the handle classes: sole owner of one native object, which
	/// Reset and Dispose free. Null means empty; op_MemberSelection and GetRef throw
	/// ObjectDisposedException on an empty handle.
	/// </summary>
	internal unsafe abstract class NativeHandle<T> : IDisposable where T : unmanaged
	{
		private T* fPtr;

		protected NativeHandle(T* ptr) { fPtr = ptr; }

		public static T* op_MemberSelection(NativeHandle<T> inst)
		{
			T* result = inst.fPtr;
			if (result == null)
				throw new ObjectDisposedException(string.Empty);
			return result;
		}

		public static T* op_PointerDereference(NativeHandle<T> inst) { return op_MemberSelection(inst); }

		public T* Get() { return fPtr; }

		public T* GetRef() { return op_MemberSelection(this); }

		[return: MarshalAs(UnmanagedType.U1)]
		public bool HasRef() { return fPtr != null; }

		/// <summary>
		/// The caller takes ownership; the handle is left empty.
		/// </summary>
		public T* Release()
		{
			T* result = fPtr;
			fPtr = null;
			return result;
		}

		/// <summary>
		/// Passing the pointer already held does nothing; otherwise the new pointer is stored before
		/// the old object is freed.
		/// </summary>
		public void Reset(T* ptr)
		{
			T* old = fPtr;
			if (ptr != old)
			{
				fPtr = ptr;
				if (old != null)
					Free(old);
			}
		}

		public void Reset() { Reset(null); }

		/// <summary>
		/// C++ callers wrote Reset(0) for Reset(nullptr).
		/// </summary>
		public void Reset(int ptr) { Reset((T*)ptr); }

		protected virtual void Free(T* ptr) { Module1.delete(ptr); }

		public void Dispose()
		{
			Reset();
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Holder of a native shared pointer: the shared count 4 bytes in is released before the
	/// holder itself is deleted.
	/// </summary>
	internal unsafe abstract class NativeSharedHandle<T> : NativeHandle<T> where T : unmanaged
	{
		protected NativeSharedHandle(T* ptr) : base(ptr) { }

		protected override void Free(T* ptr)
		{
			Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)ptr + 4));
			Module1.delete(ptr);
		}
	}

	internal unsafe sealed class ViewHandle : NativeHandle<DashView>
	{
		public ViewHandle(DashView* ptr) : base(ptr) { }
		public DashView* m_Our { get { return Get(); } }
	}

	internal unsafe sealed class WindowInfoHandle : NativeHandle<WindowInfo>
	{
		public WindowInfoHandle(WindowInfo* ptr) : base(ptr) { }
	}

	internal unsafe sealed class TermsManagerHandle : NativeHandle<TermsManager>
	{
		public TermsManagerHandle(TermsManager* ptr) : base(ptr) { }
	}

	internal unsafe sealed class QuickLookupHandle : NativeHandle<QuickLookup>
	{
		public QuickLookupHandle(QuickLookup* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeRtfHandle : NativeHandle<RtfExporter>
	{
		public NativeRtfHandle(RtfExporter* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeReadStream : NativeHandle<ReadStream>
	{
		public NativeReadStream(ReadStream* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeNoteUpgrade : NativeHandle<NoteUpgrade>
	{
		public NativeNoteUpgrade(NoteUpgrade* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeLicenseUpdate : NativeHandle<LicenseUpdate>
	{
		public NativeLicenseUpdate(LicenseUpdate* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeHttpRequest : NativeSharedHandle<NativeRequestHandle>
	{
		public NativeHttpRequest(NativeRequestHandle* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeGlobalCollection : NativeHandle<GlobalCollection>
	{
		public NativeGlobalCollection(GlobalCollection* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeFigureManager : NativeHandle<FigureManager>
	{
		public NativeFigureManager(FigureManager* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeCollectionHandle : NativeHandle<Collection>
	{
		public NativeCollectionHandle(Collection* ptr) : base(ptr) { }
	}

	internal unsafe sealed class NativeBookmarkHandle : NativeHandle<DashBookmark>
	{
		public NativeBookmarkHandle(DashBookmark* ptr) : base(ptr) { }
	}

	internal unsafe sealed class MovieLoaderHandle : NativeHandle<boost.NativeMovieLoader>
	{
		public MovieLoaderHandle(boost.NativeMovieLoader* ptr) : base(ptr) { }
	}

	internal unsafe sealed class AutocompleteJobRef : NativeHandle<AutocompleteJob>
	{
		public AutocompleteJobRef(AutocompleteJob* ptr) : base(ptr) { }
	}

	internal unsafe sealed class BookListManagerRef : NativeHandle<BookListManager>
	{
		public BookListManagerRef(BookListManager* ptr) : base(ptr) { }
	}
}
