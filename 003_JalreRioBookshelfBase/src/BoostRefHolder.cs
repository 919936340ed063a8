/*
 * Holds and owns one native boost.SharedRef pointer for managed code. Three accessors return it
 * and throw ObjectDisposedException when it is null. Release gives it up without cleanup. The
 * Reset overloads dispose of the previous object in two steps: they first destroy the shared_count
 * located 4 bytes into it, then delete it. Dispose forwards to DestroyPointer before suppressing
 * finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
    internal partial class BoostRefHolder : IDisposable
    {
        private unsafe boost.SharedRef* fPtr;

        /// <summary>
        /// After this, the holder is responsible for destroying ptr through Reset.
        /// </summary>
        public unsafe BoostRefHolder(boost.SharedRef* ptr)
        {
            this.fPtr = ptr;
        }

        public static unsafe boost.SharedRef* op_PointerDereference(BoostRefHolder inst)
        {
            boost.SharedRef* result = inst.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        public static unsafe boost.SharedRef* op_MemberSelection(BoostRefHolder inst)
        {
            boost.SharedRef* result = inst.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        public unsafe boost.SharedRef* GetRef()
        {
            boost.SharedRef* result = this.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Once this returns, the holder is empty and no longer destroys the returned object.
        /// </summary>
        public unsafe boost.SharedRef* Release()
        {
            boost.SharedRef* result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        /// <summary>
        /// Example: holding A, Reset(B) stores B and then destroys A, while Reset(A) leaves A
        /// untouched.
        /// </summary>
        public unsafe void Reset(boost.SharedRef* ptr)
        {
            boost.SharedRef* ptr2 = this.fPtr;
            if (ptr != ptr2)
            {
                this.fPtr = ptr;
                if (0 != (nint)ptr2)
                {
                    Module1.DestroySharedCount((boost.detail.shared_count*)((nint)ptr2 + 4));
                    Module1.delete(ptr2);
                }
            }
        }

        /// <summary>
        /// Empties the holder and destroys the held object if any. Calling it again does nothing,
        /// because the null check skips the teardown.
        /// </summary>
        public unsafe void Reset()
        {
            boost.SharedRef* ptr2 = this.fPtr;
            if (null != ptr2)
            {
                this.fPtr = null;
                if (0 != (nint)ptr2)
                {
                    Module1.DestroySharedCount((boost.detail.shared_count*)((nint)ptr2 + 4));
                    Module1.delete(ptr2);
                }
            }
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
    }
}
