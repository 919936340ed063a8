/*
 * Exercises the Base wrapper on the book files in the Data folder: opening and checking a book,
 * the picture book's outline and search, paging and the copy and print limits of a book view,
 * missing or empty files, the download queue, and a licence update run through the HTTP request
 * hand-over. Most tests build their own objects; the ones that use the shared
 * MAssetDownload.Instance or MHttpRequestObserver.Instance undo what they add before ending, by
 * cancelling their downloads or removing their handler in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Stubs;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// Books, book views, printing, downloads and the licence update
	// through the Base wrapper and the viewer library stand-in (Data/tiny.* is a book in its format).
	public class WrapperBooksTests
	{
		/// <summary>
		/// Resolves against the application base directory rather than the working directory, so
		/// the files are found however the runner is started; WrapperNavigationTests uses it too.
		/// </summary>
		internal static string Data(string name) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name); }

		[Fact]
		public void OpenedBookGivesItsLimitsPagesAndSections()
		{
			// The file info is disposed only after the book has been created from it.
			using (var info = new MVBKFileInfo(Data("tiny.vbk")))
			{
				Assert.True(info.IsLormeFen() && info.BookIsValid());
				MLormeFen book = info.CreateLormeFen();
				// The print limit of 2 is the same figure MPrintRangeChooser reports as PageLimit
				// in PrintRangePastThePageLimitIsRejected.
				Assert.Equal(2, book.PrintDRMLimit);
				Assert.Equal(1, book.CopyDRMLimit);
				Assert.True(book.HasPageNumbers);
				// Outline number "1.1" leads to the section that starts at element 5. Element 6
				// lies inside that section, so the element lookup also gives 5: it finds the
				// enclosing section, not only one that starts exactly at the element.
				SectionInfo springs = book.GetSectionForOutline("1.1");
				Assert.Equal(5, springs.ElementID);
				Assert.Equal(5, book.GetSectionForElementID(6).SectionID);
			}
		}

		[Fact]
		public void PictureBookOutlineAndSearchHits()
		{
			MVBKPictureBook book = MVBKPictureBook.GetBook(Data("tiny.pdf"));
			List<MPDFOutlineNode> top = book.GetOutlineRoot().Children;
			Assert.Equal(new[] { "Rivers", "Seas" }, top.ConvertAll(n => n.GetOutlineText()));
			Assert.Equal(MPDFOutlineRole.Chapter, top[0].GetRoleType());
			MPDFOutlineNode springs = top[0].GetChild(0);
			// The page label is the book's own numbering and need not match the location's page:
			// here the label is "2" and Page is 1.
			Assert.Equal("2", springs.GetPageLabel());
			Assert.Equal(1, springs.GetLocation().Page);
			Assert.False(springs.HasChildren());
			// The results are disposable, hence the using block. The 3 hits for "river" match the
			// count the vbk search gives in WrapperNavigationTests.
			using (MPictureBookSearchResults hits = book.Search("river"))
				Assert.Equal(3, hits.CountResults());
		}

		[Fact]
		public void BookViewPagesAndReportsItsLocation()
		{
			var view = new MDashView(MLormeFen.GetBook(Data("tiny.vbk")), MDashViewKind.Book, IntPtr.Zero);
			var seen = new List<int>();
			// Only the last reported location is checked, so the test holds whether a move raises
			// one event or several.
			view.NotifyLocationChanged += b => seen.Add(b.ItemElementID);
			view.ShowElement(5);
			Assert.Equal(5, seen[seen.Count - 1]);
			view.NextPage();
			// The next page is only required to lie past element 5; going back must land exactly
			// on 5 again.
			Assert.True(seen[seen.Count - 1] > 5);
			view.PreviousPage();
			Assert.Equal(5, seen[seen.Count - 1]);
			view.Dispose();
		}

		[Fact]
		public void CopyingPastTheBooksCopyLimitIsRefused()
		{
			var view = new MDashView(MLormeFen.GetBook(Data("tiny.vbk")), MDashViewKind.Book, IntPtr.Zero);
			// This starts as null so that Assert.True fails if CopyDRMStateChanged is never
			// raised.
			bool? exceeded = null;
			view.CopyDRMStateChanged += e => exceeded = e;
			view.SelectAll();
			Assert.True(view.CanCopySelection());
			// With a copy limit of 1, one copy of the whole selection uses up the allowance, after
			// which CanCopySelection turns false.
			view.CopySelectedText();
			Assert.True(exceeded);
			Assert.True(view.IsCopyLimitExceeded());
			Assert.False(view.CanCopySelection());
		}

		[Fact]
		public void PrintRangePastThePageLimitIsRejected()
		{
			var chooser = new MPrintRangeChooser(new MDashView(MLormeFen.GetBook(Data("tiny.vbk")), MDashViewKind.Book, IntPtr.Zero));
			Assert.Equal(2, chooser.PageLimit);
			string error;
			// The text "3" is over the limit of 2. The message comes back through the out
			// parameter and names the limit.
			Assert.False(chooser.ValidateNumberOfPages("3", out error));
			Assert.Contains("2", error);
			chooser.NumberOfPages = 3;
			Assert.False(chooser.CanPrint);
			// Setting 3 pages leaves CanPrint false; the default range brings it back within the
			// limit, which shows two pages.
			chooser.SetDefaultRange();
			Assert.True(chooser.CanPrint);
			Assert.Equal(2, chooser.VisiblePageList.Count);
		}

		[Fact]
		public void MissingOrEmptyBookFileIsReportedAndNotOpened()
		{
			using (var missing = new MVBKFileInfo(Data("none.vbk")))
				Assert.True(missing.BookIsMissing());
			using (var empty = new MVBKFileInfo(Data("empty.vbk")))
				Assert.True(empty.BookIsCorrupted());
			// Opening a missing file throws instead of returning a book.
			Assert.Throws<FileNotFoundException>(() => MLormeFen.GetBook(Data("none.vbk")));
		}

		[Fact]
		public void TwoQueuedDownloadsAndOneCanceled()
		{
			MAssetDownload downloads = MAssetDownload.Instance;
			// Fresh GUID URLs keep these entries apart from anything else queued on the shared
			// instance.
			string a = "vbk:" + Guid.NewGuid().ToString("N"), b = "vbk:" + Guid.NewGuid().ToString("N");
			var canceled = new List<string>();
			EventHandler<DownloadEventArgs> onCanceled = (s, e) => canceled.Add(e.AssetURL);
			downloads.DownloadCanceled += onCanceled;
			downloads.AddDownloadsFromXML("<library><asset url='" + a + "' href='http://127.0.0.1:9/a.vbk'/><asset url='" + b + "' href='http://127.0.0.1:9/b.vbk'/></library>");
			Assert.True(downloads.IsPendingOrActive(a) && downloads.IsPendingOrActive(b));
			// Cancelling b raises DownloadCanceled for b alone and leaves a queued.
			downloads.Cancel(b);
			Assert.Equal(new[] { b }, canceled);
			Assert.False(downloads.IsPendingOrActive(b));
			Assert.True(downloads.IsPendingOrActive(a));
			// Cancelling a and removing the handler leaves the shared queue as it was found.
			downloads.Cancel(a);
			downloads.DownloadCanceled -= onCanceled;
		}

		[Fact]
		public void LicenceUpdateEndsInTheServersRefusal()
		{
			using (var server = new ServiceStandIn())
			{
				string baseURL = server.Start();
				// Registers the user directly on the server, so the update's sign-in succeeds and
				// the refusal comes from the licence step.
				using (var web = new WebClient())
					web.UploadString(baseURL + "users?api_key=k", "<user><email>lic@example.org</email><password>pw</password><first-name>L</first-name>"
						+ "<last-name>U</last-name><question-id>1</question-id><question-response>x</question-response></user>");
				// The application's HTTP service runs each request the engine hands over.
				MHttpRequestObserver.Instance.ExecRequest += ServicesTests.CarryOut;
				string error = null;
				bool finished = false;
				try
				{
					using (var update = new MLicenseUpdate(LicenseService.Instance.GetCredentials("lic@example.org", "pw")))
					{
						update.Error += e => error = e.Message;
						update.Finished += (s, e) => finished = true;
						// CarryOut answers each handed-over request inside the ExecRequest handler
						// with a blocking WebClient call.
						update.Start(baseURL + "locations?api_key=k", baseURL + "metadata/");
					}
				}
				finally { MHttpRequestObserver.Instance.ExecRequest -= ServicesTests.CarryOut; }
				// The server refuses the licence with 403. The error carries that code, Finished
				// is never raised, UpdateNeeded stays true, and the request log shows the POST did
				// reach the server.
				Assert.Contains("403", error);
				Assert.False(finished);
				Assert.True(MLicenseUpdate.UpdateNeeded);
				Assert.Contains("POST /license", server.Requests);
			}
		}
	}
}
