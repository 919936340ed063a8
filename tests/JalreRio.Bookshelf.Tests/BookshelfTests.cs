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

	// J13, J17, J18. The view models of J11–J16 and J30 hold WPF types (tree item images, GridLength, page images)
	// or start an AsyncTask (Application.Current) or the device watcher (a shown form), which Mono can't run.
	[Collection("Bookshelf")]
	public class BookshelfTests
	{
		[Fact]
		public void ActivityListShowsEachDownloadsEndWithItsMessage()
		{
			var list = new ActivityListViewModel();
			MAssetDownload downloads = MAssetDownload.Instance;
			downloads.CancelAll();
			string gone = "vbk:" + Guid.NewGuid().ToString("N"), canceled = "vbk:" + Guid.NewGuid().ToString("N");
			downloads.AddDownloadsFromXML("<library><asset url='" + gone + "'/><asset url='" + canceled + "' href='http://127.0.0.1:9/c.vbk'/></library>");
			downloads.Cancel(canceled);
			Func<string, string> status = url => list.Items.Single(i => i.Description == "Download " + url).Status;
			Assert.StartsWith("Failed - ", status(gone));
			Assert.True(status(gone).Length > "Failed - ".Length);
			Assert.Equal("Canceled", status(canceled));
		}

		[Fact]
		public void LibraryListsInstalledBooksAndTheBookshelfSearchNarrowsThem()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			Directory.CreateDirectory(folder);
			foreach (string name in new[] { "cardiology", "neurology" })
				File.WriteAllText(Path.Combine(folder, tag + name + ".vbk"), "1|p|text=" + name);
			MAssetManager.Instance.AddSearchPath(folder);
			try {
				MNavTreeItem library = MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(i => i.IsLibraryCollection);
				// As AssetTitlesViewModel.Refresh lists the chosen categories, narrowed by the search when one is set.
				Func<MSearchTerms, string[]> titles = terms => {
					using (var manager = new MBookListManager()) {
						manager.Categories = new ArrayList { library };
						if (terms != null) { manager.SearchTerms = terms; manager.BuildSmartResults(); }
						manager.BuildResults();
						return manager.BookList().Cast<MNavTreeItem>().Select(b => b.URL).Where(u => u.Contains(tag)).OrderBy(u => u).ToArray();
					}
				};
				Assert.Equal(new[] { "vbk:" + tag + "cardiology", "vbk:" + tag + "neurology" }, titles(null));
				Assert.Equal(new[] { "vbk:" + tag + "neurology" }, titles(new MSearchTerms { Smart = "NEURO" }));
			} finally {
				MAssetManager.Instance.RemoveSearchPath(folder); Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void NotesBackedUpAreRestoredOverLaterChangesAndOtherFilesAreRefused()
		{
			string isbn = "97812" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string book = Path.Combine(Path.GetTempPath(), isbn + ".vbk"), backup = Path.Combine(Path.GetTempPath(), isbn + ".notes");
			File.WriteAllLines(book, new[] { "1|section|outline=1|title=Lungs", "2|p|text=Alveoli exchange gases." });
			var view = new MDashView(MLormeFen.GetBook(book), MDashViewKind.Book, 0);
			try {
				view.ShowElement(2); view.SelectAll(); view.MakeHighlight();
				Func<MAnnotation> note = () => new MSingleBookCollection(isbn).Annotations.Cast<MAnnotation>().Single();
				note().NoteText = "kept";
				string marker = note().Marker.ID;
				MOFileRef.BackupNotes(backup);
				note().NoteText = "changed";
				Assert.True(MOFileRef.ValidateRestoreNotes(backup) > 0);
				MOFileRef.RestoreNotes(backup);
				Assert.Equal("kept", note().NoteText);
				Assert.Equal(marker, note().Marker.ID);
				Assert.Equal("Alveoli exchange gases.", note().HighlightText);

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
