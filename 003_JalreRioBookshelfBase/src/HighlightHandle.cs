using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using dorrezo;
namespace JalreRio.Bookshelf.Base
{
	internal partial class HighlightHandle : IDisposable
	{
		#region Constructors
        //
        // Taking ownership constructor
        //
        public unsafe HighlightHandle(dorrezo.Highlight* ptr)
        {
            // The handle now owns ptr and frees it through FreeNative on Dispose, so the caller
            // must not free it as well.
            fPtr = ptr;
        }

        #endregion

        #region Dispose
        private void delete()
        {
            FreeNative();
        }
        #endregion Dispose

        #region Operators

        /// <summary>
        /// Do a safe dereference of the pointer.  If the contained raw C++ pointer is NULL, then 
        /// an ObjectDisposedException will be thrown.
        /// </summary>
        public static unsafe dorrezo.Highlight* op_PointerDereference(HighlightHandle inst)
		{
			dorrezo.Highlight* readyPtr = inst.fPtr;
			if (readyPtr == (dorrezo.Highlight*)0)
				throw new ObjectDisposedException(String.Empty);
            return readyPtr;
		}

        /// <summary>
        /// Get the base C++ object pointer
        /// </summary>
        public static unsafe dorrezo.Highlight* op_MemberSelection(HighlightHandle inst)
        {
            dorrezo.Highlight* readyPtr = inst.fPtr;
            if (readyPtr == (dorrezo.Highlight*)0)
                throw new ObjectDisposedException(String.Empty);
            return readyPtr;
        }

        #endregion Operators
    
        #region Methods
        /// <summary>
        /// Get the pointer
        /// </summary>
        /// <returns>The contained raw C++ pointer.</returns>
        public unsafe dorrezo.Highlight* Get()
        {
            return fPtr;
        }

        /// <summary>
        /// Do a safe get of the pointer.  If the contained raw C++ pointer is NULL, then an 
        /// ObjectDisposedException will be thrown.
        /// </summary>
        public unsafe dorrezo.Highlight* GetRef()
        {
            dorrezo.Highlight* readyPtr = fPtr;
			if (readyPtr == (dorrezo.Highlight*)0) 
				throw new ObjectDisposedException(String.Empty);
            return readyPtr;
        }

        /// <summary>
        /// Gets the value of the pointer and sets the containing instance relinquishes control of the pointer.
        /// </summary>
        /// <returns>The contained raw C++ pointer.</returns>
        public unsafe dorrezo.Highlight* Release()
        {
            dorrezo.Highlight* returnValue = fPtr;
            fPtr = (dorrezo.Highlight*)0;
            return returnValue;
        }

        /// <returns>Whether the instance has a valid pointer.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
            // The pointer is cast to Int32 for the test, which keeps only the low 32 bits of the
            // address.
            return (0 != (Int32)fPtr);
        }

        #endregion Methods

        #region Destructors
        /// <summary>
        /// Both branches free the native object, so finalizer and explicit Dispose release it the
        /// same way.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
	        if (disposing)
	        {
		        FreeNative();
	        }
	        else
	        {
		        FreeNative();
	        }
    	}

	    public void Dispose()
	    {
            Dispose(true);
	        // The native object is already freed, so the finalizer would have no work left.
	        GC.SuppressFinalize(this);
    	}
        #endregion Destructors

        #region Private Variables
        private unsafe dorrezo.Highlight *fPtr;
        #endregion Private Variables
    }
}
