/*
 * Owns a native TableOfContents pointer. Get returns it unchecked, op_MemberSelection throws
 * ObjectDisposedException when it is null, and Release detaches it. Reset delegates to
 * Reset(null), and Dispose to DestroyPointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
    internal partial class TocHandle : IDisposable
    {
        private unsafe TableOfContents* fPtr;

        public unsafe TableOfContents* Get()
        {
            return this.fPtr;
        }

        /// <summary>
        /// Leaves the handle empty, so later Reset or Dispose calls will not touch the returned
        /// table.
        /// </summary>
        public unsafe TableOfContents* Release()
        {
            TableOfContents* result = this.fPtr;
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

        public unsafe TocHandle()
        {
            this.fPtr = null;
        }

        public static unsafe TableOfContents* op_MemberSelection(TocHandle inst)
        {
            TableOfContents* result = inst.fPtr;
            if (0 == (nint)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Passes null to the one-argument overload, which empties the handle.
        /// </summary>
        public unsafe void Reset()
        {
            Reset(null);
        }
    }
}
