/*
 * Owns one native ToolTip_Info pointer. The constructor takes the pointer and op_MemberSelection
 * exposes it. Reset swaps or clears it and tears down the old object, while Release gives it away
 * without any teardown. Dispose calls FreeNative on both of its paths.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using dorrezo;
namespace JalreRio.Bookshelf.Base
{
	internal partial class ToolTipInfoHandle : IDisposable
	{
		#region Constructors
        //
        // Taking ownership constructor
        //
        public unsafe ToolTipInfoHandle(ToolTip_Info* ptr)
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
        public static unsafe ToolTip_Info* op_MemberSelection(ToolTipInfoHandle inst)
        {
            ToolTip_Info* readyPtr = inst.fPtr;
            // This throws ObjectDisposedException when the handle is empty, as after Release or
            // Reset().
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

		public unsafe void Reset(ToolTip_Info* ptr)
		{
			// Resetting to the pointer that is already held does nothing, which keeps the live
			// object from being deleted.
			if (ptr != fPtr)
			{
				ToolTip_Info* last = fPtr;
				fPtr = (ToolTip_Info*)0;
				fPtr =  ptr;
				if (0 != (Int32)last)
				{
					// The old object is torn down in two steps. First the shared_count located 4
					// bytes past its start is destroyed, and then the object itself is passed to
					// Module1.delete.
					Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)last + 4));
					Module1.delete(last);
				}
			}
		}

		public unsafe void Reset()
		{
			// This goes through Reset(null), so a held object is deleted and the handle is left
			// empty; an empty handle stays unchanged.
			this.Reset((ToolTip_Info*)0);
		}

		/// <summary>
		/// Gets the value of the pointer and sets the containing instance relinquishes control of the pointer.
		/// </summary>
		/// <returns>The contained raw C++ pointer.</returns>
		public unsafe ToolTip_Info* Release()
		{
			ToolTip_Info* returnValue = fPtr;
			// After this the caller owns the object, and the handle holds null, so HasRef returns
			// false.
			fPtr = (ToolTip_Info*)0;
			return returnValue;
		}

		#endregion Methods

		#region Destructors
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
	        GC.SuppressFinalize(this);
    	}
        #endregion Destructors

        #region Private Variables
        private unsafe ToolTip_Info* fPtr;
        #endregion Private Variables
    }
}
