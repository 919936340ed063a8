using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using boost;
namespace JalreRio.Bookshelf.Base
{
	internal partial class SharedPtrHandle : IDisposable
	{
		#region Constructors
		/// <summary>
		/// Takes ownership of ptr; the default constructor instead yields an empty handle whose
		/// HasRef is false.
		/// </summary>
		public unsafe SharedPtrHandle(SharedObject* ptr)
        {
            fPtr = ptr;
        }

		public unsafe SharedPtrHandle()
		{
			fPtr = null;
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
        public static unsafe SharedObject* op_PointerDereference(SharedPtrHandle inst)
		{
			SharedObject* readyPtr = inst.fPtr;
			if (readyPtr == null)
				throw new ObjectDisposedException(String.Empty);
            return readyPtr;
		}

        /// <summary>
        /// Get the base C++ object pointer
        /// </summary>
        public static unsafe SharedObject* op_MemberSelection(SharedPtrHandle inst)
        {
            SharedObject* readyPtr = inst.fPtr;
            if (readyPtr == null)
                throw new ObjectDisposedException(String.Empty);
            return readyPtr;
        }

        #endregion Operators
    
        #region Methods
        /// <summary>
        /// Do a safe get of the pointer.  If the contained raw C++ pointer is NULL, then an 
        /// ObjectDisposedException will be thrown.
        /// </summary>
        public unsafe SharedObject* GetRef()
        {
            SharedObject* readyPtr = fPtr;
			if (readyPtr == null) 
				throw new ObjectDisposedException(String.Empty);
            return readyPtr;
        }

        /// <summary>
        /// Gets the value of the pointer and sets the containing instance relinquishes control of the pointer.
        /// </summary>
        /// <returns>The contained raw C++ pointer.</returns>
        public unsafe SharedObject* Release()
        {
            SharedObject* returnValue = fPtr;
            fPtr = null;
            return returnValue;
        }

        /// <returns>Whether the instance has a valid pointer.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
            return (0 != (Int32)fPtr);
        }
		/// <summary>
		/// Replaces the held object; the old one has its shared count released and its memory
		/// freed, and passing the current pointer leaves it untouched.
		/// </summary>
		public unsafe void Reset(SharedObject* ptr)
		{
			if (ptr != fPtr)
			{
				SharedObject* last = fPtr;
				// Clearing the field first means the handle never points at an object in the
				// middle of being freed.
				fPtr = (SharedObject*)0;
				fPtr =  ptr;
				if (0 != (Int32)last)
				{
					// The shared count sits 4 bytes past the object start and must be released
					// before the block that holds it is deleted.
					Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)last + 4));
					Module1.delete(last);
				}
			}
		}
		public unsafe void Reset()
		{
			// Equivalent to Reset(null): frees the current object and leaves the handle empty.
			this.Reset((SharedObject*)0);
		}

		#endregion Methods

		#region Destructors
		/// <summary>
		/// Explicit disposal and finalization release the native object the same way.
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
	        GC.SuppressFinalize(this);
    	}
        #endregion Destructors

        #region Private Variables
        private unsafe SharedObject *fPtr;
        #endregion Private Variables
    }
}
