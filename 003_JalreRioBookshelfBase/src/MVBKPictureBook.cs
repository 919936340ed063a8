/*
 * Keeps a static cache that maps each URL to a weak reference to its book. GetBook returns the
 * cached book if it is still alive and still has its native book. Otherwise it creates a new book
 * and replaces the entry. ReleaseBook raises BookRefReleasing on a live book through
 * ReleaseBookRef(true) and removes the entry.
 */
using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base
{
	public partial class MVBKPictureBook : IDisposable
	{
		/// <summary>
		/// The cache is created lazily by the first GetBook call, and its weak references do not
		/// keep books alive.
		/// </summary>
		private static Hashtable fNameBookMap;
		private readonly SharedPtrHandle fBook;

		internal unsafe void ReleaseBookRef(bool notify)
		{
			// The event is raised only while a native book is still attached, and only when notify
			// is true.
			if (fBook.HasRef() && NativeMethods.GetPictureBook(SharedPtrHandle.op_MemberSelection(fBook)) != null)
			{
				if (notify)
				{
					EventArgs e = System.EventArgs.Empty;
					// The handler is copied to a local first, so removing a handler between the
					// null check and the call cannot make the call fail.
					EventHandler<EventArgs> bookRefReleasing = BookRefReleasing;
					if (bookRefReleasing != null)
						bookRefReleasing(this, e);
				}
			}
		}

		public static MVBKPictureBook GetBook(string inURL)
		{
			if (fNameBookMap == null)
				fNameBookMap = new Hashtable();
			MVBKPictureBook book;
			if (fNameBookMap.ContainsKey(inURL))
			{
				WeakReference ref1 = fNameBookMap[inURL] as WeakReference;
				if (ref1.IsAlive)
				{
					book = ref1.Target as MVBKPictureBook;
					if (book != null && book.HasBookRef)
						return book;
				}
			}
			book = new MVBKPictureBook(inURL);
			WeakReference ref2 = new WeakReference(book, false);
			// Hashtable.Add throws on a duplicate key, so a stale entry is removed first.
			if (fNameBookMap.Contains(inURL))
				fNameBookMap.Remove(inURL);
			fNameBookMap.Add(inURL, ref2);
			return book;
		}

		public static void ReleaseBook(string inURL)
		{
			if (fNameBookMap != null && fNameBookMap.ContainsKey(inURL))
			{
				WeakReference ref1 = fNameBookMap[inURL] as WeakReference;
				if (ref1.IsAlive)
				{
					MVBKPictureBook book = ref1.Target as MVBKPictureBook;
					if (book != null && book.HasBookRef)
						book.ReleaseBookRef(true);
				}
				// The entry is dropped even when its book was already collected.
				fNameBookMap.Remove(inURL);
			}
		}

		public event EventHandler<EventArgs> BookRefReleasing;

		public unsafe bool HasBookRef
		{
			get
			{
				return fBook.HasRef() && NativeMethods.GetPictureBook(SharedPtrHandle.op_MemberSelection(fBook)) != null;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					Cleanup();
				}
				finally
				{
					((IDisposable)fBook).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
