using System;

using System.Management;

namespace JalreRio.Bookshelf.Base
{
	// Disposable interface wrapper around struct MAXInteraction
	public sealed class MAXInteractionProxy : IDisposable
	{
		private readonly BoostRefHolder fProxy;

		/// <summary>
		/// Resets the held reference before the finally block disposes the holder, so the native
		/// object is released first.
		/// </summary>
		unsafe private void Cleanup()
		{
			fProxy.Reset(0);
		}

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
				
					// Cleanup anything allocated by us in this class that is
					// not reference counted.
					Cleanup();

				}
				finally
				{
					// Free anything serialized or marshalled that we may have done
					// in this class.
					fProxy.Dispose();
				}

			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};


	public class MRecentlyViewed : IEventObserver, IDisposable
	{
		/// <summary>
		/// Static, so once any instance is disposed or finalized, Exists reports false for the
		/// whole process.
		/// </summary>
		private static bool fFinalized = false;
		unsafe private RecentlyViewed* fRecentlyViewed;
		private readonly EventObserverHandle fObserver;
		private static readonly MRecentlyViewed fInstance = new MRecentlyViewed();

		unsafe private MRecentlyViewed()
		{
			fRecentlyViewed = Module1.RecentlyViewedList();
			fObserver = new EventObserverHandle(this);
		}

		/// <summary>
		/// The recently viewed items (MRecentItem), most recent first.
		/// </summary>
		unsafe public System.Collections.ArrayList ItemsList
		{
			get
			{
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				foreach (string url in Module1.RecentlyViewedItems(fRecentlyViewed).ToArray())
				{
					MRecentItem item = new MRecentItem();
					item.fURL = url;
					item.fTitle = MAssetManager.Instance.GetTitle(url);
					item.fMetaAssetID = MAssetManager.Instance.GetAssetID(url);
					list.Add(item);
				}
				return list;
			}
		}

		unsafe public void AddRecentItem(string inURL)
		{
			Module1.AddRecentlyViewed(fRecentlyViewed, inURL);
		}
		public event EventHandler RecentItemsChanged;

		public static MRecentlyViewed Instance
		{
			get
			{
				if (fInstance == null)
				{
					throw new NullReferenceException();
				}
				else
				{
					return fInstance;
				}
			}
		}

		public static bool Exists
		{
			get { return !fFinalized;}
		}

		unsafe public int Count
		{
			// Dereferences the native list with no null check, so read only while the native list
			// is attached.
			get { return (int)fRecentlyViewed->GetItems()->size(); }
		}

		public virtual unsafe void Notify(int inNote, void* ioParam)
		{
			switch(inNote)
			{
				// Only note 1010 raises RecentItemsChanged; every other note is ignored.
				case 1010:
				{
					// Copy to a local so an unsubscribe between the null check and the call cannot
					// leave a null delegate.
					EventHandler handler = RecentItemsChanged;

					EventArgs e = EventArgs.Empty;

					if(handler != null)
					{
						handler(this,e);
					}
					break;
				}
			}
		}

		unsafe private void Cleanup()
		{
			fObserver.Reset(0);
			fFinalized = true;
		}

		private void MarkFinalized() { fFinalized = true; }

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Cleanup anything allocated by us in this class that is
					// not reference counted.
					Cleanup();
				}
				finally
				{
					// Free anything serialized or marshalled that we may have done
					// in this class.
					fObserver.Dispose();
				}
			}
			else
			{
				// The finalizer path only sets the flag and touches no handle fields, since they
				// may already be finalized.
				fFinalized = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	};
}
