namespace JalreRio.Bookshelf.Base
{
    using System;
    using System.Runtime.InteropServices;

    public class MOReadStream: IDisposable
    {
        // Fields
        private readonly NativeReadStream fReadStream;

        // Methods
        private unsafe void Release()
        {
            fReadStream.Reset(null);
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The finally still disposes the handle if Reset throws. When disposing is false
                // nothing is released.
                try
                {
                    Release();
                }
                finally
                {
                    ((IDisposable)fReadStream).Dispose();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
