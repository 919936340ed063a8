/*
 * Owns a native terms-manager handle and an optional book, which starts null. Disposing resets the
 * handle's pointer, then disposes the handle even if that reset throws.
 */
using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base {
  public partial class MTermsManager : IDisposable {
    private readonly TermsManagerHandle fMgr;
    private MLormeFen fBook = null;

    private unsafe void ReleaseManager() { fMgr.Reset(0); }

    public MLormeFen Book { get { return fBook; } }
    public int TermHeight(int ipHDC, float inFontSize) { return (int) NativeMethods.termHeight(); }

    /// <summary>
    /// Passes an empty string to the overload that takes a string.
    /// </summary>
    public static ArrayList GetDefinedDictionaries() { return GetDefinedDictionaries(string.Empty); }

    protected virtual void Dispose(bool disposing) {
      if (disposing)
        try { ReleaseManager(); }
        finally { ((IDisposable)fMgr).Dispose(); }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
