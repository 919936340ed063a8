/*
 * Tracks the global highlight collection and keeps a running count of highlights by watching add
 * and remove notes. The native collection memory and an observer handle are created in the
 * constructor and torn down together in Dispose. Each note updates Count before it is passed on to
 * Notes.Highlight together with the three events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	// Wrap the global highlight collection
	public class MGlobalCollection : IEventObserver, IDisposable
	{
		public event EventHandler<HighlightEventArgs> HighlightChanged;
		public event EventHandler<HighlightEventArgs> HighlightAdded;
		public event EventHandler<HighlightEventArgs> HighlightRemoved;

		readonly NativeGlobalCollection fGlobalCollection;
		readonly EventObserverHandle fObserver;
		int fCount;

		/// <summary>
		/// Watches every highlight; Count starts at the highlights there are now.
		/// </summary>
		public unsafe MGlobalCollection()
		{
			// Allocates raw native memory the size of a GlobalCollection; this wrapper owns it and
			// releases it in Dispose.
			fGlobalCollection = new NativeGlobalCollection( (GlobalCollection*)NativeHeap.Alloc( sizeof( GlobalCollection ) ) );
			fObserver = new EventObserverHandle( this );
			// The predicate accepts every ID, so the starting count is the number of all
			// highlights.
			fCount = Module1.HighlightIDs( n => true ).Count;
		}

		/// <summary>
		/// Keeps Count in step with the highlights added and removed.
		/// </summary>
		public unsafe void Notify( int inNote, void* ioParam )
		{
			// A remove note at zero leaves Count at 0, so a count of 0 followed by one remove note
			// still reads 0.
			if ( inNote == Notes.HighlightAdded )
				fCount++;
			else if ( inNote == Notes.HighlightRemoved && fCount > 0 )
				fCount--;
			// Count is already updated here, so anything this call triggers reads the new value.
			Notes.Highlight( this, inNote, ioParam, HighlightChanged, HighlightAdded, HighlightRemoved );
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing )
			{
				try
				{
					// Both handles are reset first. The nested finally blocks make sure the
					// observer and the collection are each disposed, in that order, even if an
					// earlier step throws.
					UnsafeRemoveGCListener();
				}
				finally
				{
					try ///Dispose_unmanaged
					{
						fObserver.Dispose();
					}
					finally
					{
						fGlobalCollection.Dispose();
					}
				}
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		unsafe void UnsafeRemoveGCListener()
		{
			fObserver.Reset( 0 );
			fGlobalCollection.Reset( 0 );
		}

		public int Count { get { return fCount; } }
	}
}
