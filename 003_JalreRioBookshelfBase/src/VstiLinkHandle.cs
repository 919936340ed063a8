/*
 * Owns one raw VSTILink pointer. It starts empty; op_MemberSelection returns the pointer or throws
 * ObjectDisposedException when empty; Release hands the pointer to the caller and empties the
 * handle; and Reset() passes null to the overload that takes a pointer. Dispose and Destroy both
 * leave cleanup to FreePointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal partial class VstiLinkHandle : System.IDisposable
	{
		private unsafe VSTILink* fPtr;

        /// <summary>
        /// Disposal is delegated to FreePointer.
        /// </summary>
        private void Destroy()
        {
			FreePointer();
		}

        /// <summary>
        /// From here the caller owns the pointer and the handle keeps null.
        /// </summary>
        public unsafe VSTILink* Release()
        {
                VSTILink* pt;
                pt = fPtr;
                fPtr = null;
                return pt;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // FreePointer runs whatever the flag, so both dispose paths free the pointer the same
            // way.
            if (disposing)
            {
                FreePointer();
            }
            else
                FreePointer();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public VstiLinkHandle() 
        {
            unsafe
            {
                fPtr = null;
            }
        }


        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe VSTILink* op_MemberSelection(VstiLinkHandle inst)
        {
            VSTILink* ptr;
            ptr = inst.fPtr;
            // A new handle fails here until a pointer is set, since the constructor leaves the
            // field null.
            if (ptr == null)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return ptr;
        }


        public unsafe void Reset()
        {
            Reset(null);
        }
	}
}
