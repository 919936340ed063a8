/*
 * Wraps a native location handle and reads or writes its fields straight from the native memory:
 * an int page index at byte offset 4, and float X and Y at offsets 8 and 12. Every accessor checks
 * HasRef first, so a released handle gives -1 for Page, 0 for X and Y, and ignores any write.
 * Dispose calls Reset(0) before disposing the handle itself.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
	public partial class MPDFLocation : IComparable, IDisposable
	{
		private readonly NativeLocation fLoc;

		private void Cleanup()
		{
			fLoc.Reset(0);
		}

		/// <summary>
		/// Packs the page into the high 16 bits and adds the truncated Y, so page 3 with Y 120.7
		/// gives 3 &lt;&lt; 16 = 196608, plus 120, which is 196728. Without a handle the result is
		/// -1.
		/// </summary>
		public unsafe int Position
		{
			get
			{
				int num = -1;
				if (fLoc.HasRef())
				{
					int pageIndex;
					if (fLoc.HasRef())
						pageIndex = *(int*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 4);
					else
						pageIndex = -1;
					num = pageIndex << 16;
					float positionY;
					if (fLoc.HasRef())
						positionY = *(float*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 12);
					else
						positionY = 0f;
					num += (int)positionY;
				}
				return num;
			}
		}

		public unsafe int Page
		{
			get
			{
				return fLoc.HasRef() ? *(int*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 4) : -1;
			}
			set
			{
				if (!fLoc.HasRef())
					return;
				*(int*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 4) = value;
			}
		}

		public unsafe float PositionX
		{
			get
			{
				return fLoc.HasRef() ? *(float*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 8) : new float();
			}
			set
			{
				if (!fLoc.HasRef())
					return;
				*(float*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 8) = value;
			}
		}

		public unsafe float PositionY
		{
			get
			{
				return fLoc.HasRef() ? *(float*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 12) : new float();
			}
			set
			{
				if (!fLoc.HasRef())
					return;
				*(float*)((IntPtr)NativeLocation.op_MemberSelection(fLoc) + 12) = value;
			}
		}

		public unsafe bool IsEmpty()
		{
			// A released handle also counts as empty.
			return !fLoc.HasRef() || NativeMethods.IsLocationEmpty(NativeLocation.op_MemberSelection(fLoc));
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
					((IDisposable)fLoc).Dispose();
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
