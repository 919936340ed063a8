using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Hosts a picture book's page view in the WPF tree. The wrapper gives the book's outline,
	/// pages and print ranges (MVBKPictureBook, MPrintRangeChooser); the host keeps what the page
	/// view shows: the current page, its back/forward history and the view mode. The wrapper has
	/// no text selection for page images, so selection, copy, highlight and speech stay off.
	/// </summary>
	public class PDFBookHost : HwndHost
	{
		public delegate void HasSelectionChangedHandler(bool inHasSelection);
		public delegate void ViewModeChangedHandler();
		public delegate void LocationChangedHandler(MPDFLocation inLocation);
		public delegate void DRMStateChangedHandler(bool inExceeded);
		public delegate void SearchBookEventHandler(object sender, SearchBookEventArgs e);
		public delegate void ToolTipEventHandler(object sender, MToolTip inToolTip);

		public event HasSelectionChangedHandler HasSelectionChanged;
		public event ViewModeChangedHandler ViewModeChanged;
		public event LocationChangedHandler ViewerLocationChanged;
		public event DRMStateChangedHandler CopyDRMStateChanged;
		public event SearchBookEventHandler SearchBook;
		public event ToolTipEventHandler ToolTipChanged;

		private enum Mode { Continuous, SinglePage, FacingPages }

		public PDFBookHost(MVBKPictureBook inBook)
		{
			fBook = inBook;
			using (MPrintRangeChooser prc = new MPrintRangeChooser(inBook))
			{
				fPages = prc.PageList ?? new ArrayList();
				fPrintEnabled = prc.CanPrint;
			}
		}

		#region HwndHost

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			return new HandleRef(this, hwndParent.Handle);
		}

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
		}

		#endregion

		#region Navigation

		public void Back() { Move(fBack, fForward); }

		public void Forward() { Move(fForward, fBack); }

		public bool CanGoBack { get { return fBack.Count > 0; } }

		public bool CanGoForward { get { return fForward.Count > 0; } }

		public MPDFLocation GetCurrentLocation() { return MPDFLocation.ForPage(fPage); }

		public MPDFOutlineNode GetOutlineRoot() { return fBook.GetOutlineRoot(); }

		public void GoToLocation(MPDFLocation inLocation) { if (inLocation != null && !inLocation.IsEmpty()) GoToPageIndex(inLocation.Page); }

		/// <summary>
		/// Out-of-range pages are ignored; a move to another page is recorded for Back.
		/// </summary>
		public void GoToPageIndex(int inIndex)
		{
			if (inIndex < 0 || (fPages.Count > 0 && inIndex >= fPages.Count) || inIndex == fPage)
				return;
			fBack.Push(fPage);
			fForward.Clear();
			Show(inIndex);
		}

		public void GoToPageLabel(string inLabel) { GoToPageIndex(fPages.IndexOf(inLabel)); }

		public void GoToAnnotation(MAnnotation inAnnotation) { }

		public void SetSearchResults(MPictureBookSearchResults inResults) { fSearchResults = inResults; }

		#endregion

		#region View modes and rights

		public bool ContinuousView { get { return fMode == Mode.Continuous; } set { if (value) SetMode(Mode.Continuous); } }

		public bool SinglePageView { get { return fMode == Mode.SinglePage; } set { if (value) SetMode(Mode.SinglePage); } }

		/// <summary>
		/// Facing pages.
		/// </summary>
		public bool ReadingView { get { return fMode == Mode.FacingPages; } set { if (value) SetMode(Mode.FacingPages); } }

		public bool CopyEnabled { get { return false; } }

		public bool PrintEnabled { get { return fPrintEnabled; } }

		#endregion

		#region Selection, highlights, copy, speech, print

		public bool HasSelection() { return false; }

		public void ClearSelection() { }

		public void CopySelectionClick(object sender, EventArgs e) { }

		public void MakeHighlightClick(object sender, EventArgs e) { }

		public void MakeHighlightWithNoteClick(object sender, EventArgs e) { }

		public bool IsFastHighlightModeActive() { return fFastHighlight; }

		public void SetFastHighlightMode(bool inActive) { fFastHighlight = inActive; }

		public bool IsSpeaking { get { return false; } }

		public void StartSpeakClick(object sender, EventArgs e) { }

		public void StopSpeakClick(object sender, EventArgs e) { }

		/// <summary>
		/// As in DashBookHost: the user picks the pages in the print range chooser, which holds them to the book's
		/// page limit; the wrapper draws each page.
		/// </summary>
		public void Print()
		{
			using (MPrintRangeChooser prc = new MPrintRangeChooser(fBook))
			{
				if (!prc.CanPrint || new PrintChooserDialog(prc) { Owner = Window.GetWindow(this) }.ShowDialog() != true)
					return;
				PrintJob job = new PrintJob(prc.FromIndex, prc.ToIndex, fBook.Title);
				job.PrintJobInit += (s, e) => e.EndPage = prc.CanPrint ? prc.NumberOfPages : 0;
				job.PrintPageExec += (s, e) => fBook.PrintPage(e.HDC, prc.FromIndex + e.CurrentPage - 1, e.OriginOffsetX, e.OriginOffsetY);
				job.Start();
			}
		}

		#endregion

		private void Move(Stack<int> inFrom, Stack<int> inTo)
		{
			if (inFrom.Count == 0)
				return;
			inTo.Push(fPage);
			Show(inFrom.Pop());
		}

		private void Show(int inIndex)
		{
			fPage = inIndex;
			if (ViewerLocationChanged != null)
				ViewerLocationChanged(GetCurrentLocation());
		}

		private void SetMode(Mode inMode)
		{
			if (fMode == inMode)
				return;
			fMode = inMode;
			if (ViewModeChanged != null)
				ViewModeChanged();
		}

		private readonly MVBKPictureBook fBook;
		private readonly ArrayList fPages;
		private readonly bool fPrintEnabled;
		private readonly Stack<int> fBack = new Stack<int>(), fForward = new Stack<int>();
		private int fPage;
		private Mode fMode;
		private bool fFastHighlight;
		private MPictureBookSearchResults fSearchResults;
	}
}
