/*
 * Owns a single native BookItemsManager pointer and ties its lifetime to a disposable managed
 * object. Callers reach the object through op_MemberSelection, which fails once the pointer has
 * been cleared. Release hands ownership out without destroying anything. Both Reset overloads
 * destroy the previous object with DestroyBookItemsManager and then delete it. Dispose routes to
 * DestroyPointer and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
    internal partial class BookItemsHandle : IDisposable
    {
        /// <summary>
        /// Null means the handle owns nothing.
        /// </summary>
        private unsafe BookItemsManager* fPtr;

        public unsafe BookItemsHandle()
        {
            this.fPtr = default(BookItemsManager*);
        }

        public static unsafe BookItemsManager* op_MemberSelection(BookItemsHandle inst)
        {
            BookItemsManager* result = inst.fPtr;
            // A null pointer is reported as ObjectDisposedException, so a released or reset handle
            // fails here instead of being dereferenced.
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Clears the field before returning, so later Reset or Dispose calls on this handle will
        /// not destroy the returned object.
        /// </summary>
        public unsafe BookItemsManager* Release()
        {
            BookItemsManager* result = this.fPtr;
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

        /// <summary>
        /// The new pointer is stored before the old one is destroyed. Passing the pointer already
        /// held does nothing, so an object that stays referenced is never destroyed.
        /// </summary>
        public unsafe void Reset(BookItemsManager* ptr)
        {
            BookItemsManager* ptr2 = this.fPtr;
            if (ptr != ptr2)
            {
                this.fPtr = ptr;
                if (0 != (nint)ptr2)
                {
                    Module1.DestroyBookItemsManager(ptr2);
                    Module1.delete(ptr2);
                }
            }
        }

        /// <summary>
        /// Empties the handle and destroys the held object if there is one. An already empty handle
        /// is left unchanged.
        /// </summary>
        public unsafe void Reset()
        {
            BookItemsManager* ptr2 = this.fPtr;
            if (null != ptr2)
            {
                this.fPtr = null;
                if (0 != (nint)ptr2)
                {
                    Module1.DestroyBookItemsManager(ptr2);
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
