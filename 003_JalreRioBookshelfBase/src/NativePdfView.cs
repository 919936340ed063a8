/*
 * Holds a native PDFView pointer that starts null and changes only through Reset. Member access
 * throws ObjectDisposedException while the field is null, and disposal in either mode calls
 * FreePointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal unsafe partial class NativePdfView : System.IDisposable
	{
		unsafe dorrezo.PDFView* fPtr;

		private void DestroyOnFinalize()
		{
			FreePointer();
		}


		public unsafe  dorrezo.PDFView* Release()
		{
			dorrezo.PDFView* s = fPtr;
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



		public unsafe NativePdfView()
		{
			fPtr = null;
		}




		/// <summary>
		/// Throws rather than returning null, so a call through an empty wrapper fails at the
		/// access point.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static unsafe dorrezo.PDFView* op_MemberSelection(NativePdfView inst)
		{
			dorrezo.PDFView* s = inst.fPtr;
			if (s == null)
			{
				throw new System.ObjectDisposedException(string.Empty);
			}
			return s;
		}




		/// <summary>
		/// Clears the view by passing null to the pointer overload of Reset.
		/// </summary>
		public unsafe void Reset()
		{
			Reset(null);
		}
	}
}
