/*
 * Wraps native RTF-export, localization, note-collection, marker-observer and bookmark objects in
 * managed classes that implement IDisposable. Every class holds native handle objects and reaches
 * the native side through pointers taken from those handles, mostly via Module1 calls. On
 * Dispose(true) each class first resets its handles and then disposes them inside finally blocks,
 * so disposal proceeds even if a reset throws. MLocalizeStringRequest and MarkersObserver each
 * keep one static instance whose Exists flag turns false once it is released. Notify passes a
 * native resource name to Lookup, which raises LocalizeString and writes any non-empty answer back
 * into the native block.
 */
using System;
using JalreRioNative;

namespace JalreRio.Bookshelf.Base
{
  public partial class MAnnotationToRTF : IDisposable
  {
    /// <summary>
    /// Native RTF export object; Empty and ExportToFile read it through op_MemberSelection, and
    /// Dispose(true) resets it before disposing the handle.
    /// </summary>
    private readonly NativeRtfHandle fToRTF;
    /// <summary>
    /// Resets the handle to 0 so it no longer refers to the native object; Dispose(true) calls this
    /// before disposing the handle itself.
    /// </summary>
    private unsafe void ReleaseRtf()
    {
      fToRTF.Reset(0);
    }
    /// <summary>
    /// Returns the native emptiness test on the RTF object, marshalled as a one-byte boolean.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public unsafe bool Empty()
    {
      return Module1.RtfIsEmpty(NativeRtfHandle.op_MemberSelection(fToRTF));
    }
    public unsafe void ExportToFile()
    {
      // When Module1.RtfIsEmpty reports true (the same test Empty returns), no dialog is shown and
      // nothing is written.
      if (!Module1.RtfIsEmpty(NativeRtfHandle.op_MemberSelection(fToRTF)))
      {
        System.Windows.Forms.SaveFileDialog dialog;
        dialog = new System.Windows.Forms.SaveFileDialog();
        // The default file name comes from the shared lookup; if no LocalizeString handler
        // supplies text, Lookup returns string.Empty and the name box starts empty.
        dialog.FileName = MLocalizeStringRequest.Instance.Lookup("ExportedNotes");
        dialog.Filter = "Rich Text File (*.rtf)|*.rtf|Text File (*.txt)|*.txt";
        // FilterIndex is 1-based, so 1 preselects the RTF entry of the two-entry Filter string;
        // after the dialog closes it tells which entry the user kept.
        dialog.FilterIndex = 1;
        dialog.OverwritePrompt = true;
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          System.IO.StreamWriter writer;
          string text;
          // Index 1 (the .rtf filter) writes GetRTF output; any other index, here only 2 for .txt,
          // writes GetPlainText output.
          if (dialog.FilterIndex == 1)
          {
            text = this.GetRTF();
          }
          else
          {
            text = this.GetPlainText();
          }
          try
          {
            // OpenFile opens the chosen path for writing; exceptions from opening or from Write
            // land in the catch below rather than reaching the caller.
            writer = new System.IO.StreamWriter(dialog.OpenFile());
            writer.Write(text);
            writer.Close();
          }
          catch(System.Exception ex)
          {
            // Shows the exception text under a localized caption and returns normally, so
            // ExportToFile does not throw for file errors.
            System.Windows.Forms.MessageBox.Show(ex.Message, MLocalizeStringRequest.Instance.Lookup("OpenFileErrorMessage"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
          }
        }
      }
    }
    /// <summary>
    /// Only the disposing path touches the handle; the finally makes fToRTF.Dispose run even when
    /// the reset throws.
    /// </summary>
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        try
        {
          ReleaseRtf();
        }
        finally
        {
          fToRTF.Dispose();
        }
      }
    }

    /// <summary>
    /// SuppressFinalize tells the runtime to skip finalization, since the handle has already been
    /// released here.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  } /* MAnnotationToRTF */
} /* JalreRio::Bookshelf::Base */




