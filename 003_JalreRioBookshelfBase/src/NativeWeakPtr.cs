/*
 * Owns one NativeWeakPointer, created either empty or from a raw pointer. When Reset replaces or
 * clears it, the embedded weak_count is destroyed before the object is deleted. Get and HasRef
 * report the pointer without throwing, while member access throws ObjectDisposedException on null.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal unsafe partial class NativeWeakPtr : System.IDisposable
	{
		unsafe boost.NativeWeakPointer* fPtr;

		private void DestroyOnFinalize()
		{
			FreePointer();
		}


		public unsafe  boost.NativeWeakPointer* Release()
		{
			boost.NativeWeakPointer* s = fPtr;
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



		public unsafe NativeWeakPtr(boost.NativeWeakPointer* ptr)
		{
			fPtr = ptr;
		}




		public unsafe NativeWeakPtr()
		{
			fPtr = null;
		}




		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe boost.NativeWeakPointer* op_MemberSelection(NativeWeakPtr inst)
		{
			boost.NativeWeakPointer* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		public unsafe boost.NativeWeakPointer* Get()
		{
			return fPtr;
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasRef()
		{
			bool s;
			if (fPtr == null)
			{
				s = false;
			}
			else
			{
				s = true;
			}
			return s;
		}


		public unsafe void Reset(boost.NativeWeakPointer* ptr)
		{
			if (ptr != fPtr)
			{
				boost.NativeWeakPointer* s = fPtr;
				fPtr = null;
				fPtr = ptr;
				if (s != null)
				{
					// The weak_count is reached 4 bytes into the object and is destroyed before
					// the memory holding it is deleted.
					Module1.DestroyWeakCount((boost.detail.weak_count*)((byte*)s + 4));
					Module1.delete(s);
				}
			}
		}

		/// <summary>
		/// Passing null clears a held pointer and leaves an empty wrapper unchanged, since null
		/// equals null.
		/// </summary>
		public unsafe void Reset()
		{
			Reset(null);
		}
	}
}
