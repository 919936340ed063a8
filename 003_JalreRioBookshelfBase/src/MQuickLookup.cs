/*
 * Wraps a native quick-lookup object, created with a reference back to this instance, and forwards
 * URL changes, searches, reference-list updates and cache clearing to it through the handle.
 * Results come back as managed wrappers built on each call. Two events report changed search
 * results and a changed reference list, and they are raised through the internal DoSend methods.
 * Disposing releases the native object before disposing the handle.
 */
using System;

namespace JalreRio.Bookshelf.Base {
  public class MQuickLookup : IDisposable {
    private readonly QuickLookupHandle fLookup;

    public unsafe MQuickLookup() { fLookup = new QuickLookupHandle(Module1.NewQuickLookup(this)); }

    private unsafe void ReleaseLookup() { fLookup.Reset(0); }

    public unsafe void SetCurrentLookupURL(string inURL) { Module1.SetLookupURL(QuickLookupHandle.op_MemberSelection(fLookup), inURL); }
    /// <summary>The current reference's terms, null while all references are current.</summary>
    public unsafe MTermsManager GetCurrentLookup() {
      TermsManager* m = Module1.CurrentLookup(QuickLookupHandle.op_MemberSelection(fLookup));
      // A null native manager maps to null. Otherwise each call wraps the pointer in a new
      // MTermsManager, so two calls give two separate wrappers.
      return m == null ? null : new MTermsManager(m);
    }
    public MLormeFen GetBook(string inBookURL) { return MLormeFen.GetBook(inBookURL); }
    public unsafe void Search(string inTerms) { Module1.LookupSearch(QuickLookupHandle.op_MemberSelection(fLookup), inTerms); }
    /// <summary>MReferenceInfo of each dictionary and reference.</summary>
    public unsafe System.Collections.ArrayList ReferenceList { get {
      var list = new System.Collections.ArrayList();
      // Each native string array is passed to MReferenceInfo in reverse order, so {a, b, c}
      // becomes MReferenceInfo(c, b, a). The list is rebuilt on every read.
      foreach (string[] r in Module1.LookupReferences(QuickLookupHandle.op_MemberSelection(fLookup))) list.Add(new MReferenceInfo(r[2], r[1], r[0]));
      return list;
    } }

    public unsafe void SetAllReferencesLookupCurrent() { NativeMethods.setAllReferencesLookupCurrent(QuickLookupHandle.op_MemberSelection(fLookup)); }
    public unsafe void UpdateReferenceList() { NativeMethods.updateReferenceList(QuickLookupHandle.op_MemberSelection(fLookup)); }
    public unsafe bool HasReferences() { return NativeMethods.hasReferences(QuickLookupHandle.op_MemberSelection(fLookup)); }
    public event EventHandler<QuickLookupSearchEventArgs> SearchResultsChanged;
    public event EventHandler<EventArgs> ReferenceListChanged;
    public unsafe void ClearCachedMemory() { NativeMethods.clearCachedMemory(QuickLookupHandle.op_MemberSelection(fLookup)); }
    /// <summary>The message shown when the last search found nothing.</summary>
    public unsafe MXMLElement CreateNoResultsMessageXML() { return new MXMLElement(Module1.NoResultsMessage(QuickLookupHandle.op_MemberSelection(fLookup))); }

    internal void DoSendSearchResultsChanged(bool isDone) {
      // Reading the delegate into a local once means that a handler list emptied between the null
      // check and the call cannot cause a null invocation.
      var handler = SearchResultsChanged;
      if (handler != null) { var e = new QuickLookupSearchEventArgs(isDone);
        handler(this, e);
      }
    }

    internal void DoSendReferenceListChanged() {
      var handler = ReferenceListChanged;
      if (handler != null) { var e = EventArgs.Empty;
        handler(this, e);
      }
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing)
        try { ReleaseLookup(); }
        finally { ((IDisposable)fLookup).Dispose(); }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
