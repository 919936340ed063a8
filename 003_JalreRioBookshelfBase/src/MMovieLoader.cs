/*
 * Wraps a native movie loader, built from a container file and a path, in a handle this object
 * owns. It answers whether the movie is empty, whether QuickTime can open it, and whether the user
 * should install QuickTime. Each query first checks that the handle holds a reference, so once the
 * loader is released it returns a fixed default instead of calling native code.
 */
using System;

namespace JalreRio.Bookshelf.Base {
  public class MMovieLoader : IDisposable {
    private readonly MovieLoaderHandle fLoader;

    /// <summary>
    /// A loader for the movie at inPath inside the container file inContainer.
    /// </summary>
    public unsafe MMovieLoader(string inContainer, string inPath) { fLoader = new MovieLoaderHandle(Module1.NewMovieLoader(inContainer, inPath)); }

    internal unsafe boost.NativeMovieLoader* GetLoader() { return fLoader.Get(); }

    private unsafe void ReleaseLoader() { fLoader.Reset(0); }

    public unsafe bool IsEmpty() {
      MovieLoaderHandle ipThis = fLoader; var result = true;
      // With no reference held, the movie counts as empty and true is returned.
      if (ipThis.HasRef())
        result = NativeMethods.isEmpty((boost.NativeMovie*)ipThis.GetRef());
      return result;
    }
    
    public unsafe bool CanQuickTimeOpen() {
      MovieLoaderHandle ipThis = fLoader; var result = false;
      if (ipThis.HasRef()) {
        var isEmpty = NativeMethods.isEmpty((boost.NativeMovie*)ipThis.GetRef());
        if (!isEmpty)
          result = NativeMethods.canQuickTimeOpen(fLoader.GetRef());
      }
      return result;
    }

    public unsafe bool ShouldUserInstallQuickTime() {
      MovieLoaderHandle ipThis = fLoader;
      if (ipThis.HasRef()) {
        var isEmpty = NativeMethods.isEmpty((boost.NativeMovie*)ipThis.GetRef()); 
        // The && chain stops early, so isDecryptable is asked only about a non-empty movie when
        // QuickTime is absent.
        if ((!isEmpty) && (!NativeMethods.hasQuickTime()) && NativeMethods.isDecryptable(fLoader.GetRef()))
          return true;
      }
      return false;
    }

    protected virtual void Dispose(bool disposing) {
      // ReleaseLoader resets the handle's pointer, and the finally block still disposes the handle
      // if that reset throws; the finalizer path does nothing.
      if (disposing)
        try { ReleaseLoader(); }
        finally { ((IDisposable)fLoader).Dispose(); }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
