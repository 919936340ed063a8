/*
 * Exposes one shared object that relays engine change notifications as a .NET event and turns the
 * engine's activity entries into MActivityInfo items on demand. The private constructor registers
 * the instance as an observer through an EventObserverHandle. Notify raises ActivityListChanged
 * for a single note code, so subscribers can then re-read ActivityInfoList. Disposing resets and
 * disposes the handle and sets a static flag that Exists reports.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	public class MActivityList : IEventObserver, IDisposable
	{
		[MarshalAs(UnmanagedType.U1)]
		private static bool fFinalized = false;

		private static readonly MActivityList fInstance = new MActivityList();

		private readonly EventObserverHandle fObserver;

		public event EventHandler<EventArgs> ActivityListChanged;

		private MActivityList()
		{
			fObserver = new EventObserverHandle(this);
		}

		/// <summary>
		/// The engine's activity log as MActivityInfo items, oldest first.
		/// </summary>
		public System.Collections.ArrayList ActivityInfoList
		{
			get
			{
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				// A new list is built on every read, so callers get a snapshot; each entry must
				// hold at least four strings or the indexing below throws.
				foreach (string[] entry in Module1.ActivityEntries())
				{
					list.Add(new MActivityInfo(entry[0], entry[1], entry[2], entry[3]));
				}
				return list;
			}
		}

		public static MActivityList Instance
		{
			get
			{
				if (fInstance == null)
				{
					throw new NullReferenceException();
				}
				return fInstance;
			}
		}

		public static bool Exists
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return !fFinalized;
			}
		}

		public virtual unsafe void Notify(int inNote, void* ioParam)
		{
			// Only note 6025 raises the event; every other note is ignored.
			if (inNote == 6025)
			{
				this.ActivityListChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		protected void raise_ActivityListChanged(object sender, EventArgs e)
		{
			this.ActivityListChanged?.Invoke(sender, e);
		}

		private void ReleaseObserver()
		{
			this.fObserver.Reset(defaultRelease: false);
			fFinalized = true;
		}

		private void MarkFinalized()
		{
			fFinalized = true;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseObserver();
				}
				finally
				{
					this.fObserver.Dispose();
				}
			}
			else
			{
				fFinalized = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
