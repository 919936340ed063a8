/*
 * Checks that MViewerPrefs keeps book positions and the link colour, that a collection hidden
 * through its visibility preference drops out of the bookshelf tree, and that MBookListManager
 * narrows a collection's books to the search terms. The preferences and the bookshelf are shared
 * instances, so the tests use fresh keys or restore what they changed in finally blocks.
 */
using System;
using System.Collections;
using System.Linq;
using JalreRio.Bookshelf.Base;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	public class WrapperPrefsTests
	{
		[Fact]
		public void BookPlacesAndColoursAreKeptInThePreferences()
		{
			MViewerPrefs prefs = MViewerPrefs.Instance;
			// A key never used before, so the first reads find nothing: the book bookmark is not
			// valid and the PDF bookmark is null.
			string key = "win" + Guid.NewGuid().ToString("N");
			Assert.False(prefs.GetDashBookmark(key + ".Bookmark").IsValidBookBookmark());
			Assert.Null(prefs.GetPDFBookmark(key + ".Bookmark"));
			// The text "12,34" reads back as a bookmark with section 12 and item 34. Stored again
			// as a bookmark object, it reads back the same way.
			prefs.SetValue(key + ".Saved", "12,34");
			prefs.SetValue(key + ".Bookmark", prefs.GetDashBookmark(key + ".Saved"));
			MDashBookmark bm = prefs.GetDashBookmark(key + ".Bookmark");
			Assert.True(bm.IsValidBookBookmark());
			Assert.Equal(new[] { 12, 34 }, new[] { bm.SectionElementID, bm.ItemElementID });
			MPDFLocation at = MPDFLocation.ForPage(7);
			at.PositionY = 120.5f;
			prefs.SetValue(key + ".Pdf", at);
			MPDFLocation back = prefs.GetPDFBookmark(key + ".Pdf");
			// CompareTo returning 0 means page 7 and position 120.5 came back unchanged.
			Assert.Equal(0, at.CompareTo(back));

			int changed = 0;
			EventHandler<EventArgs> onChanged = (s, e) => changed++;
			PreferencesObserver.Instance.ColorsChanged += onChanged;
			try {
				MColor old = prefs.LinkTextColor;
				// Flipping the lowest bit of red always gives a colour different from the current
				// one, for example 200 to 201, so the first set is a real change.
				MColor pick = new MColor((byte)(old.R ^ 1), 40, 50);
				MColor.SetLinkTextColor(pick);
				Assert.Equal(new[] { pick.R, pick.G, pick.B }, new[] { prefs.LinkTextColor.R, prefs.LinkTextColor.G, prefs.LinkTextColor.B });
				Assert.Equal(1, changed);
				// Setting the same colour again raises no second ColorsChanged.
				MColor.SetLinkTextColor(pick);
				Assert.Equal(1, changed);
			} finally {
				PreferencesObserver.Instance.ColorsChanged -= onChanged;
			}
		}

		[Fact]
		public void CategoryHiddenOnTheCollectionsPageIsLeftOutOfTheTree()
		{
			// HidableSourceItems lists the reference category even while it is hidden, so its
			// title is available to build the visibility key.
			MNavTreeItem reference = MBookshelfBrowse.Instance.HidableSourceItems().Items.Cast<MNavTreeItem>().Single(i => i.IsReferenceCategory);
			Func<bool> shown = () => MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Any(i => i.IsReferenceCategory);
			MViewerPrefs.Instance.SetValue("collection_visibility." + reference.Title, 0);	// as CollectionPreferencesViewModel.Save writes it
			try {
				Assert.False(shown());
			} finally {
				// Writing 1 restores visibility for later tests, and the check after the finally
				// block confirms the category shows again.
				MViewerPrefs.Instance.SetValue("collection_visibility." + reference.Title, 1);
			}
			Assert.True(shown());
		}

		[Fact]
		public void BookListNarrowsToTitlesAndAuthorsMatchingTheSearchTerms()
		{
			MNavTreeItem shelf = MBookshelfBrowse.Instance.SourceItems().Items.Cast<MNavTreeItem>().Single(i => i.IsBookshelfCollection);
			// A throwaway collection under the bookshelf, removed in the finally block.
			MNavTreeItem added = shelf.AddCollection();
			try {
				added.AddItem("vbk:9780000000011", "Cardiology", "Jones");
				added.AddItem("vbk:9780000000012", "Neurology", "Smith");
				using (var manager = new MBookListManager { Categories = new ArrayList { added.CategoryID } }) {
					manager.SearchTerms = new MSearchTerms { Smart = "smith" };
					manager.BuildResults();
					Assert.Equal(new[] { "vbk:9780000000012" }, manager.BookList().Cast<MNavTreeItem>().Select(i => i.URL).ToArray());
					Assert.True(manager.HasSearchTerms());
					// Changing SearchTerms alone changes what BookList returns here, without
					// another BuildResults call: "cardio" matches part of the title Cardiology.
					manager.SearchTerms = new MSearchTerms { TitleAuthor = "cardio" };
					Assert.Equal(new[] { "vbk:9780000000011" }, manager.BookList().Cast<MNavTreeItem>().Select(i => i.URL).ToArray());
				}
			} finally {
				shelf.DeleteChild(added);
			}
		}
	}
}
