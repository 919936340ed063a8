/*
 * Singleton that receives native HTTP notes and raises ExecRequest for each execute note. The
 * native observer handle is created in the private constructor. Dispose resets the handle and sets
 * the static fFinalized flag that Exists reports.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	// Forward native HTTP request notifications to .NET code
	public class MHttpRequestObserver : IEventObserver, IDisposable
	{
		const int kNoteNone = 0;
		/// <summary>
		/// The only note this observer handles.
		/// </summary>
		const int kHttpExec = 5100;

		public static MHttpRequestObserver Instance
		{
			get
			{
				if ( fInstance == null )
					throw new NullReferenceException();

				return fInstance;
			}
		}
		public static bool Exists
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return !fFinalized; }
		}

		public virtual unsafe void Notify( int inNote, void* ioParam )
		{
			// Note zero and null parameters are ignored before the switch.
			if ( inNote != kNoteNone && ioParam != null )
			{
				switch ( inNote )
				{
					case kHttpExec:
						// Each execute note gets its own MHttpRequest holding a separate reference
						// to the native request.
						HttpRequestEventArgs lArgs = new HttpRequestEventArgs( new MHttpRequest( (NativeRequestHandle*)ioParam ) );
						// Copying the delegate first keeps the call from failing if the last
						// handler unsubscribes after the null check.
						EventHandler<HttpRequestEventArgs> lExec = ExecRequest;
						if ( lExec != null )
							lExec( this, lArgs );
						break;

					default:break;
				}
			}
		}

		public event EventHandler<HttpRequestEventArgs> ExecRequest;
	
		readonly EventObserverHandle fObserver;

		unsafe void UnsafeRemoveGCListener()
		{
			fObserver.Reset( 0 );
			fFinalized = true;
		}

		void ManagedRemoveGCListener()
		{
			fFinalized = true;
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing )
			{
				try
				{
					UnsafeRemoveGCListener();
				}
				finally
				{
					fObserver.Dispose();
				}
			}
			else
			{ 
				// On this path only the flag is set and fObserver is left untouched.
				ManagedRemoveGCListener(); 
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Declared before fInstance, so it is already false when the constructor runs during
		/// static initialization.
		/// </summary>
		static bool fFinalized = false;
		static readonly MHttpRequestObserver fInstance = new MHttpRequestObserver();

		/// <summary>
		/// Private, so fInstance is the only instance there is.
		/// </summary>
		MHttpRequestObserver()
		{
			fObserver = new EventObserverHandle( this );
		}
	}
}
