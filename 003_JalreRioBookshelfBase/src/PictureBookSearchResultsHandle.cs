/*
 * Owns one native VBKPictureBook.SearchResults pointer for managed callers. The constructor takes
 * the pointer, and op_MemberSelection and Get expose it. Reset swaps or drops it and passes the
 * old object to Module1.DeletingDestructor, while Release hands it back without deleting it.
 * Dispose and the private delete both call FreeNative.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using dorrezo;
namespace JalreRio.Bookshelf.Base
{
	internal partial class PictureBookSearchResultsHandle : IDisposable
	{
		#region Constructors
        //
        // Taking ownership constructor
        //
        public unsafe PictureBookSearchResultsHandle(VBKPictureBook.SearchResults* ptr)
        {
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
        /// Get the base C++ object pointer
        /// </summary>
        public static unsafe VBKPictureBook.SearchResults* op_MemberSelection(PictureBookSearchResultsHandle inst)
        {
            VBKPictureBook.SearchResults* readyPtr = inst.fPtr;
            // An empty handle, as after Release or Reset, throws ObjectDisposedException instead
            // of returning null.
            if (readyPtr == null)
                throw new ObjectDisposedException(String.Empty);
            return readyPtr;
        }
        #endregion Operators

        #region Methods
        /// <returns>Whether the instance has a valid pointer.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
            return (0 != (Int32)fPtr);
        }
		/// <summary>
		/// Get the pointer
		/// </summary>
		/// <returns>The contained raw C++ pointer.</returns>
		public unsafe VBKPictureBook.SearchResults* Get()
		{
			// Unlike op_MemberSelection, this returns null without throwing when nothing is held.
			return fPtr;
		}
		public unsafe void Reset(VBKPictureBook.SearchResults* ptr)
		{
			// Passing the pointer that is already held does nothing, so the object in use is never
			// deleted.
			if (ptr != fPtr)
			{
				VBKPictureBook.SearchResults* last = fPtr;
				fPtr = (VBKPictureBook.SearchResults*)0;
				// The new pointer is stored before the old one is deleted, so the handle never
				// keeps a deleted address.
				fPtr =  ptr;
				if (0 != (Int32)last)
				{
					Module1.DeletingDestructor(last, 1u);
				}
			}
		}
		public unsafe void Reset()
		{
			// With nothing held this does nothing; otherwise the held object is deleted and the
			// handle is left empty.
			if (0 != (Int32)fPtr)
			{
				VBKPictureBook.SearchResults* last = fPtr;
				fPtr = (VBKPictureBook.SearchResults*)0;
				fPtr = (VBKPictureBook.SearchResults*)0;
				if (0 != (Int32)last)
				{
					Module1.DeletingDestructor(last, 1u);
				}
			}
		}

		/// <summary>
		/// Gets the value of the pointer and sets the containing instance relinquishes control of the pointer.
		/// </summary>
		/// <returns>The contained raw C++ pointer.</returns>
		public unsafe VBKPictureBook.SearchResults* Release()
		{
			VBKPictureBook.SearchResults* returnValue = fPtr;
			// Clearing the field gives ownership to the caller, so later Reset calls will not
			// delete this object.
			fPtr = (VBKPictureBook.SearchResults*)0;
			return returnValue;
		}

		#endregion Methods

		#region Destructors
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
	        // Both branches call FreeNative, so cleanup is the same whichever value disposing has.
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
	        GC.SuppressFinalize(this);
    	}
        #endregion Destructors

        #region Private Variables
        private unsafe VBKPictureBook.SearchResults* fPtr;
        #endregion Private Variables
    }
}
