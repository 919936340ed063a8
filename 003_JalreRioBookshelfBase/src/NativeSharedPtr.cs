/*
 * Owns one NativeSharedPointer and, when Reset replaces or clears it, tears down its embedded
 * shared_count before deleting the object's memory. GetRef and the dereference operator throw
 * ObjectDisposedException on null. Release hands the pointer to the caller without tearing
 * anything down.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal unsafe partial class NativeSharedPtr : System.IDisposable
	{
		unsafe boost.NativeSharedPointer* fPtr;

		private void DestroyOnFinalize()
		{
			FreePointer();
		}


		public unsafe  boost.NativeSharedPointer* Release()
		{
			boost.NativeSharedPointer* s = fPtr;
			fPtr = null;
			return s;
		}






		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{

			if (disposing)
			{
				FreePointer();
			}
			else
			{
				FreePointer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}



		public unsafe NativeSharedPtr(boost.NativeSharedPointer* ptr)
		{
			fPtr = ptr;
		}





		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe boost.NativeSharedPointer* op_PointerDereference(NativeSharedPtr inst)
		{
			boost.NativeSharedPointer* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		public unsafe boost.NativeSharedPointer* GetRef()
		{
			boost.NativeSharedPointer* s = fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}


		public unsafe void Reset(boost.NativeSharedPointer* ptr)
		{
			if (ptr != fPtr)
			{
				boost.NativeSharedPointer* s = fPtr;
				fPtr = null;
				fPtr = ptr;
				if (s != null)
				{
					// The shared_count is reached 4 bytes into the object and is destroyed while
					// that memory is still allocated, which is why this comes before delete.
					Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)s + 4));
					Module1.delete(s);
				}
			}
		}

		/// <summary>
		/// A held pointer never equals null, so it is torn down; an empty wrapper stays unchanged.
		/// </summary>
		public unsafe void Reset()
		{
			Reset(null);
		}
	}
}
