/*
 * Owns a single NativeObject pointer and frees the old one in two steps whenever Reset swaps or
 * clears it. Get returns the raw pointer even when it is null, while GetRef and the operator
 * methods throw ObjectDisposedException on null, so callers either check HasRef first or rely on
 * the exception. Release gives up ownership without freeing anything. Both dispose paths and the
 * finalizer helper call FreePointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal unsafe partial class NativeResource : System.IDisposable
	{
		unsafe boost.NativeObject* fPtr;

		private void DestroyOnFinalize()
		{
			FreePointer();
		}


		public unsafe  boost.NativeObject* Release()
		{
			boost.NativeObject* s = fPtr;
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



		public unsafe NativeResource(boost.NativeObject* ptr)
		{
			fPtr = ptr;
		}





		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe boost.NativeObject* op_PointerDereference(NativeResource inst)
		{
			boost.NativeObject* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe boost.NativeObject* op_MemberSelection(NativeResource inst)
		{
			boost.NativeObject* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		/// <summary>
		/// Unchecked accessor that may return null; test HasRef first, or use GetRef when null
		/// should be an error.
		/// </summary>
		public unsafe boost.NativeObject* Get()
		{
			return fPtr;
		}



		public unsafe boost.NativeObject* GetRef()
		{
			boost.NativeObject* s = fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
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


		/// <summary>
		/// Does nothing when given the pointer already held, which keeps Reset(Get()) from
		/// destroying the live object.
		/// </summary>
		public unsafe void Reset(boost.NativeObject* ptr)
		{
			if (ptr != fPtr)
			{
				boost.NativeObject* s = fPtr;
				fPtr = null;
				fPtr = ptr;
				if (s != null)
				{
					// The old object goes through DestroyNativeObject before its memory is deleted; this
					// order is kept in both Reset overloads.
					Module1.DestroyNativeObject(s);
					Module1.delete(s);
				}
			}
		}

		/// <summary>
		/// Does nothing on an empty wrapper; otherwise the field is nulled before the object is
		/// destroyed.
		/// </summary>
		public unsafe void Reset()
		{
			if (fPtr != null)
			{
				boost.NativeObject* t = fPtr;
				fPtr = null;
				fPtr = null;
				if (t != null)
				{
					Module1.DestroyNativeObject(t);
					Module1.delete(t);
				}
			}
		}
	}
}
