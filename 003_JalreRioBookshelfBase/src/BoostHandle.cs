/*
 * Wraps a native boost.SharedHandle pointer in a disposable managed object that owns it. Access
 * goes through GetRef, op_PointerDereference or op_MemberSelection, and each throws
 * ObjectDisposedException when the pointer is null. Release detaches the pointer without cleanup.
 * Resetting tears down the old object in two steps: it destroys the shared_count reached 4 bytes
 * into the object, then deletes the object itself.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
    internal partial class BoostHandle : IDisposable
    {
        private unsafe boost.SharedHandle* fPtr;

        public static unsafe boost.SharedHandle* op_PointerDereference(BoostHandle inst)
        {
            boost.SharedHandle* result = inst.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Same null check as the operator forms, so a released handle throws instead of returning
        /// null.
        /// </summary>
        public unsafe boost.SharedHandle* GetRef()
        {
            boost.SharedHandle* result = this.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        public unsafe boost.SharedHandle* Release()
        {
            boost.SharedHandle* result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
            int num;
            if (0 != (nint)this.fPtr)
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            return (byte)num != 0;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyPointer();
                return;
            }
            DestroyPointer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Takes ownership of ptr as given. Null yields an empty handle on which the accessors
        /// throw.
        /// </summary>
        public unsafe BoostHandle(boost.SharedHandle* ptr)
        {
            this.fPtr = ptr;
        }

        public unsafe BoostHandle()
        {
            this.fPtr = default(boost.SharedHandle*);
        }

        public static unsafe boost.SharedHandle* op_MemberSelection(BoostHandle inst)
        {
            boost.SharedHandle* result = inst.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// The new pointer is stored before the old one is torn down, so the field never refers to
        /// freed memory. The equality check stops Reset(current) from destroying the object it
        /// would keep.
        /// </summary>
        public unsafe void Reset(boost.SharedHandle* ptr)
        {
            if (ptr != this.fPtr)
            {
                boost.SharedHandle* ptr2 = this.fPtr;
                this.fPtr = null;
                this.fPtr = ptr;
                if (0 != (nint)ptr2)
                {
                    // The shared count is destroyed before delete frees the object's storage.
                    Module1.DestroySharedCount((boost.detail.shared_count*)((nint)ptr2 + 4));
                    Module1.delete(ptr2);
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
