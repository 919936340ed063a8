/*
 * Builds a throwaway library of three small book files and checks how the bookshelf categories,
 * its search, the download activity list and the notes backup treat them. WithLibrary writes the
 * books under a random tag, adds their folder as a search path, highlights the first book and adds
 * a note, then runs the check and removes everything again. Titles lists one category's books
 * through an MBookListManager, keeping only those whose URL holds the tag so books from other
 * checks don't show up. The downloads queue and the highlights are shared state.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	/// <summary>Runs alone, after the parallel tests: a notes restore replaces every highlight, and the downloads queue is shared.</summary>
	[CollectionDefinition("Bookshelf", DisableParallelization = true)]
	public class BookshelfCollection { }

	// Browsing, search, downloads, notes backup and the activity list. The collections, title list and preference view models hold WPF types (tree item images, GridLength, page images)
	// or start an AsyncTask (Application.Current) or the device watcher (a shown form), which Mono can't run.
	[Collection("Bookshelf")]
	public class BookshelfTests
	{
		[Fact]
		public void ActivityListShowsEachDownloadsEndWithItsMessage()
		{
			// The list is made before the downloads are added, and its Items then show how each of
			// those later downloads ended.
			var list = new ActivityListViewModel();
			MAssetDownload downloads = MAssetDownload.Instance;
			// Clears the shared queue so downloads left by earlier checks don't add rows.
			downloads.CancelAll();
			string gone = "vbk:" + Guid.NewGuid().ToString("N"), canceled = "vbk:" + Guid.NewGuid().ToString("N");
			LocalizeStringEventHandler localize = a => a.LocalizedString = UIAssets.GetString(a.Name);	// as App does at its start
			MLocalizeStringRequest.Instance.LocalizeString += localize;
			try {
				// The first asset has no href and fails as not available; the second points at the
				// loopback address and is canceled before it can finish.
				downloads.AddDownloadsFromXML("<library><asset url='" + gone + "'/><asset url='" + canceled + "' href='http://127.0.0.1:9/c.vbk'/></library>");
				downloads.Cancel(canceled);
			} finally {
				MLocalizeStringRequest.Instance.LocalizeString -= localize;
			}
			// Rows are found by the description "Download " + URL. Single fails if the URL has no
			// row or has more than one.
			Func<string, string> status = url => list.Items.Single(i => i.Description == "Download " + url).Status;
			Assert.Equal("Failed - The download is not available.", status(gone));
			Assert.Equal("Canceled", status(canceled));
		}

		/// <summary>Three books of the reader's own in a library folder, the first highlighted twice with a note on one, while body runs.</summary>
		static void WithLibrary(Action<string> body)
		{
			// The tag is the first 8 hex digits of a GUID; it starts every file name so that
			// Titles can pick out these books.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			Directory.CreateDirectory(folder);
			// Header lines are key=value and element lines are id|kind|attr=value. Only words.vbk
			// is kind=dictionary and holds a term, which puts it in the reference category.
			File.WriteAllLines(Path.Combine(folder, tag + "heart.vbk"), new[] { "title=Cardiology", "author=Hart", "1|p|text=The heart pumps blood.", "2|p|text=Valves close." });
			File.WriteAllLines(Path.Combine(folder, tag + "birds.vbk"), new[] { "title=Waders", "author=Wren", "1|p|text=A heron waits in the reeds." });
			File.WriteAllLines(Path.Combine(folder, tag + "words.vbk"), new[] { "title=Word Book", "kind=dictionary", "1|term|term=reed|text=A tall grass." });
			MAssetManager.Instance.AddSearchPath(folder);
			var view = new MDashView(MLormeFen.GetBook(Path.Combine(folder, tag + "heart.vbk")), MDashViewKind.Book, 0);
			try {
				ReadingTests.Highlight(view, 1); ReadingTests.Highlight(view, 2);
				// Only the first annotation of the heart book gets a note; the notes category and
				// the note search both depend on it.
				new MSingleBookCollection(tag + "heart").Annotations.Cast<MAnnotation>().First().NoteText = "red as a grey heron's legs";
				body(tag);
			} finally {
				// The view is disposed before the search path is removed and the folder deleted.
				view.Dispose(); MAssetManager.Instance.RemoveSearchPath(folder); Directory.Delete(folder, true);
			}
		}

		/// <summary>The titles (and authors) of a category's books of this test, as AssetTitlesViewModel.Refresh lists them, narrowed by the search when one is set.</summary>
		static string Titles(string tag, Func<MNavTreeItem, bool> category, MSearchTerms terms = null)
		{
			using (var manager = new MBookListManager()) {
				// Single picks the one navigation item the predicate matches, and it throws if
				// there is none or more than one.
				manager.Categories = new ArrayList { MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(category) };
				// With terms given, the smart results are built before BuildResults so that the
				// list is narrowed.
				if (terms != null) { manager.SearchTerms = terms; manager.BuildSmartResults(); }
				manager.BuildResults();
				// Sorted "Title/Author" entries joined by commas; Word Book has no author, so it
				// appears without a slash.
				return string.Join(",", manager.BookList().Cast<MNavTreeItem>().Where(b => b.URL.Contains(tag)).Select(b => b.Title + (b.Author.Length > 0 ? "/" + b.Author : "")).OrderBy(t => t));
			}
		}

		[Fact]
		public void EachCategoryListsItsBooksWithTheirTitlesAndAuthors()
		{
			WithLibrary(tag => {
				Assert.True(MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(i => i.Title == UIAssets.GetString("Welcome")).IsWelcomeCategory);
				// The library holds all three books, the reference category only the dictionary,
				// and the notes category only the highlighted heart book.
				Assert.Equal("Cardiology/Hart,Waders/Wren,Word Book", Titles(tag, i => i.IsLibraryCollection));
				Assert.Equal("Word Book", Titles(tag, i => i.IsReferenceCategory));
				Assert.Equal("Cardiology/Hart", Titles(tag, i => i.IsBooksWithNotesCategory));
				// The marker of the first highlight; its marker item lists only the books
				// highlighted with it.
				string marker = new MSingleBookCollection(tag + "heart").Annotations.Cast<MAnnotation>().First().Marker.ID;
				Assert.Equal("Cardiology/Hart", Titles(tag, i => i.IsMarkerItem && i.Marker.ID == marker));
				// The queued asset has no href. It appears under Downloads with tag + "queued" as
				// its title.
				MAssetDownload.Instance.AddDownloadsFromXML("<library><asset url='vbk:" + tag + "queued'/></library>");
				Assert.Equal(tag + "queued", Titles(tag, i => i.IsDownloadsCategory));
			});
		}

		[Fact]
		public void BookshelfSearchNarrowsToTitleContentOrNoteMatches()
		{
			WithLibrary(tag => {
				// The smart search matches the title without regard to case: "CARDIO" finds
				// Cardiology.
				Assert.Equal("Cardiology/Hart", Titles(tag, i => i.IsLibraryCollection, new MSearchTerms { Smart = "CARDIO" }));
				// A content search looks at body text only: the note on the heart book also says
				// heron, yet only Waders is found.
				Assert.Equal("Waders/Wren", Titles(tag, i => i.IsLibraryCollection, new MSearchTerms { Content = "heron" }));
				// A note search matches the note text and not the body, so the heron in Waders is
				// not found.
				Assert.Equal("Cardiology/Hart", Titles(tag, i => i.IsLibraryCollection, new MSearchTerms { Note = "grey heron" }));
			});
		}

		[Fact]
		public void NotesBackedUpAreRestoredOverLaterChangesAndOtherFilesAreRefused()
		{
			// The random ISBN is also the file name, and MSingleBookCollection finds the book's
			// notes by it.
			string isbn = "97812" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string book = Path.Combine(Path.GetTempPath(), isbn + ".vbk"), backup = Path.Combine(Path.GetTempPath(), isbn + ".notes");
			File.WriteAllLines(book, new[] { "1|section|outline=1|title=Lungs", "2|p|text=Alveoli exchange gases." });
			var view = new MDashView(MLormeFen.GetBook(book), MDashViewKind.Book, 0);
			try {
				// Highlights element 2, so the note's highlight text is that paragraph.
				view.ShowElement(2); view.SelectAll(); view.MakeHighlight();
				Func<MAnnotation> note = () => new MSingleBookCollection(isbn).Annotations.Cast<MAnnotation>().Single();
				note().NoteText = "kept";
				string marker = note().Marker.ID;
				// The backup holds "kept". The later change to "changed" is undone by the restore,
				// which also keeps the same marker and highlight text.
				MOFileRef.BackupNotes(backup);
				note().NoteText = "changed";
				Assert.True(MOFileRef.ValidateRestoreNotes(backup) > 0);
				MOFileRef.RestoreNotes(backup);
				Assert.Equal("kept", note().NoteText);
				Assert.Equal(marker, note().Marker.ID);
				Assert.Equal("Alveoli exchange gases.", note().HighlightText);

				// The book file and a missing file both validate as -1. Restoring from the book
				// throws InvalidDataException and leaves the note as it was.
				Assert.Equal(-1, MOFileRef.ValidateRestoreNotes(book));
				Assert.Equal(-1, MOFileRef.ValidateRestoreNotes(book + ".none"));
				Assert.Throws<InvalidDataException>(() => MOFileRef.RestoreNotes(book));
				Assert.Equal("kept", note().NoteText);
			} finally {
				view.Dispose(); File.Delete(book); File.Delete(backup);
			}
		}
	}
}
