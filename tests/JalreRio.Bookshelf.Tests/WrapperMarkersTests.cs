using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalreRio.Bookshelf.Base;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// Issue 4: highlighters, sharing, collections, search and preferences through the Base wrappers.
	public class WrapperMarkersTests
	{
		static MMarker Find(string id) { return MMarker.GetMarkers().Cast<MMarker>().FirstOrDefault(m => m.ID == id); }

		[Fact]
		public void HighlighterIsAddedActivatedRelabelledRecolouredAndDeleted()
		{
			var added = new List<string>(); var removed = new List<string>(); int selected = 0;
			EventHandler<MarkerEventArgs> onAdd = (s, e) => added.Add(e.ID), onRemove = (s, e) => removed.Add(e.ID);
			EventHandler<EventArgs> onSelect = (s, e) => selected++;
			MarkersObserver.Instance.MarkerAdded += onAdd; MarkersObserver.Instance.MarkerRemoved += onRemove;
			PreferencesObserver.Instance.MarkerSelected += onSelect;
			try {
				var marker = new MMarker();
				marker.Active = true;
				Assert.Contains(marker.ID, added);
				Assert.Equal(marker.ID, MMarker.ActiveMarker.ID);
				Assert.Equal(marker.ID, MViewerPrefs.Instance.ActiveMarkerID);
				Assert.True(selected > 0);

				marker.Label = "Exam terms";
				marker.HighlightColor = new MColor(10, 20, 30);
				MMarker listed = Find(marker.ID);
				Assert.Equal("Exam terms", listed.Label);
				Assert.Equal(30, listed.HighlightColor.B);
				Assert.True(listed.IsMine && !listed.HasHighlights);
				Assert.Contains(MMarker.GetGroupedMarkers().Items.Cast<MNavTreeItem>(), i => i.IsMarkerItem && i.Marker.ID == marker.ID);

				marker.Delete();
				Assert.Contains(marker.ID, removed);
				Assert.Null(Find(marker.ID));
				Assert.NotEqual(marker.ID, MMarker.ActiveMarker.ID);
			} finally {
				MarkersObserver.Instance.MarkerAdded -= onAdd; MarkersObserver.Instance.MarkerRemoved -= onRemove;
				PreferencesObserver.Instance.MarkerSelected -= onSelect;
			}
		}

		[Fact]
		public void NotesOfABookAreSortedFilteredAndExportedAsRtf()
		{
			string isbn = "97811" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string file = Path.Combine(Path.GetTempPath(), isbn + ".vbk");
			File.WriteAllLines(file, new[] { "1|section|outline=1|title=Heart", "2|p|text=The heart has four chambers.", "3|p|text=Valves keep blood flowing one way." });
			var yellow = new MMarker(); var green = new MMarker();
			try {
				var collection = new MSingleBookCollection(isbn);
				int added = 0;
				collection.HighlightAdded += (s, e) => added++;
				var view = new MDashView(MLormeFen.GetBook(file), MDashViewKind.Book, 0);
				yellow.Active = true;
				view.ShowElement(3); view.SelectAll(); view.MakeHighlight();
				green.Active = true;
				view.ShowElement(2); view.SelectAll(); view.MakeHighlight();
				Assert.Equal(2, added);

				Func<int, MAnnotation> at = e => collection.Annotations.Cast<MAnnotation>().Single(a => a.HighlightText.StartsWith(e == 2 ? "The heart" : "Valves"));
				at(2).NoteText = "alpha";
				at(3).NoteText = "zeta";
				Func<NotesSort, string> order = s => { collection.Sort(s); return string.Join(",", collection.Annotations.Cast<MAnnotation>().Select(a => a.NoteText)); };
				Assert.Equal("alpha,zeta", order(NotesSort.ByBookOrder));
				Assert.Equal("zeta,alpha", order(NotesSort.ByLastModified));
				Assert.Equal("zeta,alpha", order(NotesSort.ByMarker));
				Assert.Equal("alpha,zeta", order(NotesSort.ByNote));
				collection.Filter(new MSearchTerms { Note = "valves" });
				Assert.Equal("zeta", order(NotesSort.ByBookOrder));
				collection.Filter(null);
				Assert.Equal(yellow.ID, at(3).Marker.ID);
				Assert.Equal(isbn, at(3).ISBN);

				var rtf = new MAnnotationToRTF();
				foreach (MAnnotation a in collection.Annotations) rtf.AddAnnotation(a);
				Assert.StartsWith(@"{\rtf1", rtf.GetRTF());
				Assert.Contains(@"The heart has four chambers.", rtf.GetRTF());
				Assert.Equal(new[] { "Valves keep blood flowing one way.", "zeta", "The heart has four chambers.", "alpha" },
					rtf.GetPlainText().Split(new[] { Environment.NewLine }, StringSplitOptions.None));

				var items = new MBookItemsManager("vbk:" + isbn);
				Assert.Equal("2 highlights, 2 notes", items.StatusText);
				items.FilterHighlights(new ArrayList { green.ID });
				Assert.Equal(1, items.Count);
				Assert.Equal("alpha", items.GetAnnotation(0).NoteText);

				yellow.MigrateHighlights(green);
				Assert.Equal(2, green.HighlightCount);
				MAnnotation gone = at(2);
				gone.Delete();
				Assert.Single(collection.Annotations);
				items.Reset();
				Assert.Equal(1, items.Count);
				gone.Dispose();
				Assert.Throws<ObjectDisposedException>(() => gone.NoteText);
			} finally {
				yellow.Delete(); green.Delete();
				File.Delete(file);
			}
		}

		[Fact]
		public void PublishedHighlighterCanBeSubscribedToByItsOwnersAddress()
		{
			MMarkerDatabase db = MMarkerDatabase.Instance;
			var mine = new MMarker { Label = "Shared " + Guid.NewGuid().ToString("N") };
			int ready = 0, success = 0; string failure = null;
			EventHandler<EventArgs> onReady = (s, e) => ready++, onSuccess = (s, e) => success++;
			EventHandler<WebServiceFailedEventArgs> onFail = (s, e) => failure = e.Message;
			db.WebServiceReady += onReady; db.SubscribeSuccess += onSuccess; db.SubscribeFailed += onFail;
			try {
				db.PublishHighlights(mine);
				Assert.True(ready > 0);
				Assert.True(Find(mine.ID).IsShared);

				db.SubscribeWithEmail(mine.Owner);
				Assert.Equal(1, success);
				MMarker copy = MMarker.GetMarkers().Cast<MMarker>().Single(m => m.IsSubscribed && m.Label == mine.Label);
				Assert.False(copy.IsMine);
				Assert.Contains(MMarker.GetGroupedMarkers().Items.Cast<MNavTreeItem>(), i => i.IsMarkerGroupCategory && i.Title == mine.Owner);

				db.AddFriend(new MFriend("Owner", mine.Owner, false));
				db.AddFriend(new MFriend("Nobody", "nobody@example.org", false));
				db.SyncFriends();
				var friends = db.GetFriends().Cast<MFriend>().ToList();
				Assert.True(friends.Single(f => f.Email == mine.Owner).HasValidAccount);
				Assert.False(friends.Single(f => f.Email == "nobody@example.org").HasValidAccount);
				db.DeleteFriendEmail("nobody@example.org");
				Assert.DoesNotContain(db.GetFriends().Cast<MFriend>(), f => f.Email == "nobody@example.org");

				db.SubscribeWithEmail("nobody@example.org");
				Assert.Contains("nobody@example.org", failure);
				copy.Delete(); mine.Delete();
			} finally {
				db.WebServiceReady -= onReady; db.SubscribeSuccess -= onSuccess; db.SubscribeFailed -= onFail;
			}
		}

		[Fact]
		public void SharingTasksRunAndAreLoggedInTheActivityList()
		{
			MMarkerDatabase db = MMarkerDatabase.Instance;
			int runs = 0, changed = 0;
			var logged = new List<string>();
			EventHandler<EventArgs> onRun = (s, e) => runs++, onChanged = (s, e) => changed++;
			LogEventHandler onLog = logged.Add;
			db.WebServiceRunTasks += onRun; MActivityList.Instance.ActivityListChanged += onChanged; MOLog.Instance.LogEvent += onLog;
			try {
				int before = MActivityList.Instance.ActivityInfoList.Count;
				db.InitSharingTasks();
				db.RunSharingTasks();
				Assert.Equal(1, runs);
				Assert.True(changed > 0);
				var last = (MActivityInfo)MActivityList.Instance.ActivityInfoList[before];
				Assert.Equal("Note sharing", last.Desc);
				Assert.False(db.Busy);
				MLog.SingleQuery("9780000000001", 3);
				Assert.EndsWith("\tSingleQuery\t9780000000001\t3", Assert.Single(logged));
			} finally {
				db.WebServiceRunTasks -= onRun; MActivityList.Instance.ActivityListChanged -= onChanged; MOLog.Instance.LogEvent -= onLog;
			}
		}

		[Fact]
		public void CollectionHoldsBooksAndFindsThemByCategoryPath()
		{
			MNavTreeItem root = MBookshelfBrowse.Instance.SourceItems();
			MNavTreeItem shelf = root.Items.Cast<MNavTreeItem>().Single(i => i.IsBookshelfCollection);
			MNavTreeItem added = shelf.AddCollection();
			added.RenameCollection("Pharmacology");
			Assert.True(added.AddItem("vbk:9780000000001", "Drugs", "Smith"));
			Assert.False(added.AddItem("vbk:9780000000001", "Drugs", "Smith"));

			var path = root.PathToCategoryID(added.CategoryID);
			Assert.Equal(new object[] { shelf.CategoryID, added.CategoryID }, path.Cast<object>().ToArray());
			MNavTreeItem again = MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(i => i.IsBookshelfCollection)
				.Items.Cast<MNavTreeItem>().Single(i => i.CategoryID == added.CategoryID);
			Assert.Equal("Pharmacology", again.Title);

			var manager = new MBookListManager { Categories = new ArrayList { added.CategoryID } };
			manager.BuildResults();
			Assert.Equal(new[] { "vbk:9780000000001" }, manager.BookList().Cast<MNavTreeItem>().Select(i => i.URL).ToArray());
			Assert.DoesNotContain(MBookshelfBrowse.Instance.HidableSourceItems().Items.Cast<MNavTreeItem>(), i => i.IsBookshelfCollection);
			shelf.DeleteChild(added);
			Assert.Empty(root.PathToCategoryID(added.CategoryID));
		}

		[Fact]
		public void RecentSearchesAreKeptPerKind()
		{
			MRecentSearches recent = MRecentSearches.Instance;
			int changed = 0;
			EventHandler onChanged = (s, e) => changed++;
			recent.RecentSearchesChanged += onChanged;
			try {
				recent.AddRecentlySearched("insulin", "book");
				recent.AddRecentlySearched("glucose", "book");
				recent.AddRecentlySearched("insulin", "book");
				Assert.Equal(new object[] { "insulin", "glucose" }, recent.BookSearchList.Cast<object>().Take(2).ToArray());
				Assert.DoesNotContain("insulin", recent.DictionarySearchList.Cast<string>());
				Assert.Equal(3, changed);
				recent.ClearRecentlySearched("book");
				Assert.Equal(0, recent.BookCount);
			} finally {
				recent.RecentSearchesChanged -= onChanged;
			}
		}

		[Fact]
		public void RecentlyViewedKeepsTheNewestUpToItsLimit()
		{
			MRecentlyViewed recent = MRecentlyViewed.Instance;
			int changed = 0;
			EventHandler onChanged = (s, e) => changed++;
			recent.RecentItemsChanged += onChanged;
			MViewerPrefs.Instance.MaxRecentlyViewed = 2;
			try {
				foreach (string url in new[] { "vbk:111", "vbk:222", "vbk:333", "vbk:222" })
					recent.AddRecentItem(url);
				Assert.Equal(new[] { "vbk:222", "vbk:333" }, recent.ItemsList.Cast<MRecentItem>().Select(i => i.fURL).ToArray());
				Assert.Equal(2, recent.Count);
				Assert.Equal(4, changed);
			} finally {
				recent.RecentItemsChanged -= onChanged;
				MViewerPrefs.Instance.MaxRecentlyViewed = 10;
			}
		}

		[Fact]
		public void AutocompleteSuggestsWordsOfTheOpenBook()
		{
			string file = Path.Combine(Path.GetTempPath(), "auto" + Guid.NewGuid().ToString("N") + ".vbk");
			File.WriteAllLines(file, new[] { "1|section|outline=1|title=Cells", "2|p|text=Mitochondria make energy; mitosis divides cells." });
			try {
				MLormeFen book = MLormeFen.GetBook(file);
				var job = new MAutocompleteJob(book.URL);
				var words = new List<string>(); int cleared = 0;
				job.AddAutocompleteResult += w => words.Add(w);
				job.ClearAutocompleteResults += (s, e) => cleared++;
				job.StartJobWithTerms("cell mito");
				Assert.Equal(new[] { "mitochondria", "mitosis" }, words.ToArray());
				Assert.Equal(1, cleared);
				job.Dispose();
			} finally {
				File.Delete(file);
			}
		}

		static void ReadPreferenceInNewDomain()
		{
			AppDomain.CurrentDomain.SetData("value", MViewerPrefs.Instance.GetStringValue((string)AppDomain.CurrentDomain.GetData("key"), "missing"));
		}

		[Fact]
		public void PreferenceSavedIsReadBackOnTheNextStart()
		{
			string key = "Restart" + Guid.NewGuid().ToString("N");
			MViewerPrefs.Instance.SetValue(key, "kept value");
			MViewerPrefs.Instance.Save();
			AppDomain next = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
			try {
				next.SetData("key", key);
				next.DoCallBack(ReadPreferenceInNewDomain);
				Assert.Equal("kept value", next.GetData("value"));
			} finally {
				AppDomain.Unload(next);
			}
		}

		[Fact]
		public void EmptyBookAndUnknownHighlighterGiveNoRows()
		{
			var collection = new MSingleBookCollection("no-such-isbn");
			collection.Filter(new MSearchTerms());
			collection.Sort(NotesSort.ByNote);
			Assert.Empty(collection.Annotations);
			using (var rtf = new MAnnotationToRTF())
				Assert.True(rtf.Empty());

			var items = new MBookItemsManager("vbk:no-such-isbn");
			items.FilterHighlights(new ArrayList { "no-such-marker" });
			Assert.Equal(0, items.Count);
			Assert.Null(items.GetAnnotation(3));
			Assert.Equal(-1, items.FindRowWithUniqueID("h1"));
			items.Dispose();
			Assert.Equal(0, items.Count);
			collection.Dispose();
		}

		[Fact]
		public void DisposedHighlighterAndSubscriptionErrorsAreReported()
		{
			var marker = new MMarker();
			string failure = null;
			EventHandler<WebServiceFailedEventArgs> onFail = (s, e) => failure = e.Message;
			MMarkerDatabase.Instance.WebServiceFailed += onFail;
			try {
				MMarkerDatabase.Instance.SyncHighlights(marker);
				Assert.Equal("Not a subscription", failure);
			} finally {
				MMarkerDatabase.Instance.WebServiceFailed -= onFail;
			}
			marker.Delete();
			marker.Dispose();
			Assert.Throws<ObjectDisposedException>(() => marker.Label);
		}
	}
}
