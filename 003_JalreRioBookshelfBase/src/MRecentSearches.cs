/*
 * Holds the one shared recent-searches object, created when the class is first used, and reports
 * counts and lists of past searches in four kinds: bookshelf, dictionary, book and browser. It
 * observes native notes and raises RecentSearchesChanged on note 1017. A static flag records that
 * the instance has been released or finalized, and Exists reads that flag.
 */
using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base {
  public partial class MRecentSearches : IEventObserver, IDisposable {
    private static bool fFinalized = false;
    private static readonly MRecentSearches fInstance = new MRecentSearches();
    private unsafe RecentSearches* fRecentSearches = null;
    private readonly EventObserverHandle fObserver;

    public static MRecentSearches Instance {
      get {
        if (fInstance == null) throw new NullReferenceException();
        return fInstance;
      }
    }

    public static bool Exists { get { return (!fFinalized); } }
    public unsafe int BookshelfCount { get { return (int) NativeMethods.size((std.SearchBucket*)NativeMethods.getBucket(fRecentSearches, SearchKind.Bookshelf)); } }
    public unsafe int DictionaryCount { get { return (int) NativeMethods.size((std.SearchBucket*)NativeMethods.getBucket(fRecentSearches, SearchKind.Dictionary)); } }
    public unsafe int BookCount { get { return (int) NativeMethods.size((std.SearchBucket*)NativeMethods.getBucket(fRecentSearches, SearchKind.Book)); } }
    public unsafe int BrowserCount { get { return (int) NativeMethods.size((std.SearchBucket*)NativeMethods.getBucket(fRecentSearches, SearchKind.Browser)); } }
    public ArrayList BookshelfSearchList { get { return SearchList(SearchKind.Bookshelf); } }
    public ArrayList DictionarySearchList { get { return SearchList(SearchKind.Dictionary); } }
    public ArrayList BookSearchList { get { return SearchList(SearchKind.Book); } }
    public ArrayList BrowserSearchList { get { return SearchList(SearchKind.Browser); } }

    public unsafe void ClearRecentlySearched(string inKind) {
      // Matching is exact and case-sensitive: "book", "dictionary" and "browser" select their own
      // kind, and any other text, such as "Book" or "bookshelf", clears the bookshelf searches. A
      // null inKind throws NullReferenceException at Equals.
      if (inKind.Equals("book")) NativeMethods.clearSearches(fRecentSearches, SearchKind.Book);
      else if (inKind.Equals("dictionary")) NativeMethods.clearSearches(fRecentSearches, SearchKind.Dictionary);
      else if (inKind.Equals("browser")) NativeMethods.clearSearches(fRecentSearches, SearchKind.Browser);
      else NativeMethods.clearSearches(fRecentSearches, SearchKind.Bookshelf);
    }

    public unsafe virtual void Notify(int inNote, void *ioParam) {
      // Note 0 and every note other than 1017 are ignored.
      if (inNote == 0) { }
      else if (inNote == 1017) {
        var handler = RecentSearchesChanged;
        if (handler != null) { var myEventArgs = EventArgs.Empty;
          handler(this, myEventArgs);
        }
      }
    }
    public event EventHandler RecentSearchesChanged;

    private unsafe void ReleaseObserver() {
      fObserver.Reset(0);
      // Setting the static flag makes Exists false for every caller from here on.
      fFinalized = true;
    }

    private void MarkFinalized() { fFinalized = true; }

    protected virtual void Dispose(bool disposing) {
      if (disposing)
        try { ReleaseObserver(); }
        finally { ((IDisposable)fObserver).Dispose(); }
      else
        fFinalized = true;
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
