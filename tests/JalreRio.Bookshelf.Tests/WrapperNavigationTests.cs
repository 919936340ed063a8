/*
 * Opens tiny.vbk afresh in each test and checks three structures built from it against the book's
 * element IDs: the contents tree built from the outline, the sorted back-of-book index, and
 * content search hits grouped into section rows.
 */
using System;
using System.IO;
using System.Linq;
using JalreRio.Bookshelf.Base;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// Contents, back-of-book index and in-book search of Data/tiny.vbk through the Base wrapper and the stand-in.
	public class WrapperNavigationTests
	{
		/// <summary>
		/// Each call opens a new book, so no test sees state left by another.
		/// </summary>
		static MLormeFen Tiny() { return MLormeFen.GetBook(WrapperBooksTests.Data("tiny.vbk")); }

		[Fact]
		public void ContentsFollowTheOutlineNumbers()
		{
			var top = new MTableOfContents(Tiny()).Items.Cast<MNavTreeItem>().ToList();
			Assert.Equal(new[] { "Rivers", "Seas" }, top.Select(i => i.Title));
			Assert.Equal(new[] { 1, 7 }, top.Select(i => i.ElementID));
			MNavTreeItem springs = top[0].Items.Cast<MNavTreeItem>().Single();
			Assert.Equal(5, springs.ElementID);
			Assert.False(springs.HasChildren);
			// The item's URL ends with its outline number, 1.1, which belongs to element 5.
			Assert.EndsWith("#outline(1.1)", springs.URL);
		}

		[Fact]
		public void IndexIsSortedWithSubEntriesAndLetterSeparators()
		{
			var items = MIndex.BuildTree(Tiny()).Items.Cast<MNavTreeItem>().ToList();
			// Entries are sorted, with a separator between different first letters. A separator's
			// title is not compared; it is shown as "".
			Assert.Equal(new[] { "estuary", "", "river", "", "sea" }, items.Select(i => i.IsSeparator ? "" : i.Title));
			Assert.Equal(4, items[0].ElementID);
			Assert.Equal(2, items[2].ElementID);
			// A sub-entry hangs under its main entry: "springs" sits under "river" with element 6.
			MNavTreeItem sub = items[2].Items.Cast<MNavTreeItem>().Single();
			Assert.Equal("springs", sub.Title);
			Assert.Equal(6, sub.ElementID);
		}

		[Fact]
		public void SearchFindsEachOccurrenceAndGroupsThemBySection()
		{
			MLormeFen book = Tiny();
			var terms = new MSearchTerms { Content = "river" };
			MSearchResults hits = book.Search(terms);
			Assert.Equal(3, hits.BookHitCount);
			// Hits are grouped under section rows. Rivers has one child row at element 2, and the
			// row under Springs is marked as a hit.
			var rows = MContentSearchResults.Create(book, terms, hits).Results.Cast<MContentSearchResultRow>().ToList();
			Assert.Equal(new[] { "Rivers", "Springs" }, rows.Select(r => r.TitleText));
			Assert.Equal(new[] { 2 }, rows[0].Children.Cast<MContentSearchResultRow>().Select(r => r.ElementID));
			Assert.True(((MContentSearchResultRow)rows[1].Children[0]).IsSearchHit);
			// A search with no hits gives null rather than an empty result set.
			Assert.Null(MContentSearchResults.Create(book, terms, book.Search(new MSearchTerms { Content = "desert" })));
		}
	}
}
