/*
 * Reads a book through the reading-side view models and commands, using tiny.vbk and tiny.pdf from
 * the Data folder. TinyCopy copies the vbk under a fresh ISBN, so that the highlights each check
 * counts are its own. Highlight shows an element, selects all and highlights it with the active
 * marker. Markers made by a check are deleted in its finally block, and copied files are removed
 * there too.
 */
using System;
using System.IO;
using System.Linq;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using JalreRio.Bookshelf.ViewModel;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// Reading a book through the reading-side view models and commands that load under Mono, on Data/tiny.vbk.
	// The TOC, notes, figures, terms, index, quick lookup and book view models override or hold WPF types
	// (ImageSource Icon, TreeItemViewModel.fImage), so Mono can't load them; see the report.
	public class ReadingTests
	{

		// The tiny book under a fresh ISBN, so its highlights are this test's own.
		static MDashView TinyCopy(out string file)
		{
			// "97822" plus 8 hex digits forms the ISBN. The file name without its extension is
			// what MSingleBookCollection is given later.
			file = Path.Combine(Path.GetTempPath(), "97822" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".vbk");
			File.Copy(WrapperBooksTests.Data("tiny.vbk"), file);
			return new MDashView(MLormeFen.GetBook(file), MDashViewKind.Book, IntPtr.Zero);
		}

		/// <summary>
		/// Each call adds one annotation, made with whichever marker is active at the time.
		/// </summary>
		internal static void Highlight(MDashView view, int element) { view.ShowElement(element); view.SelectAll(); view.MakeHighlight(); }

		[Fact]
		public void BookWithoutLicenceDoesNotPassTheOpeningCheck()
		{
			// The link is vbk: + ISBN. With no licence, the book is neither licensed nor expired.
			using (var link = new MVSTILink("vbk:" + MLormeFen.GetBook(WrapperBooksTests.Data("tiny.vbk")).ISBN))
			{
				Assert.False(MAssetManager.Instance.HaveLicenseFor(link.BaseURL));
				Assert.False(MAssetManager.Instance.HasExpired(link.BaseURL));
			}
		}

		[Fact]
		public void HighlighterListFollowsAddedSelectedAndDeletedHighlighters()
		{
			var list = new HighlighterListViewModel();
			// New markers show up in the list straight away. The rows are found by marker ID.
			var a = new MMarker { Label = "A " + Guid.NewGuid().ToString("N") };
			var b = new MMarker { Label = "B " + Guid.NewGuid().ToString("N") };
			try {
				Func<MMarker, HighlighterViewModel> row = m => list.Highlighters.SingleOrDefault(h => h.Highlighter.ID == m.ID);
				Assert.Equal(a.Label, row(a).Label);
				// Making b active makes it the list's active highlighter.
				b.Active = true;
				Assert.Equal(b.ID, list.ActiveHighlighter.Highlighter.ID);
				// Choosing a row stores its marker ID as the active one in the viewer prefs.
				list.ActiveHighlighter = row(a);
				Assert.Equal(a.ID, MViewerPrefs.Instance.ActiveMarkerID);
				Assert.Equal(a.Label, list.ActiveHighlighterName);
				// Setting null leaves a as the active highlighter.
				list.ActiveHighlighter = null;
				Assert.Equal(a.ID, list.ActiveHighlighter.Highlighter.ID);
				b.Delete();
				Assert.Null(row(b));
			} finally {
				a.Delete();
			}
		}

		[Fact]
		public void RemovedHighlightersHighlightsMoveToTheChosenOne()
		{
			string file;
			MDashView view = TinyCopy(out file);
			// The long label shows how it is cut short: the view model keeps "A very long highli"
			// but not "name", along with the count 2 of its highlights.
			var gone = new MMarker { Label = "A very long highlighter name" };
			var kept = new MMarker { Label = "Kept " + Guid.NewGuid().ToString("N") };
			try {
				gone.Active = true;
				Highlight(view, 2); Highlight(view, 6);
				var vm = new RemoveHighlighterViewModel(gone);
				Assert.Contains("A very long highli", vm.Label);
				Assert.DoesNotContain("name", vm.Label);
				Assert.Contains("2", vm.Label);
				// The marker being removed is not offered as a target.
				Assert.DoesNotContain(vm.Highlighters, h => h.Highlighter.ID == gone.ID);
				vm.HighlighterChoice = vm.Highlighters.Single(h => h.Highlighter.ID == kept.ID);
				Assert.Equal(kept.Label, vm.HighlighterChoiceText);
				// Both highlights move to the chosen marker, so the counts become 2 and 0.
				vm.TransferHighlights();
				Assert.Equal(2, kept.HighlightCount);
				Assert.Equal(0, gone.HighlightCount);
			} finally {
				gone.Delete(); kept.Delete(); File.Delete(file);
			}
		}

		[Fact]
		public void NoteMenuCommandsMoveAHighlightAndHideItsHighlighter()
		{
			string file;
			MDashView view = TinyCopy(out file);
			var from = new MMarker(); var to = new MMarker();
			try {
				from.Active = true;
				Highlight(view, 2);
				var collection = new MSingleBookCollection(Path.GetFileNameWithoutExtension(file));
				MAnnotation note = collection.Annotations.Cast<MAnnotation>().Single();
				// Without an annotation the command cannot run.
				Assert.False(new ChangeHighlighterCommand(to.ID).CanExecute(null));
				var change = new ChangeHighlighterCommand(note, to.ID);
				Assert.True(change.CanExecute(null));
				change.Execute(null);
				Assert.Equal(to.ID, note.Marker.ID);
				Assert.Equal(1, to.HighlightCount);
				// An unknown marker ID leaves the note's marker as it was.
				new ChangeHighlighterCommand(note, "no-such-highlighter").Execute(null);
				Assert.Equal(to.ID, note.Marker.ID);

				// The marker is read back from GetMarkers to see that it is hidden; an empty ID
				// cannot run.
				new HideHighlighterCommand(to.ID).Execute(null);
				Assert.False(MMarker.GetMarkers().Cast<MMarker>().Single(m => m.ID == to.ID).Visible);
				Assert.False(new HideHighlighterCommand("").CanExecute(null));
			} finally {
				from.Delete(); to.Delete(); File.Delete(file);
			}
		}

		[Fact]
		public void FiguresAreNumberedFromOneAsTheFiguresListNumbersThem()
		{
			using (var mgr = new MFigureManager(MLormeFen.GetBook(WrapperBooksTests.Data("tiny.vbk"))))
			{
				// FigureListViewModel.LoadList makes items 1..FigureCount and shows, copies and
				// locates them by that number.
				mgr.Filter(string.Empty);
				Assert.Equal(2, mgr.FigureCount);
				var items = Enumerable.Range(1, mgr.FigureCount).Select(i => new FigureItemViewModel(mgr, i, new MSearchTerms())).ToList();
				Assert.Equal(new[] { "Map of the river", "Tides table" }, items.Select(i => i.Title));
				// The first figure is element 3, and only the second figure is a table.
				Assert.Equal(3, mgr.ElementID(1));
				Assert.True(mgr.IsTable(2) && !mgr.IsTable(1));
				// Figure numbers start at 1, so 0 gives null.
				Assert.Null(mgr.MakeFigure(0));
				// Scope 7 narrows the list to that section's one figure, element 9. Scope 0 shows
				// all figures again, which the filter then narrows to titles holding "map".
				mgr.ScopeID = 7;
				Assert.Equal(1, mgr.FigureCount);
				Assert.Equal(9, mgr.ElementID(1));
				mgr.ScopeID = 0;
				mgr.Filter("map");
				Assert.Equal(new[] { "Map of the river" }, Enumerable.Range(1, mgr.FigureCount).Select(i => new FigureItemViewModel(mgr, i, null).Title));
			}
		}

		[Fact]
		public void PrintChooserKeepsTheRangeWithinThePageLimit()
		{
			var prc = new MPrintRangeChooser(new MDashView(MLormeFen.GetBook(WrapperBooksTests.Data("tiny.vbk")), MDashViewKind.Book, IntPtr.Zero));
			prc.SetDefaultRange();
			var vm = new PrintChooserViewModel(prc);
			Assert.True(vm.HasPageLimit && vm.CanPrint);
			// The book's print limit is 2 pages, and DRMLabel names it.
			Assert.Equal(2, vm.MaxPages);
			Assert.Contains("2", vm.DRMLabel);
			Assert.Equal(2, vm.VisiblePages.Count);
			string from = vm.FromPage, to = vm.ToPage;

			// Asking for 3 pages flags an error that names the limit, and NumberOfPages goes back
			// to 2.
			vm.NumberOfPages = 3;
			Assert.True(vm.HasError);
			Assert.Contains("2", vm.ErrorMessage);
			Assert.Equal(2, vm.NumberOfPages);
			// A label that is not in the list is refused, so ToPage keeps its old value.
			vm.ToPage = "no such page";
			Assert.Equal(to, vm.ToPage);
			Assert.True(vm.ValidateFromPage("no such page"));

			// Setting To equal to From leaves a single page, which clears the error.
			vm.ToPage = from;
			Assert.False(vm.HasError);
			Assert.Equal(1, vm.NumberOfPages);
			Assert.Single(vm.VisiblePages);
			Assert.True(vm.CanPrint);
		}

		[Fact]
		public void PictureBookPrintRangePastTheLimitIsRefused()
		{
			// As PDFBookHost offers printing and PrintChooserDialog binds its DomainUpDowns (Pages, FromIndex/ToIndex, FromPage/ToPage).
			var prc = new MPrintRangeChooser(MVBKPictureBook.GetBook(WrapperBooksTests.Data("tiny.pdf")));
			Assert.True(prc.CanPrint);
			var vm = new PrintChooserViewModel(prc);
			// The pages are labelled 1 to 3. A range up to index 2 covers three pages, past the
			// limit, so printing is off; starting from index 1 covers two, and printing is allowed
			// again.
			Assert.Equal(new[] { "1", "2", "3" }, vm.Pages);
			vm.ToPage = vm.Pages[2];
			Assert.Equal(2, vm.ToIndex);
			Assert.False(vm.CanPrint);
			vm.FromPage = vm.Pages[1];
			Assert.Equal(1, vm.FromIndex);
			Assert.True(vm.CanPrint);
		}

		[Fact]
		public void CopyPastTheLimitShowsTheDRMNotice()
		{
			MLormeFen book = MLormeFen.GetBook(WrapperBooksTests.Data("tiny.vbk"));
			var view = new MDashView(book, MDashViewKind.Book, IntPtr.Zero);
			// As BookViewModel.DRMNotifyVM and BookContentView join them.
			var vm = new DRMNotifyViewModel { PrintEnabled = book.PrintDRMLimit != 0, CopyEnabled = book.CopyDRMLimit != 0 };
			// The view reports its copy-limit state; copying the whole tiny book puts DRM in
			// effect.
			view.CopyDRMStateChanged += e => vm.CopyDRMExceeded = e;
			Assert.False(vm.DRMInEffect);
			view.SelectAll();
			view.CopySelectedText();
			Assert.True(vm.DRMInEffect);
			Assert.Equal(UIAssets.GetString("DRMCopyLimitText"), vm.Description);

			vm.PrintDRMExceeded = true;
			// The description follows which limits are exceeded: copy alone, copy and print, or
			// copying not allowed at all.
			Assert.Equal(UIAssets.GetString("DRMCopyAndPrintLimitText"), vm.Description);
			vm.CopyDRMExceeded = false; vm.PrintDRMExceeded = false; vm.CopyEnabled = false;
			Assert.Equal(UIAssets.GetString("DRMNoCopyText"), vm.Description);
			// With copying disabled, DRM stays in effect even though no limit is exceeded;
			// enabling copying again clears it.
			Assert.True(vm.DRMInEffect);
			vm.CopyEnabled = true;
			Assert.False(vm.DRMInEffect);
		}
	}
}
