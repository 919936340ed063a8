/*
 * Keeps a native window-info handle together with the movie's base size and scale factors, and
 * drives the movie controller found at a fixed offset inside that info. Play, Rewind and
 * ResizeView do nothing while the controller is null.
 */
using System;

namespace JalreRio.Bookshelf.Base {
  public partial class MQTWindow : IDisposable {
    private readonly WindowInfoHandle fInfo;
    private float fWidth = 0.0f;
    private float fHeight = 0.0f;
    private float fScaleX = 0.0f, fScaleY = 0.0f;

    private unsafe void ReleaseInfo() { fInfo.Reset(0); }

    /// <summary>
    /// Full size is scale times base size, so a scale of 2 on a width of 320 gives 640. While the
    /// fields are still at zero, the result is 0.
    /// </summary>
    public float FullMovieWidth { get { return fScaleX * fWidth; } }
    public float FullMovieHeight { get { return fScaleY * fHeight; } }
    public unsafe float ControllerBarHeight {
      get { var result = 0.0f;
      // Without a controller pointer the bar height is 0. Otherwise the controller's height is
      // scaled, so 16 at a Y scale of 1.5 gives 24.
      if (NativeMethods.controllerPointer((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48)) != null)
        result = (float)(NativeMethods.controllerHeight(NativeMethods.getController((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48))) * fScaleY);
      return result;
    } }
    /// <summary>
    /// Either side at zero or below counts as audio only, so a 640 by 0 movie is audio only, as is
    /// the untouched 0 by 0 start.
    /// </summary>
    public bool AudioOnly { get { return (fWidth <= 0) || (fHeight <= 0); } }

    public unsafe void Play() {
      if (!NativeMethods.isControllerNull((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48)))
        NativeMethods.startController(NativeMethods.getController((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48)));
    }

    public unsafe void Rewind() {
      if (!NativeMethods.isControllerNull((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48)))
        NativeMethods.rewindController(NativeMethods.getController((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48)));
    }

    public unsafe void ResizeView() {
      if (!NativeMethods.isControllerNull((boost.NativeWindowInfo*)((byte*)WindowInfoHandle.op_MemberSelection(fInfo) + 48)))
        ResizeQTView();
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing)
        try { ReleaseInfo(); }
        finally { ((IDisposable)fInfo).Dispose(); }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
