/*
 * Wraps one native OPDFLocation pointer in a disposable object that owns it until Release hands it
 * off or Reset replaces it. The accessors throw ObjectDisposedException once the field is null, so
 * a released or reset wrapper fails at once instead of handing out null. Disposal and the
 * finalizer helper both go through FreePointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal unsafe partial class NativeLocation : System.IDisposable
	{
		unsafe dorrezo.OPDFLocation* fPtr;

		private void DestroyOnFinalize()
		{
			FreePointer();
		}


		/// <summary>
		/// Transfers ownership by returning the pointer and nulling the field, so a later Reset
		/// will not delete it and the accessors will throw.
		/// </summary>
		public unsafe  dorrezo.OPDFLocation* Release()
		{
			dorrezo.OPDFLocation* s = fPtr;
			fPtr = null;
			return s;
		}






		/// <summary>
		/// Both branches call FreePointer, so explicit disposal and finalization take the same
		/// path.
		/// </summary>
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



		public unsafe NativeLocation(dorrezo.OPDFLocation* ptr)
		{
			fPtr = ptr;
		}





		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe dorrezo.OPDFLocation* op_PointerDereference(NativeLocation inst)
		{
			dorrezo.OPDFLocation* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe dorrezo.OPDFLocation* op_MemberSelection(NativeLocation inst)
		{
			dorrezo.OPDFLocation* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		public unsafe dorrezo.OPDFLocation* GetRef()
		{
			dorrezo.OPDFLocation* s = fPtr;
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


		public unsafe void Reset(dorrezo.OPDFLocation* ptr)
		{
			// Passing the pointer already held does nothing; otherwise the old pointer is deleted
			// only after the field holds the new one. Example: holding A, Reset(B) stores B and
			// then deletes A, while Reset(A) leaves A untouched.
			if (ptr != fPtr)
			{
				dorrezo.OPDFLocation* s = fPtr;
				fPtr = null;
				fPtr = ptr;
				if (s != null)
				{
					Module1.delete(s);
				}
			}
		}

		public unsafe void Reset()
		{
			if (fPtr != null)
			{
				dorrezo.OPDFLocation* s = fPtr;
				fPtr = null;
				fPtr = null;
				if (s != null)
				{
					Module1.delete(s);
				}
			}
		}
	}
}
