/*
 * Exercises the Base wrappers directly: highlighters and their observer events, notes on a small
 * book written to a temp .vbk file and highlighted through MDashView, sharing tasks and the
 * activity log, collections, recent lists, autocomplete, and preferences read back in a second
 * AppDomain. The singletons (observers, MViewerPrefs, MMarkerDatabase, recent lists) are shared by
 * all tests. So each handler a test adds is removed in a finally block, and books, highlighters
 * and keys get unique names and are deleted at the end. NoteSharingTests points
 * Constants.DORREZOServiceBaseHREF at a ServiceStandIn and hooks ServicesTests.CarryOut, so every
 * request the engine hands over is answered before the call that made it returns. Two tagged
 * accounts then publish and subscribe in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Stubs;
using JalreRio.Bookshelf.ViewModel;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// Highlighters, sharing, collections, search and preferences through the Base wrappers.
	public class WrapperMarkersTests
	{
		/// <summary>
		/// Searches every highlighter GetMarkers returns and gives null when no ID matches, which
		/// is how the delete check further down sees a highlighter gone.
		/// </summary>
		static MMarker Find(string id) { return MMarker.GetMarkers().Cast<MMarker>().FirstOrDefault(m => m.ID == id); }

		[Fact]
		public void HighlighterIsAddedActivatedRelabelledRecolouredAndDeleted()
		{
			// The lists and counter are filled by singleton events, so the handlers must be
			// removed in the finally block or they would keep counting in later tests.
			var added = new List<string>(); var removed = new List<string>(); int selected = 0;
			EventHandler<MarkerEventArgs> onAdd = (s, e) => added.Add(e.ID), onRemove = (s, e) => removed.Add(e.ID);
			EventHandler<EventArgs> onSelect = (s, e) => selected++;
			MarkersObserver.Instance.MarkerAdded += onAdd; MarkersObserver.Instance.MarkerRemoved += onRemove;
			PreferencesObserver.Instance.MarkerSelected += onSelect;
			try {
				var marker = new MMarker();
				// After activation the highlighter is both MMarker.ActiveMarker and the saved
				// ActiveMarkerID preference, and MarkerSelected has fired at least once.
				marker.Active = true;
				Assert.Contains(marker.ID, added);
				Assert.Equal(marker.ID, MMarker.ActiveMarker.ID);
				Assert.Equal(marker.ID, MViewerPrefs.Instance.ActiveMarkerID);
				Assert.True(selected > 0);
				var other = new MMarker();
				// Setting a second highlighter inactive leaves the first one active; it is deleted
				// at once so it does not stay in the shared list.
				other.Active = false;
				Assert.Equal(marker.ID, MMarker.ActiveMarker.ID);
				other.Delete();

				marker.Label = "Exam terms";
				// A fresh lookup shows the new label and colour; MColor(10, 20, 30) reads back B
				// as 30.
				marker.HighlightColor = new MColor(10, 20, 30);
				MMarker listed = Find(marker.ID);
				Assert.Equal("Exam terms", listed.Label);
				Assert.Equal(30, listed.HighlightColor.B);
				// A new highlighter counts as the user's own and has no highlights until
				// MakeHighlight is used with it.
				Assert.True(listed.IsMine && !listed.HasHighlights);
				Assert.Contains(MMarker.GetGroupedMarkers().Items.Cast<MNavTreeItem>(), i => i.IsMarkerItem && i.Marker.ID == marker.ID);

				// Deleting raises MarkerRemoved, drops the highlighter from GetMarkers, and
				// ActiveMarker no longer reports its ID.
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
			// Eight random hex digits keep the ISBN unique per run, so notes left by earlier runs
			// never join this collection; the file name carries the same ISBN.
			string isbn = "97811" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string file = Path.Combine(Path.GetTempPath(), isbn + ".vbk");
			// Pipe-separated lines whose first field is the element number that ShowElement takes:
			// 2 is "The heart…" and 3 is "Valves…".
			File.WriteAllLines(file, new[] { "1|section|outline=1|title=Heart", "2|p|text=The heart has four chambers.", "3|p|text=Valves keep blood flowing one way." });
			var yellow = new MMarker(); var green = new MMarker();
			try {
				var collection = new MSingleBookCollection(isbn);
				int added = 0;
				collection.HighlightAdded += (s, e) => added++;
				var view = new MDashView(MLormeFen.GetBook(file), MDashViewKind.Book, 0);
				// MakeHighlight uses whichever highlighter is active at that moment, so element 3
				// goes to the first highlighter and element 2 to the second.
				yellow.Active = true;
				view.ShowElement(3); view.SelectAll(); view.MakeHighlight();
				green.Active = true;
				view.ShowElement(2); view.SelectAll(); view.MakeHighlight();
				Assert.Equal(2, added);

				// Picks an annotation by the start of its highlighted text: 2 maps to "The heart",
				// any other number to "Valves".
				Func<int, MAnnotation> at = e => collection.Annotations.Cast<MAnnotation>().Single(a => a.HighlightText.StartsWith(e == 2 ? "The heart" : "Valves"));
				at(2).NoteText = "alpha";
				at(3).NoteText = "zeta";
				// Sorts the collection in place and joins the notes with commas, so each assert
				// reads the resulting order.
				Func<NotesSort, string> order = s => { collection.Sort(s); return string.Join(",", collection.Annotations.Cast<MAnnotation>().Select(a => a.NoteText)); };
				// Book order puts element 2 (alpha) before 3 (zeta); last modified puts zeta first
				// because it was set after alpha; by highlighter puts the first highlighter's note
				// first; by note is alphabetical.
				Assert.Equal("alpha,zeta", order(NotesSort.ByBookOrder));
				Assert.Equal("zeta,alpha", order(NotesSort.ByLastModified));
				Assert.Equal("zeta,alpha", order(NotesSort.ByMarker));
				Assert.Equal("alpha,zeta", order(NotesSort.ByNote));
				// Neither note contains "valves", so the term must reach the highlighted text
				// "Valves keep…" regardless of case.
				collection.Filter(new MSearchTerms { Note = "valves" });
				Assert.Equal("zeta", order(NotesSort.ByBookOrder));
				// A null filter brings both annotations back, which at() needs below.
				collection.Filter(null);
				Assert.Equal(yellow.ID, at(3).Marker.ID);
				Assert.Equal(isbn, at(3).ISBN);

				var rtf = new MAnnotationToRTF();
				foreach (MAnnotation a in collection.Annotations) rtf.AddAnnotation(a);
				Assert.StartsWith(@"{\rtf1", rtf.GetRTF());
				Assert.Contains(@"The heart has four chambers.", rtf.GetRTF());
				// The plain text gives each annotation's highlighted text followed by its note,
				// one per line, in the order Annotations lists them.
				Assert.Equal(new[] { "Valves keep blood flowing one way.", "zeta", "The heart has four chambers.", "alpha" },
					rtf.GetPlainText().Split(new[] { Environment.NewLine }, StringSplitOptions.None));

				// The items manager takes the "vbk:"-prefixed URL rather than the bare ISBN, and
				// its status text counts highlights and notes separately.
				var items = new MBookItemsManager("vbk:" + isbn);
				Assert.Equal("2 highlights, 2 notes", items.StatusText);
				items.SetNotesOrderBy(NotesSort.ByNote);		// the details pane's "Sort notes by" menu
				Assert.Equal(NotesSort.ByNote, items.GetNotesOrderBy());
				Assert.Equal("alpha", items.GetAnnotation(0).NoteText);
				// Filtering by a highlighter ID keeps only that highlighter's rows: the one on
				// element 2, whose note is "alpha".
				items.FilterHighlights(new ArrayList { green.ID });
				Assert.Equal(1, items.Count);
				Assert.Equal("alpha", items.GetAnnotation(0).NoteText);
				// As AssetViewModel hands over the chosen categories: a highlighter's filters, any other is ignored.
				items.FilterHighlights(new ArrayList { new MNavTreeItem(green), MBookshelfBrowse.Instance.SourceItems().Items[0] });
				Assert.Equal(1, items.Count);
				Assert.Equal("alpha", items.GetAnnotation(0).NoteText);

				// Moves every highlight of the first highlighter to the second, so the second then
				// has both.
				yellow.MigrateHighlights(green);
				Assert.Equal(2, green.HighlightCount);
				MAnnotation gone = at(2);
				// Deleting the annotation takes it out of a freshly read collection at once; the
				// manager is Reset to re-read its rows.
				gone.Delete();
				Assert.Single(collection.Annotations);
				items.Reset();
				Assert.Equal(1, items.Count);
				// Once disposed, the annotation throws ObjectDisposedException on reading its
				// note.
				gone.Dispose();
				Assert.Throws<ObjectDisposedException>(() => gone.NoteText);
			} finally {
				yellow.Delete(); green.Delete();
				File.Delete(file);
			}
		}

		[Fact]
		public void SharingTasksRunAndAreLoggedInTheActivityList()
		{
			// Init must come before RunSharingTasks, which sets the tasks up for the run.
			MMarkerDatabase db = MMarkerDatabase.Instance;
			int runs = 0, changed = 0;
			var logged = new List<string>();
			EventHandler<EventArgs> onRun = (s, e) => runs++, onChanged = (s, e) => changed++;
			LogEventHandler onLog = logged.Add;
			db.WebServiceStarted += onRun; MActivityList.Instance.ActivityListChanged += onChanged; MOLog.Instance.LogEvent += onLog;
			try {
				// The new activity entry lands at the old count, which is the index read back
				// below.
				int before = MActivityList.Instance.ActivityInfoList.Count;
				db.InitSharingTasks();
				db.RunSharingTasks();
				Assert.Equal(1, runs);
				Assert.True(changed > 0);
				var last = (MActivityInfo)MActivityList.Instance.ActivityInfoList[before];
				Assert.Equal("Note sharing", last.Desc);
				// Busy is already false when RunSharingTasks returns, so here the whole run
				// finishes within the call.
				Assert.False(db.Busy);
				MLog.SingleQuery("9780000000001", 3);
				// One logged line, tab-separated, ending in the event name and both arguments.
				Assert.EndsWith("\tSingleQuery\t9780000000001\t3", Assert.Single(logged));
			} finally {
				db.WebServiceStarted -= onRun; MActivityList.Instance.ActivityListChanged -= onChanged; MOLog.Instance.LogEvent -= onLog;
			}
		}

		[Fact]
		public void CollectionHoldsBooksAndFindsThemByCategoryPath()
		{
			MNavTreeItem root = MBookshelfBrowse.Instance.SourceItems();
			MNavTreeItem shelf = root.Items.Cast<MNavTreeItem>().Single(i => i.IsBookshelfCollection);
			// The new collection hangs under the bookshelf collection item; adding the same URL a
			// second time returns false.
			MNavTreeItem added = shelf.AddCollection();
			added.RenameCollection("Pharmacology");
			Assert.True(added.AddItem("vbk:9780000000001", "Drugs", "Smith"));
			Assert.False(added.AddItem("vbk:9780000000001", "Drugs", "Smith"));

			// The path lists category IDs below the root: the shelf, then the new collection;
			// after DeleteChild it is empty.
			var path = root.PathToCategoryID(added.CategoryID);
			Assert.Equal(new object[] { shelf.CategoryID, added.CategoryID }, path.Cast<object>().ToArray());
			// A fresh SourceItems tree still shows the new title, so the rename is stored and not
			// just set on the item.
			MNavTreeItem again = MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(i => i.IsBookshelfCollection)
				.Items.Cast<MNavTreeItem>().Single(i => i.CategoryID == added.CategoryID);
			Assert.Equal("Pharmacology", again.Title);

			var manager = new MBookListManager { Categories = new ArrayList { added.CategoryID } };
			// BuildResults must run after Categories is set and before BookList is read.
			manager.BuildResults();
			Assert.Equal(new[] { "vbk:9780000000001" }, manager.BookList().Cast<MNavTreeItem>().Select(i => i.URL).ToArray());
			// The bookshelf collection item is not among the hidable source items.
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
				// Adding "insulin" again moves it to the front rather than listing it twice;
				// Take(2) ignores older entries left by other tests.
				recent.AddRecentlySearched("insulin", "book");
				// Read as BookViewModel.SearchHistory and QuickLookupViewModel.SearchHistory read them.
				Assert.Equal(new[] { "insulin", "glucose" }, recent.BookSearchList.Cast<MRecentSearch>().Select(r => r.fTerms).Take(2).ToArray());
				Assert.DoesNotContain("insulin", recent.DictionarySearchList.Cast<MRecentSearch>().Select(r => r.fTerms));
				// Every add raises RecentSearchesChanged, the repeated one included, so the count
				// is 3.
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
			// With a limit of 2, adding 111, 222, 333, 222 moves 222 to the front and drops 111,
			// leaving 222 then 333; each of the four adds raises the event.
			MViewerPrefs.Instance.MaxRecentlyViewed = 2;
			try {
				foreach (string url in new[] { "vbk:111", "vbk:222", "vbk:333", "vbk:222" })
					recent.AddRecentItem(url);
				Assert.Equal(new[] { "vbk:222", "vbk:333" }, recent.ItemsList.Cast<MRecentItem>().Select(i => i.fURL).ToArray());
				Assert.Equal(2, recent.Count);
				Assert.Equal(4, changed);
			} finally {
				recent.RecentItemsChanged -= onChanged;
				// Sets the limit back to 10 so later tests do not run with a limit of 2.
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
				// Only the last word, "mito", is completed: both matches come back lowercased in
				// text order, "cells" is not offered, and the results are cleared once.
				job.StartJobWithTerms("cell mito");
				Assert.Equal(new[] { "mitochondria", "mitosis" }, words.ToArray());
				Assert.Equal(1, cleared);
				job.Dispose();
			} finally {
				File.Delete(file);
			}
		}

		/// <summary>
		/// Runs inside the second AppDomain through DoCallBack, so it reads the key and hands back
		/// its results only through GetData and SetData. Its singletons start fresh there, so
		/// everything it finds comes from what the first domain stored.
		/// </summary>
		static void ReadBackInNewDomain()
		{
			AppDomain d = AppDomain.CurrentDomain;
			d.SetData("value", MViewerPrefs.Instance.GetStringValue((string)d.GetData("key"), "missing"));
			MAnnotation note = new MSingleBookCollection((string)d.GetData("key")).Annotations.Cast<MAnnotation>().Single();
			d.SetData("note", note.Marker.Label + ": " + note.NoteText);
			// The collection was added at the root, yet on the next start it is a child of the
			// bookshelf category item.
			d.SetData("shelf", MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(i => i.IsBookshelfCategory).Items.Cast<MNavTreeItem>().Any(c => c.Title == (string)d.GetData("key")));
		}

		[Fact]
		public void PreferencesNotesAndCollectionsAreReadBackOnTheNextStart()
		{
			// The same key serves as preference name, book ISBN and collection title, so the
			// callback can find all three.
			string key = "Restart" + Guid.NewGuid().ToString("N"), book = Path.Combine(Path.GetTempPath(), key + ".vbk");
			MViewerPrefs.Instance.SetValue(key, "kept value");
			MBookshelfBrowse.Instance.SourceItems().AddCollection().RenameCollection(key);	// CollectionsViewModel.AddCollection with nothing selected
			// Only the preferences are saved explicitly; the note made after this call is still
			// read back, so notes are stored without a Save here.
			MViewerPrefs.Instance.Save();
			File.WriteAllLines(book, new[] { "1|section|outline=1|title=Liver", "2|p|text=Bile emulsifies fats." });
			var marker = new MMarker { Label = "Digestion" };
			var view = new MDashView(MLormeFen.GetBook(book), MDashViewKind.Book, 0);
			// The new domain copies this domain's setup information, so it loads the same
			// assemblies from the same base directory.
			AppDomain next = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
			try {
				marker.Active = true;
				view.ShowElement(2); view.SelectAll(); view.MakeHighlight();
				new MSingleBookCollection(key).Annotations.Cast<MAnnotation>().Single().NoteText = "exam";
				next.SetData("key", key);
				next.DoCallBack(ReadBackInNewDomain);
				Assert.Equal("kept value", next.GetData("value"));
				Assert.Equal("Digestion: exam", next.GetData("note"));
				Assert.Equal(true, next.GetData("shelf"));
			} finally {
				// The second domain is unloaded first, then the view, highlighter and book made
				// here are cleaned up.
				AppDomain.Unload(next); view.Dispose(); marker.Delete(); File.Delete(book);
			}
		}

		[Fact]
		public void EmptyBookAndUnknownHighlighterGiveNoRows()
		{
			// An unknown ISBN gives an empty collection, and filtering or sorting it is harmless.
			var collection = new MSingleBookCollection("no-such-isbn");
			collection.Filter(new MSearchTerms());
			collection.Sort(NotesSort.ByNote);
			Assert.Empty(collection.Annotations);
			using (var rtf = new MAnnotationToRTF())
				Assert.True(rtf.Empty());

			var items = new MBookItemsManager("vbk:no-such-isbn");
			items.FilterHighlights(new ArrayList { "no-such-marker" });
			Assert.Equal(0, items.Count);
			// Asking for a row past the end gives null, and an unknown unique ID gives -1; Count
			// stays 0 after Dispose.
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
				// A new highlighter is no subscription, so syncing it reports "Not a subscription"
				// through WebServiceFailed during the call.
				MMarkerDatabase.Instance.SyncHighlights(marker);
				Assert.Equal("Not a subscription", failure);
			} finally {
				MMarkerDatabase.Instance.WebServiceFailed -= onFail;
			}
			marker.Delete();
			// Dispose follows Delete; after it, reading Label throws ObjectDisposedException.
			marker.Dispose();
			Assert.Throws<ObjectDisposedException>(() => marker.Label);
		}
	}

	// Note sharing with the notes service of the services stand-in; each request the engine hands over is carried out.
	public class NoteSharingTests : IDisposable
	{
		readonly ServiceStandIn fServer = new ServiceStandIn();
		/// <summary>
		/// Eight hex digits added to emails, ISBNs and labels so accounts and highlighters from
		/// other runs on the shared server are not matched.
		/// </summary>
		readonly string fOldBase = Constants.DORREZOServiceBaseHREF, fTag = Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly List<string> fFailures = new List<string>();
		readonly EventHandler<WebServiceFailedEventArgs> fOnFail;

		public NoteSharingTests()
		{
			Constants.DORREZOServiceBaseHREF = fServer.Start();
			MHttpRequestObserver.Instance.ExecRequest += ServicesTests.CarryOut;
			// Failures are collected so each test can assert none occurred, or exactly one.
			MMarkerDatabase.Instance.WebServiceFailed += fOnFail = (s, e) => fFailures.Add(e.Message);
		}

		public void Dispose()
		{
			MMarkerDatabase.Instance.WebServiceFailed -= fOnFail;
			MHttpRequestObserver.Instance.ExecRequest -= ServicesTests.CarryOut;
			Constants.DORREZOServiceBaseHREF = fOldBase;
			fServer.Stop();
		}

		/// <summary>
		/// Registers a tagged account with password "pw" and saves it as the credentials, so the
		/// next service call is made as that account.
		/// </summary>
		string SignIn(string name)
		{
			string email = name + fTag + "@example.org";
			ServicesTests.Register(email, "pw");
			LicenseService.Instance.SaveCredentials(email, "pw");
			return email;
		}

		/// <summary>A one-passage book whose passage gets a highlight of mine with a note, then published by account "pub".</summary>
		MDashView PublishNotedPassage(string isbn, string title, string text, MMarker mine, out string book, out string publisher)
		{
			book = Path.Combine(Path.GetTempPath(), isbn + ".vbk");
			File.WriteAllLines(book, new[] { "1|section|outline=1|title=" + title, "2|p|text=" + text });
			var view = new MDashView(MLormeFen.GetBook(book), MDashViewKind.Book, 0);
			mine.Active = true;
			view.ShowElement(2); view.SelectAll(); view.MakeHighlight();
			// The note must exist before PublishHighlights so that it goes out with the highlight.
			Note(isbn, mine).NoteText = "see figure 2";
			// Publishing uses the saved credentials, so the publisher signs in just before it.
			publisher = SignIn("pub");
			MMarkerDatabase.Instance.PublishHighlights(mine);
			return view;
		}

		/// <summary>The publisher changes the note and publishes again; the subscriber then syncs its copy.</summary>
		void RepublishAndSync(string isbn, MMarker mine, MMarker copy, string text)
		{
			// The order matters: the note changes and is published as "pub", then "sub" syncs its
			// copy under its own credentials.
			SignIn("pub");
			Note(isbn, mine).NoteText = text;
			MMarkerDatabase.Instance.PublishHighlights(mine);
			SignIn("sub");
			MMarkerDatabase.Instance.SyncHighlights(copy);
		}

		static MAnnotation Note(string isbn, MMarker m)
		{
			// A fresh collection re-reads stored annotations; Single throws unless exactly one
			// belongs to that highlighter.
			return new MSingleBookCollection(isbn).Annotations.Cast<MAnnotation>().Single(a => a.Marker.ID == m.ID);
		}

		[Fact]
		public void HighlighterPublishedByOneAccountIsSubscribedToAndSyncedByAnother()
		{
			MMarkerDatabase db = MMarkerDatabase.Instance;
			string isbn = "97813" + fTag, book, publisher;
			var mine = new MMarker { Label = "Shared " + fTag };
			var view = PublishNotedPassage(isbn, "Kidney", "Nephrons filter blood.", mine, out book, out publisher);
			Func<MMarker, MAnnotation> note = m => Note(isbn, m);
			try {
				Assert.True(mine.IsShared);

				SignIn("sub");
				var subscribe = new SubscribeViewModel { Email = publisher };
				// Subscribing by the publisher's email creates a subscribed copy with the same
				// label, carrying the published note.
				subscribe.SubscribeCommand.Execute(null);
				Assert.True(subscribe.SubscribeSuccess);
				MMarker copy = MMarker.GetMarkers().Cast<MMarker>().Single(m => m.IsSubscribed && m.Label == mine.Label);
				Assert.Equal("see figure 2", note(copy).NoteText);
				// The publisher's email appears as a category in the grouped highlighters.
				Assert.Contains(MMarker.GetGroupedMarkers().Items.Cast<MNavTreeItem>(), i => i.IsMarkerGroupCategory && i.Title == publisher);

				RepublishAndSync(isbn, mine, copy, "see table 1");
				Assert.Equal("see table 1", note(copy).NoteText);

				db.AddFriend(new MFriend("Publisher", publisher, false));
				db.AddFriend(new MFriend("Nobody", "nobody" + fTag + "@example.org", false));
				db.SyncFriends();
				// After SyncFriends only the registered address has a valid account; the tag
				// filter skips friends added in other runs.
				Assert.Equal(new[] { publisher }, db.GetFriends().Cast<MFriend>().Where(f => f.Email.Contains(fTag) && f.HasValidAccount).Select(f => f.Email));
				Assert.Empty(fFailures);
				copy.Delete();
			} finally {
				view.Dispose(); mine.Delete(); File.Delete(book);
			}
		}

		[Fact]
		public void NoteChangedHereAndByThePublisherIsAConflictTheServersVersionCanWin()
		{
			MMarkerDatabase db = MMarkerDatabase.Instance;
			string isbn = "97814" + fTag, book, publisher;
			var mine = new MMarker { Label = "Conflict " + fTag };
			Func<MMarker, MAnnotation> note = m => Note(isbn, m);
			var view = PublishNotedPassage(isbn, "Liver", "Hepatocytes store glycogen.", mine, out book, out publisher);
			var conflicts = new List<MNoteSharingConflicts>();
			EventHandler<MNoteSharingConflicts> onConflict = (s, e) => conflicts.Add(e);
			// NoteSharingService (once made by another test) answers with the WPF dialog, which can't load here: set it aside.
			var app = (EventHandler<MNoteSharingConflicts>)typeof(MMarkerDatabase).GetField("fWebServiceConflict", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(db);
			db.WebServiceConflict -= app;
			db.WebServiceConflict += onConflict;
			try {
				SignIn("sub");
				new SubscribeViewModel { Email = publisher }.SubscribeCommand.Execute(null);
				MMarker copy = MMarker.GetMarkers().Cast<MMarker>().Single(m => m.IsSubscribed && m.Label == mine.Label);
				// A local edit before the republish means both sides have changed the note.
				note(copy).NoteText = "my reading";
				RepublishAndSync(isbn, mine, copy, "see table 1");
				// Sync keeps the local text and reports the clash as one MNoteSharingConflicts
				// through WebServiceConflict.
				Assert.Equal("my reading", note(copy).NoteText);	// kept, and the server's version is not listed beside it
				var vm = new ConflictResolutionViewModel(Assert.Single(conflicts));
				Assert.Equal(1, vm.Count);
				Assert.Equal("my reading", vm.LocalText);
				Assert.Equal("see table 1", vm.ServerText);
				bool done = false;
				vm.Done += (s, e) => done = true;
				// Keeping the server's version writes "see table 1" into the copy's note and
				// raises Done.
				vm.KeepServerCommand.Execute(null);
				Assert.True(done);
				Assert.Equal("see table 1", note(copy).NoteText);
				Assert.Empty(fFailures);
				copy.Delete();
			} finally {
				db.WebServiceConflict -= onConflict;
				// The handler taken off earlier is put back so the shared database is left as it
				// was found.
				db.WebServiceConflict += app;
				view.Dispose(); mine.Delete(); File.Delete(book);
			}
		}

		[Fact]
		public void SubscribingToAnUnknownAddressOrSyncingWithTheServiceDownFails()
		{
			MMarkerDatabase db = MMarkerDatabase.Instance;
			SignIn("reader");
			var subscribe = new SubscribeViewModel { Email = "nobody" + fTag + "@example.org" };
			subscribe.SubscribeCommand.Execute(null);
			Assert.False(subscribe.SubscribeSuccess);
			// An unregistered address fails the subscription, and the message names it.
			Assert.Contains("nobody" + fTag, subscribe.Message);

			// With the server stopped, the failure list is cleared of anything the subscription
			// added, so one sharing run must report exactly one failure.
			fServer.Stop();
			fFailures.Clear();
			db.SyncingOn = true;
			try { db.InitSharingTasks(); db.RunSharingTasks(); }
			finally { db.SyncingOn = false; db.Quit(); }
			Assert.Single(fFailures);
			Assert.False(db.Busy);
			// The newest activity entry records the failed run.
			Assert.Equal("Failed", ((MActivityInfo)MActivityList.Instance.ActivityInfoList[MActivityList.Instance.ActivityInfoList.Count - 1]).Status);
		}
	}
}