namespace JalreRio.Bookshelf.Base
{
  /// <summary>
  /// Process-wide localization bridge: the constructor hands this instance to an
  /// EventObserverHandle, Notify turns native requests into Lookup calls, and LocalizeString
  /// subscribers supply the text.
  /// </summary>
  public sealed class MLocalizeStringRequest : IEventObserver, IDisposable
  {
    /// <summary>
    /// Multicast subscriber list that both Lookup and raise_LocalizeString invoke.
    /// </summary>
    private LocalizeStringEventHandler localizeStringHandler;
    /// <summary>
    /// Observer handle built around this instance in the constructor; reset and then disposed in
    /// Dispose(true).
    /// </summary>
    readonly private EventObserverHandle fObserver;
    public event LocalizeStringEventHandler LocalizeString
    {
      // Synchronized locks on this instance, so concurrent add and remove calls cannot lose a
      // Combine or Remove.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        localizeStringHandler = (LocalizeStringEventHandler)System.Delegate.Combine(localizeStringHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        localizeStringHandler = (LocalizeStringEventHandler)System.Delegate.Remove(localizeStringHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_LocalizeString(LocalizeStringEventArgs e)
    {
      // Copies the field so that a removal on another thread between the null test and the call
      // cannot make it null.
      var copy = localizeStringHandler;
      if(copy != null)
      {
        copy(e);
      }
    }





    /// <summary>
    /// Returns the instance created during static initialization; the null test throws instead of
    /// returning null.
    /// </summary>
    public static MLocalizeStringRequest Instance
    {
      get
      {
        if(fInstance == null)
        {
          throw new NullReferenceException();

        }
        return fInstance;
      }
    }
    /// <summary>
    /// Reads the static flag that ReleaseObserver and the non-disposing Dispose path set; nothing
    /// in the class sets it back to false, so after release Exists stays false.
    /// </summary>
    public static bool Exists
    {

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      get{ return !fFinalized; }
    }
    /// <summary>
    /// Handlers run in subscription order on the same args object, so the last one that writes
    /// LocalizedString wins; with no subscribers, or none that write, the result is string.Empty.
    /// </summary>
    public string Lookup(string inResourceName)
    {
      LocalizeStringEventArgs args;
      args = new LocalizeStringEventArgs();
      LocalizeStringEventHandler handler;
      // Removes every space, e.g. "Exported Notes" becomes "ExportedNotes"; a null name throws
      // here.
      var name = inResourceName.Replace(" ", string.Empty);
      args.Name = name;
      args.LocalizedString = string.Empty;
      handler = localizeStringHandler;
      if(handler != null)
      {
        handler(args);
      }
      return args.LocalizedString;
    }
    /// <summary>
    /// Acts only when inNote is 5000 and ioParam is non-null; every other note, including 0, is
    /// ignored.
    /// </summary>
    public unsafe void Notify(int inNote, void* ioParam)
    {
      const int LocalizeStringNote = 5000;
      if(inNote != 0)
      {

        if(ioParam != null)
        {
          if(inNote == LocalizeStringNote)
          {
            string localized;
            string resourceName;
            // Module1.fmt turns the native block at ioParam into the managed resource name passed
            // to Lookup.
            resourceName = Module1.fmt((ManagedBlock28*)ioParam);
            localized = this.Lookup(resourceName);
            // When Lookup returns empty, nothing is written back into the native block.
            if(!localized.Equals(string.Empty))
            {
              // Writes the localized text into the ustring16 that lies 28 bytes past ioParam in
              // the same block.
              Module1.SetUstring16Text(localized, (ustring16*)((nint)ioParam + 28));
            }
          }
        }
      }
    }
    /// <summary>
    /// Resets the observer handle and flips Exists to false; Dispose(true) runs this before
    /// disposing the handle.
    /// </summary>
    private unsafe void ReleaseObserver()
    {
      fObserver.Reset(0);
      fFinalized = true;
    }
    private void MarkFinalized()
    {
      fFinalized = true;
    }
    /// <summary>
    /// With disposing true the observer is reset and then disposed in a finally; with false only
    /// the static flag is set and the handle is left alone.
    /// </summary>
    protected void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if(disposing)
      {
        try
        {
          ReleaseObserver();
        }
        finally
        {
          fObserver.Dispose();

        }
      }
      else
      {
        fFinalized = true;
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Static so that Exists can answer without an instance; it starts false, so Exists is true
    /// until release.
    /// </summary>
    private static bool fFinalized = false;
    /// <summary>
    /// Built once by the static initializer; its constructor wires the observer handle to it.
    /// </summary>
    private static readonly MLocalizeStringRequest fInstance = new MLocalizeStringRequest();
    /// <summary>
    /// Private, so fInstance is the only instance; this is passed to the observer handle.
    /// </summary>
    private MLocalizeStringRequest()
    {
      fObserver = new EventObserverHandle(this);
    }
  } /* MLocalizeStringRequest */
} /* JalreRio::Bookshelf::Base */




namespace JalreRio.Bookshelf.Base
{
  public partial class MSingleBookCollection : IEventObserver, IDisposable
  {
    /// <summary>
    /// Subscriber lists for the three highlight events; each raise_ method copies its field before
    /// invoking it.
    /// </summary>
    private System.EventHandler<HighlightEventArgs> highlightChangedHandler;
    private System.EventHandler<HighlightEventArgs> highlightAddedHandler;
    private System.EventHandler<HighlightEventArgs> highlightRemovedHandler;
    /// <summary>
    /// Native collection that Sort works on; it is reset and disposed together with the observer in
    /// Dispose(true).
    /// </summary>
    readonly private NativeCollectionHandle fSingleBookCollection;
    readonly private EventObserverHandle fObserver;
    /// <summary>
    /// Resets the observer before the collection, so the observer link is dropped before the
    /// collection handle is cleared.
    /// </summary>
    private unsafe void ReleaseCollection()
    {
      fObserver.Reset(0);
      fSingleBookCollection.Reset(0);
    }
    public event System.EventHandler<HighlightEventArgs> HighlightChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        highlightChangedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Combine(highlightChangedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        highlightChangedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Remove(highlightChangedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_HighlightChanged(object sender, HighlightEventArgs e)
    {
      var copy = highlightChangedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    public event System.EventHandler<HighlightEventArgs> HighlightAdded
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        highlightAddedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Combine(highlightAddedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        highlightAddedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Remove(highlightAddedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_HighlightAdded(object sender, HighlightEventArgs e)
    {
      var copy = highlightAddedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    public event System.EventHandler<HighlightEventArgs> HighlightRemoved
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        highlightRemovedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Combine(highlightRemovedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        highlightRemovedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Remove(highlightRemovedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_HighlightRemoved(object sender, HighlightEventArgs e)
    {
      var copy = highlightRemovedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    /// <summary>
    /// The enum is cast to int, so the native sort receives NotesSort's underlying value unchanged.
    /// </summary>
    public unsafe void Sort(NotesSort inSortType)
    {
      Module1.SortCollection((Collection*)NativeCollectionHandle.op_MemberSelection(fSingleBookCollection), (int)inSortType);
    }
    /// <summary>
    /// The nested finally blocks dispose both handles, observer first, even if resetting the
    /// handles or disposing the observer throws.
    /// </summary>
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if(disposing)
      {
        try
        {
          ReleaseCollection();
        }
        finally
        {
          try
          {
            fObserver.Dispose();

          }
          finally
          {
            fSingleBookCollection.Dispose();

          }
        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  } /* MSingleBookCollection */
} /* JalreRio::Bookshelf::Base */




namespace JalreRio.Bookshelf.Base
{
  public sealed partial class MarkersObserver : IEventObserver, IDisposable
  {
    /// <summary>
    /// Six subscriber lists, three for marker events and three for highlight events; each raise_
    /// method invokes a copied reference of its list.
    /// </summary>
    private System.EventHandler<MarkerEventArgs> markerChangedHandler;
    private System.EventHandler<MarkerEventArgs> markerAddedHandler;
    private System.EventHandler<MarkerEventArgs> markerRemovedHandler;
    private System.EventHandler<HighlightEventArgs> highlightChangedHandler;
    private System.EventHandler<HighlightEventArgs> highlightAddedHandler;
    private System.EventHandler<HighlightEventArgs> highlightRemovedHandler;
    /// <summary>
    /// Observer handle that is reset and then disposed in Dispose(true); Exists reports false once
    /// ReleaseObserver has run.
    /// </summary>
    readonly private EventObserverHandle fObserver;
    public event System.EventHandler<MarkerEventArgs> MarkerChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        markerChangedHandler = (System.EventHandler<MarkerEventArgs>)System.Delegate.Combine(markerChangedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        markerChangedHandler = (System.EventHandler<MarkerEventArgs>)System.Delegate.Remove(markerChangedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_MarkerChanged(object sender, MarkerEventArgs e)
    {
      var copy = markerChangedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }





    public event System.EventHandler<MarkerEventArgs> MarkerAdded
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        markerAddedHandler = (System.EventHandler<MarkerEventArgs>)System.Delegate.Combine(markerAddedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        markerAddedHandler = (System.EventHandler<MarkerEventArgs>)System.Delegate.Remove(markerAddedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_MarkerAdded(object sender, MarkerEventArgs e)
    {
      var copy = markerAddedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }





    public event System.EventHandler<MarkerEventArgs> MarkerRemoved
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        markerRemovedHandler = (System.EventHandler<MarkerEventArgs>)System.Delegate.Combine(markerRemovedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        markerRemovedHandler = (System.EventHandler<MarkerEventArgs>)System.Delegate.Remove(markerRemovedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_MarkerRemoved(object sender, MarkerEventArgs e)
    {
      var copy = markerRemovedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    public event System.EventHandler<HighlightEventArgs> HighlightChanged
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        highlightChangedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Combine(highlightChangedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        highlightChangedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Remove(highlightChangedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_HighlightChanged(object sender, HighlightEventArgs e)
    {
      var copy = highlightChangedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    public event System.EventHandler<HighlightEventArgs> HighlightAdded
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        highlightAddedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Combine(highlightAddedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        highlightAddedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Remove(highlightAddedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_HighlightAdded(object sender, HighlightEventArgs e)
    {
      var copy = highlightAddedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    public event System.EventHandler<HighlightEventArgs> HighlightRemoved
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        highlightRemovedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Combine(highlightRemovedHandler, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        highlightRemovedHandler = (System.EventHandler<HighlightEventArgs>)System.Delegate.Remove(highlightRemovedHandler, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_HighlightRemoved(object sender, HighlightEventArgs e)
    {
      var copy = highlightRemovedHandler;
      if(copy != null)
      {
        copy(sender, e);
      }
    }



    /// <summary>
    /// Same static-instance pattern as MLocalizeStringRequest: fInstance is created during static
    /// initialization and, being readonly, is never replaced.
    /// </summary>
    public static MarkersObserver Instance
    {
      get
      {
        if(fInstance == null)
        {
          throw new NullReferenceException();

        }
        return fInstance;
      }
    }
    public static bool Exists
    {

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      get{ return !fFinalized; }
    }
    private unsafe void ReleaseObserver()
    {
      fObserver.Reset(0);
      fFinalized = true;
    }
    private void MarkFinalized()
    {
      fFinalized = true;
    }
    /// <summary>
    /// Mirrors the localization class: disposing true resets and then disposes fObserver, while
    /// disposing false only sets fFinalized.
    /// </summary>
    protected void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if(disposing)
      {
        try
        {
          ReleaseObserver();
        }
        finally
        {
          fObserver.Dispose();

        }
      }
      else
      {
        fFinalized = true;
      }
    }
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Starts false, so Exists is true until ReleaseObserver or the non-disposing Dispose path sets
    /// it.
    /// </summary>
    private static bool fFinalized = false;
    private static readonly MarkersObserver fInstance = new MarkersObserver();
  } /* MarkersObserver */
} /* JalreRio::Bookshelf::Base */




namespace JalreRio.Bookshelf.Base
{
  public class MDashBookmark : IDisposable
  {
    /// <summary>
    /// Owns a native copy of the bookmark rather than the caller's pointer; every native read below
    /// takes its pointer from this handle.
    /// </summary>
    readonly private NativeBookmarkHandle fBookmark;
    /// <summary>
    /// Managed-only value, not stored in the native bookmark; FragmentID reads and writes it
    /// directly.
    /// </summary>
    private int fFragmentID;
    /// <summary>
    /// Keeps its own copy of the engine's bookmark.
    /// </summary>
    internal unsafe MDashBookmark(DashBookmark* inBookmark)
    {
      // A null input skips CopyBookmark and stores a null pointer in the handle.
      fBookmark = new NativeBookmarkHandle(inBookmark == null ? null : Module1.CopyBookmark(inBookmark));
    }
    /// <summary>
    /// Returns the handle's raw pointer without copying, so the caller borrows the object this
    /// instance owns.
    /// </summary>
    internal unsafe DashBookmark* GetBookmark()
    {
      return fBookmark.Get();
    }
    private void ReleaseBookmark()
    {
      fBookmark.Reset();
    }
    /// <summary>
    /// True only when the handle holds a reference and the native bookmark is not empty.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public unsafe bool IsValid()
    {
      NativeBookmarkHandle bookmark;
      bool result = false;
      // With no reference, the method returns false without calling native code.
      bookmark = fBookmark;
      if(bookmark.HasRef())
      {
        result = !Module1.BookmarkIsEmpty(NativeBookmarkHandle.op_MemberSelection(bookmark));
      }
      return result;
    }
    /// <summary>
    /// False when the handle holds no reference; otherwise it returns BookmarkIsBookBookmark's
    /// answer.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public unsafe bool IsValidBookBookmark()
    {
      NativeBookmarkHandle bookmark;
      bool result = false;
      bookmark = fBookmark;
      if(bookmark.HasRef())
      {
        result = Module1.BookmarkIsBookBookmark(NativeBookmarkHandle.op_MemberSelection(bookmark));
      }
      return result;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public unsafe bool IsXMLBookmark()
    {
      NativeBookmarkHandle bookmark;
      bool result = false;
      bookmark = fBookmark;
      if(bookmark.HasRef())
      {
        // Tests the boost handle 40 bytes into the native bookmark; a non-null handle makes the
        // result true.
        result = !Module1.BookmarkXMLIsNull((NativeBoostHandle*)((nint)NativeBookmarkHandle.op_MemberSelection(bookmark) + 40));
      }
      return result;
    }
    public int FragmentID
    {

      get{ return fFragmentID; }
      set{ fFragmentID = value; }
    }
    public unsafe int ItemElementID
    {

      // Reads the int stored 32 bytes into the native bookmark that the handle points to.
      get{ return *(int*)((nint)NativeBookmarkHandle.op_MemberSelection(fBookmark) + 32); }
    }
    public unsafe int SectionElementID
    {

      // Same kind of read as ItemElementID, at offset 28, four bytes before it.
      get{ return *(int*)((nint)NativeBookmarkHandle.op_MemberSelection(fBookmark) + 28); }
    }
    /// <summary>
    /// Resets the bookmark copy, then disposes the handle in a finally, so the handle is disposed
    /// even if the reset throws.
    /// </summary>
    protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
    {
      if(disposing)
      {
        try
        {
          ReleaseBookmark();
        }
        finally
        {
          fBookmark.Dispose();

        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  } /* MDashBookmark */
} /* JalreRio::Bookshelf::Base */
