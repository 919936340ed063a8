/*
 * Owns one raw DashLormeFen_Info pointer for managed code. Callers read it through
 * op_MemberSelection, take it away with Release, or swap it with Reset, which tears down the old
 * native object first. Dispose and Destroy both leave cleanup to FreePointer, and Dispose also
 * suppresses finalization. After Release or Reset(null) the field is null, so HasRef returns false
 * and op_MemberSelection throws.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	internal partial class BookInfoHandle : System.IDisposable
	{
		private unsafe DashLormeFen_Info* fPtr;

        /// <summary>
        /// Disposal is delegated to FreePointer.
        /// </summary>
        private void Destroy()
        {
			FreePointer();
		}


        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe DashLormeFen_Info* op_MemberSelection(BookInfoHandle inst)
        {
								DashLormeFen_Info* pt;
                pt = inst.fPtr;
                // A null field means the pointer was released or reset, so access fails with
                // ObjectDisposedException instead of handing out a null pointer.
                if (pt == null)
                {
                        throw new ObjectDisposedException(string.Empty);
                }
                return pt;
        }


        /// <summary>
        /// The caller receives the pointer and becomes responsible for it, while this handle keeps
        /// null and no longer refers to that object.
        /// </summary>
        public unsafe DashLormeFen_Info* Release()
        {
                DashLormeFen_Info* pt;
                pt = fPtr;
                fPtr = null;
                return pt;
        }



        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
                    int obj;
                    // The result is true only while a pointer is held; the int and byte steps
                    // reduce it to a plain 0 or 1 for the one-byte marshalled return.
                    if (fPtr != null)
                    {
                            obj = 1;
                    }
                    else
                    {
                            obj = 0;
                    }
                    return (byte)obj != 0;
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
        public unsafe BookInfoHandle(DashLormeFen_Info* ptr)
        {
            fPtr = ptr;
        }



        public unsafe void Reset(DashLormeFen_Info* ptr)
        {
			// Passing the pointer already held does nothing; without this check that object would
			// be destroyed and then kept as the current pointer.
			if (ptr!=fPtr)
			{
                DashLormeFen_Info* previous;
                previous = fPtr;
                // The field moves to the new pointer before the old object is torn down, so the
                // handle never refers to an object that is being destroyed.
                fPtr = null;
                fPtr = ptr;
                if (previous != null)
                {
                    // The shared count sits 4 bytes into the object and is destroyed before the
                    // object itself is deleted.
                    Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)previous + 4));
                    Module1.delete(previous);
                }
			}
		}

		/// <summary>
		/// Destroys any held object and leaves the handle empty.
		/// </summary>
		public unsafe void Reset()
		{
			Reset(null);
		}
	}
	
}
