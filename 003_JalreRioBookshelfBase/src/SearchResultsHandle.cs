/*
 * Owns one native LormeFen.SearchResults pointer on behalf of managed code. Get returns it
 * unchecked and possibly null, while op_MemberSelection throws ObjectDisposedException on null;
 * HasRef lets callers test first. Release detaches ownership. Both Reset overloads free the old
 * results through DeleteSearchResults with the flag 1.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
    internal partial class SearchResultsHandle : IDisposable
    {
        private unsafe LormeFen.SearchResults* fPtr;

        /// <summary>
        /// Unlike op_MemberSelection, this does no null check, so a caller holding a possibly empty
        /// handle can test HasRef first.
        /// </summary>
        public unsafe LormeFen.SearchResults* Get()
        {
            return this.fPtr;
        }

        public unsafe LormeFen.SearchResults* Release()
        {
            LormeFen.SearchResults* result = this.fPtr;
            this.fPtr = null;
            return result;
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

        public unsafe SearchResultsHandle()
        {
            this.fPtr = null;
        }

        public static unsafe LormeFen.SearchResults* op_MemberSelection(SearchResultsHandle inst)
        {
            LormeFen.SearchResults* result = inst.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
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
        /// The old pointer is captured and the field updated before deletion. When ptr equals the
        /// held pointer nothing happens, so results that stay referenced are never freed.
        /// </summary>
        public unsafe void Reset(LormeFen.SearchResults* ptr)
        {
            if (ptr != this.fPtr)
            {
                LormeFen.SearchResults* ptr2 = this.fPtr;
                this.fPtr = null;
                this.fPtr = ptr;
                if (0 != (nint)ptr2)
                {
                    Module1.DeleteSearchResults(ptr2, 1u);
                }
            }
        }

        /// <summary>
        /// Does nothing when the handle is already empty. Otherwise it clears the field first and
        /// then deletes the former results.
        /// </summary>
        public unsafe void Reset()
        {
            if (0 != (nint)this.fPtr)
            {
                LormeFen.SearchResults* ptr = this.fPtr;
                this.fPtr = null;
                this.fPtr = null;
                if (0 != (nint)ptr)
                {
                    Module1.DeleteSearchResults(ptr, 1u);
                }
            }
        }
    }
}
