/*
 * Wraps a native figure manager built from a book's native reference, so .NET code can filter a
 * book's figures and read their scopes, outlines, element IDs and counts. Manager-wide calls pass
 * fManager's reference. Per-figure calls first fetch a native figure pointer by index through
 * unsafeFigureManager.gFigure. Dispose resets the handle before disposing it.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	// Manages figures in a book
	public class MFigureManager : IDisposable
	{
		/// <summary>
		/// Owns the native manager; it is readonly, so the only way it is released is through
		/// Dispose.
		/// </summary>
		readonly NativeFigureManager fManager;
		MLormeFen fBook;

		public unsafe MFigureManager( MLormeFen inBook )
		{
			fBook = inBook;
			// The book is kept only so the Book property can return it; the native manager is
			// built from the book's reference.
			fManager = new NativeFigureManager( Module1.NewFigureManager( inBook.LormeFenRef() ) );
		}

		/// <summary>
		/// Keeps the figures whose title or caption holds inText; empty text keeps all.
		/// </summary>
		public unsafe void Filter( string inText ) { Module1.FilterFigures( fManager.GetRef(), inText ); }

		/// <summary>
		/// The sections holding figures: section element ID to title.
		/// </summary>
		public unsafe System.Collections.Generic.SortedDictionary<int, string> GetScope() { return Module1.FigureScopes( fManager.GetRef() ); }

		/// <summary>
		/// idx goes straight to gFigure with no range check here.
		/// </summary>
		public unsafe System.Collections.Generic.SortedDictionary<int, string> GetOutline( uint idx ) { return Module1.FigureOutline( unsafeFigureManager.gFigure( fManager, idx ) ); }

		public unsafe bool IsTable( uint idx ) { return Module1.FigureIsTable( unsafeFigureManager.gFigure( fManager, idx ) ); }

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if ( disposing )
			{
				try ///Dispose_unmanaged
				{
					// The handle is reset first, and the finally block still disposes it even if
					// the reset throws.
					UnsafeResetManager();
				}
				finally
				{
					fManager.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		unsafe void UnsafeResetManager()
		{
			fManager.Reset( 0 );
		}

		// Getters
		public static int FigureHeight { get { return (int)(double)unsafeFigureManager.gFigureHeight(); } }

		/// <summary>
		/// The native count is narrowed to int.
		/// </summary>
		public unsafe int FigureCount { get { return (int)unsafeFigureManager.gFigureCount( fManager ); } }

		public MLormeFen Book { get { return fBook; } }

		public unsafe int ScopeID
		{
			get { return unsafeFigureManager.gScopeID( fManager ); }
			set { unsafeFigureManager.sScopeID( fManager, value ); }
		}

		// Interface
		public unsafe MFigure MakeFigure( uint idx )
		{
			Figure* lunsafeFigure = unsafeFigureManager.gFigure( fManager, idx );
			// A null native figure gives a null MFigure rather than a wrapper, so callers must
			// check the result.
			return lunsafeFigure == null ? null : new MFigure( lunsafeFigure );
		}

		public unsafe int ElementID( uint idx )
		{
			return unsafeFigureManager.gElementID( fManager, idx );
		}
	}
}
