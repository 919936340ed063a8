/*
 * Holds a shared native range chooser, built from either a view or a book, and exposes its page
 * labels, its from and to indices and its print limit. Every index property fetches the chooser
 * again from the shared pointer on each call. Label properties translate between labels and
 * indices through PageList. The two Validate methods return false and fill outError with a
 * localized message, or return true with an empty string.
 */
using System;
using System.Collections;

namespace JalreRio.Bookshelf.Base
{
	public class MPrintRangeChooser : IDisposable
	{
		private readonly NativeSharedPtr fPtr;

		/// <summary>
		/// The pages of a book view, within the book's print limit.
		/// </summary>
		public unsafe MPrintRangeChooser(MDashView inView)
		{
			fPtr = new NativeSharedPtr(Module1.NewRangeChooser(inView.ViewRef()));
		}

		public unsafe MPrintRangeChooser(MVBKPictureBook inBook)
		{
			fPtr = new NativeSharedPtr(Module1.NewRangeChooser(inBook.BookRef()));
		}

		/// <summary>
		/// Page labels, in page order.
		/// </summary>
		public unsafe ArrayList PageList
		{
			// Each read copies the labels into a new ArrayList, so any change made to the result
			// does not reach the chooser.
			get { return new ArrayList(Module1.RangeLabels(fPtr.GetRef())); }
		}

		public ArrayList VisiblePageList
		{
			// Both bounds are inclusive, so FromIndex 2 and ToIndex 5 give GetRange(2, 4), the
			// labels at indices 2 through 5.
			get { return PageList.GetRange(FromIndex, ToIndex - FromIndex + 1); }
		}

		public string FromPage
		{
			get { return (string)PageList[FromIndex]; }
			// IndexOf gives -1 for a label not in the list, and ValidatePageLabel tests membership
			// first.
			set { FromIndex = PageList.IndexOf(value); }
		}

		public string ToPage
		{
			get { return (string)PageList[ToIndex]; }
			set { ToIndex = PageList.IndexOf(value); }
		}

		public unsafe bool CanPrintSelection
		{
			get { return Module1.RangeSelection(fPtr.GetRef(), false); }
		}

		public unsafe bool PrintSelection
		{
			get { return Module1.RangeSelection(fPtr.GetRef(), true); }
			set { Module1.SetRangePrintSelection(fPtr.GetRef(), value); }
		}

		/// <summary>
		/// From the first page, as many pages as the print limit allows.
		/// </summary>
		public void SetDefaultRange()
		{
			FromIndex = 0;
			// With a limit of 10 the range is indices 0 to 9. Without a limit it runs to IndexMax,
			// the last index.
			ToIndex = HasPageLimit ? PageLimit - 1 : IndexMax;
		}

		public unsafe void SetPageRect(int width, int height, int left, int top, int right, int bottom)
		{
			Module1.SetRangePageRect(fPtr.GetRef(), new int[] { width, height, left, top, right, bottom });
		}

		public bool ValidatePageLabel(string inLabel, out string outError)
		{
			// An empty outError means the label was found.
			outError = PageList.Contains(inLabel) ? string.Empty : string.Format(UIAssets.GetString("PageNotFound"), inLabel);
			return outError.Length == 0;
		}

		/// <summary>
		/// A whole number of pages from FromIndex, within the book and the print limit.
		/// </summary>
		public bool ValidateNumberOfPages(string inPages, out string outError)
		{
			int pages;
			outError = string.Empty;
			// Text that does not parse, a count below 1, or a range past the last page all fail.
			// With FromIndex 3 and IndexMax 9, 8 pages ends at index 10 and fails, and the message
			// offers 7. A count within the book is then checked against the print limit.
			if (!int.TryParse(inPages, out pages) || pages < 1 || FromIndex + pages - 1 > IndexMax)
				outError = string.Format(UIAssets.GetString("PageCountNotValid"), inPages, IndexMax - FromIndex + 1);
			else if (HasPageLimit && pages > PageLimit)
				outError = string.Format(UIAssets.GetString("PrintDRMLimit2"), PageLimit);
			return outError.Length == 0;
		}

		private void Cleanup()
		{
			fPtr.Reset(0);
		}

		public unsafe bool HasPageLimit
		{
			get
			{
				return NativeMethods.HasPageLimit(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		public unsafe int PageLimit
		{
			get
			{
				return NativeMethods.GetPageLimit(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		public unsafe bool CanPrint
		{
			get
			{
				return NativeMethods.CanPrint(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		public unsafe int NumberOfPages
		{
			get
			{
				return NativeMethods.GetNumberOfPages(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
			set
			{
				NativeMethods.SetNumberOfPages(NativeMethods.GetRangeChooser(fPtr.GetRef()), value);
			}
		}

		public unsafe int FromIndex
		{
			get
			{
				return NativeMethods.GetFromIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
			set
			{
				NativeMethods.SetFromIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()), value);
			}
		}

		public unsafe int ToIndex
		{
			get
			{
				return NativeMethods.GetToIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
			set
			{
				NativeMethods.SetToIndex(NativeMethods.GetRangeChooser(fPtr.GetRef()), value);
			}
		}

		public unsafe int IndexMax
		{
			get
			{
				return NativeMethods.GetIndexMax(NativeMethods.GetRangeChooser(fPtr.GetRef()));
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					Cleanup();
				}
				finally
				{
					((IDisposable)fPtr).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
