using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Each property looks up the native chooser on every call; nothing is cached on this side.
	/// </summary>
	public class MPrintRangeChooser : IDisposable
	{
		private readonly NativeSharedPtr fPtr;

		private void leave()
		{
			fPtr.Reset(0);
		}

		public unsafe bool HasPageLimit
		{
			get
			{
				return NativeMethods.HasPageLimit(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		public unsafe int PageLimit
		{
			get
			{
				return NativeMethods.GetPageLimit(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		public unsafe bool CanPrint
		{
			get
			{
				return NativeMethods.CanPrint(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		public unsafe int NumberOfPages
		{
			get
			{
				return NativeMethods.GetNumberOfPages(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
			// Setters pass values straight through; no check against IndexMax or PageLimit is made
			// here.
			set
			{
				NativeMethods.SetNumberOfPages(NativeMethods.GetRangeChooser(fPtr.GetRef()), value);
			}
		}

		public unsafe int FromIndex
		{
			get
			{
				return NativeMethods.GetFromIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
			set
			{
				NativeMethods.SetFromIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()), value);
			}
		}

		public unsafe int ToIndex
		{
			get
			{
				return NativeMethods.GetToIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
			set
			{
				NativeMethods.SetToIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()), value);
			}
		}

		public unsafe int IndexMax
		{
			get
			{
				return NativeMethods.GetIndexMax(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// fPtr is disposed in finally, so it is released even if resetting throws.
				try
				{
					leave();
				}
				finally
				{
					((IDisposable)fPtr).Dispose();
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
