/*
 * Wraps a native file-info record for one book, given as a URL or path. The constructor first asks
 * the asset manager for a file reference and builds the native record from that reference's full
 * path. If no reference is found, it uses the raw string instead. The Is and Book queries read
 * that record through the handle. The Create methods ignore the record and open the book from the
 * stored original string. Dispose drops the record and then the handle.
 */
using System;
using System.Runtime.InteropServices;
using JalreRioNative;

namespace JalreRio.Bookshelf.Base
{
    public class MVBKFileInfo : IDisposable
    {
        private readonly FileInfoHandle fInfo;
        private string fURL;

        /// <summary>
        /// The book file of a URL or path, found through the library folders.
        /// </summary>
        public unsafe MVBKFileInfo(string inURL)
        {
            fURL = inURL;
            MOFileRef file = MAssetManager.Instance.GetFileReference(inURL);
            fInfo = new FileInfoHandle();
            // When GetFileReference returns null, the unresolved inURL goes to the native side
            // unchanged.
            fInfo.Reset(Module1.NewFileInfo(file != null ? file.FullPath : inURL));
        }

        internal unsafe VBKFileInfo* Get() => fInfo.Get();

        /// <summary>
        /// Resetting the handle to zero drops the native record, so the query methods must not be
        /// called after this runs.
        /// </summary>
        private unsafe void ReleaseInfo() { fInfo.Reset(0); }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsLormeFen() => Module1.FileIsLormeFen(FileInfoHandle.op_MemberSelection(fInfo));

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsPictureBook() => Module1.FileIsPictureBook(FileInfoHandle.op_MemberSelection(fInfo));

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsReference() => Module1.FileIsReferenceOrDictionary(FileInfoHandle.op_MemberSelection(fInfo));

        /// <summary>
        /// This uses the same native check as IsReference, so the two always return the same value
        /// for one file.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsDictionary() => Module1.FileIsReferenceOrDictionary(FileInfoHandle.op_MemberSelection(fInfo));

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool BookIsValid() => Module1.FileIsValid(FileInfoHandle.op_MemberSelection(fInfo));

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool BookIsCorrupted() => Module1.FileIsCorrupted(FileInfoHandle.op_MemberSelection(fInfo));

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool BookIsMissing() => Module1.FileIsMissing(FileInfoHandle.op_MemberSelection(fInfo));

        /// <summary>
        /// This passes the URL as the caller gave it, not the resolved FullPath used for the native
        /// record.
        /// </summary>
        public MLormeFen CreateLormeFen() => MLormeFen.GetBook(fURL);

        public MVBKPictureBook CreateVBKPictureBook() => MVBKPictureBook.GetBook(fURL);

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally block disposes the handle even if ReleaseInfo throws. Disposing with
                // false does nothing here.
                try { ReleaseInfo(); }
                finally { ((IDisposable)fInfo).Dispose(); }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
