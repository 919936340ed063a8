/*
 * Wraps a native text view of a book in an HwndHost. The view is created against the parent window
 * in BuildWindowCore and disposed in DestroyWindowCore, and fView is null outside that span. Each
 * public member checks fView first, so queries return false or null and actions do nothing while
 * no view exists. The view's notifications are raised again as this host's events, with the host
 * as sender where the delegate takes one. A Speaker reads selected text aloud and is stopped when
 * the window goes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Hosts the viewer library's text view (MDashView) of a book in the WPF tree. Every member
	/// passes through to the view; the view's own notifications come back as this host's events.
	/// The view exists from BuildWindowCore until DestroyWindowCore; before and after, the
	/// queries answer false and the actions do nothing.
	/// </summary>
	public class DashBookHost : HwndHost
	{
		public delegate void LocationChangedHandler(object sender, MDashBookmark inLocation);
		public delegate void DRMStateChangedHandler(bool inExceeded);
		public delegate void ToolTipEventHandler(object sender, MToolTip inToolTip);
		public delegate void LinkEventHandler(object sender, XREFInfo inLink);

		public event EventHandler<EventArgs> HasSelectionChanged;
		public event EventHandler<EventArgs> ViewModeChanged;
		public event LocationChangedHandler ViewerLocationChanged;
		public event DRMStateChangedHandler CopyDRMStateChanged;
		public event EventHandler<SearchBookEventArgs> SearchBook;
		public event ToolTipEventHandler ToolTipChanged;
		public event LinkEventHandler ActivateLink;

		/// <summary>
		/// Only stores the book and kind; the native view needs a parent handle, so it is not
		/// created until WPF calls BuildWindowCore.
		/// </summary>
		public DashBookHost(MLormeFen inBook, MDashViewKind inKind)
		{
			fBook = inBook;
			fKind = inKind;
			fSpeaker = new Speaker();
		}

		#region HwndHost

		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			// The view is built as a child of the window WPF supplies, and its handlers are
			// attached before its handle goes back to WPF.
			fView = new MDashView(fBook, fKind, hwndParent.Handle);
			fView.HasSelectionChanged += s => Raise(HasSelectionChanged);
			fView.NotifyViewLayoutChanged += () => Raise(ViewModeChanged);
			fView.NotifyLocationChanged += l => { if (ViewerLocationChanged != null) ViewerLocationChanged(this, l); };
			fView.CopyDRMStateChanged += x => { if (CopyDRMStateChanged != null) CopyDRMStateChanged(x); };
			fView.SearchForTerms += (url, terms) =>
			{
				// The bare terms string from the view is wrapped in an MSearchTerms, so listeners
				// receive the URL together with an MSearchTerms object.
				MSearchTerms st = new MSearchTerms();
				st.Content = terms;
				if (SearchBook != null) SearchBook(this, new SearchBookEventArgs(url, st));
			};
			fView.UpdateToolTip += t => { if (ToolTipChanged != null) ToolTipChanged(this, t); };
			fView.ActivateLink += x => { if (ActivateLink != null) ActivateLink(this, x); };
			fView.CopyTextToClipboard += (text, rtf) => CopyToClipboard(text, rtf);
			// Passing true asks Windows to keep the figure's image on the clipboard after the
			// application exits.
			fView.CopyFigureToClipboard += f => Clipboard.SetDataObject(f.GetImage(fBook), true);
			fView.ShowFigure += f => OpenFigure(fBook, f);
			fView.EditNote += a => ViewManager.ShowNoteWindow(a);
			return new HandleRef(this, fView.GetHWND());
		}

		protected override void DestroyWindowCore(HandleRef hwnd)
		{
			// Speech stops first, since the speaker outlives the view; clearing fView after
			// Dispose makes every forwarding member fall back to its empty answer.
			fSpeaker.StopSpeaking();
			if (fView != null)
			{
				fView.Dispose();
				fView = null;
			}
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			// Hands WPF focus on to the native view so that keyboard input reaches it.
			if (fView != null)
				fView.Focus();
		}

		#endregion

		#region View modes and settings

		public bool BrowserView
		{
			get { return fView != null && fView.IsBrowserMode(); }
			// Setting false does nothing here or in the other two mode setters: a mode is left
			// only by setting another one true.
			set { if (value && fView != null) fView.SetBrowserMode(); }
		}

		public bool ColumnView
		{
			get { return fView != null && fView.IsColumnMode(); }
			set { if (value && fView != null) fView.SetColumnMode(); }
		}

		public bool ReadingView
		{
			get { return fView != null && fView.IsReadingMode(); }
			set { if (value && fView != null) fView.SetReadingMode(); }
		}

		/// <summary>
		/// The page layout as saved per book: the name of the view mode.
		/// </summary>
		public string PageConfig
		{
			// Column is tested before reading, and anything else reports "BrowserView"; with fView
			// null both tests are false, so the result is "BrowserView".
			get { return ColumnView ? "ColumnView" : ReadingView ? "ReadingView" : "BrowserView"; }
			set
			{
				// Only the three names the getter writes are recognised; any other string, null
				// included, leaves the mode unchanged.
				if (value == "ColumnView") ColumnView = true;
				else if (value == "ReadingView") ReadingView = true;
				else if (value == "BrowserView") BrowserView = true;
			}
		}

		public bool ShowOutline
		{
			get { return fView != null && fView.ShowOutlineNumbers; }
			set { if (fView != null) fView.ShowOutlineNumbers = value; }
		}

		public bool ShowPageNumbers
		{
			get { return fView != null && fView.ShowPageNumbers; }
			set { if (fView != null) fView.ShowPageNumbers = value; }
		}

		public bool CanIncreaseTextSize { get { return fView != null && fView.CanIncreaseTextSize(); } }

		public bool CanDecreaseTextSize { get { return fView != null && fView.CanDecreaseTextSize(); } }

		public void IncreaseTextSize() { if (fView != null) fView.IncreaseTextSize(); }

		public void DecreaseTextSize() { if (fView != null) fView.DecreaseTextSize(); }

		#endregion

		#region Selection, highlights, copy, speech, print

		/// <summary>
		/// Highlights go only into the book's own text, not into fragments or captions.
		/// </summary>
		public bool AllowHighlights() { return fView != null && fKind == MDashViewKind.Book && fView.IsBookText; }

		public bool HasSelection() { return fView != null && fView.HasSelection(); }

		public void ClearSelection() { if (fView != null) fView.ClearSelection(); }

		/// <summary>
		/// The view copies within the book's copy limit and hands the text back through
		/// CopyTextToClipboard.
		/// </summary>
		public void CopySelectionClick(object sender, EventArgs e)
		{
			if (fView != null && fView.CanCopySelection())
				fView.CopySelectedText();
		}

		public void MakeHighlightClick(object sender, EventArgs e) { if (fView != null) fView.MakeHighlight(); }

		public void MakeHighlightWithNoteClick(object sender, EventArgs e) { if (fView != null) fView.MakeAndEditHighlight(); }

		public bool IsFastHighlightModeActive() { return fView != null && fView.IsFastHighlightModeActive(); }

		public void SetFastHighlightMode(bool inActive) { if (fView != null) fView.SetFastHighlightMode(inActive); }

		/// <summary>
		/// Answers from the speaker, which lives as long as the host, so this works with or without
		/// a view.
		/// </summary>
		public bool IsSpeaking { get { return fSpeaker.IsSpeaking; } }

		public void StartSpeakClick(object sender, EventArgs e)
		{
			if (fView != null && fView.HasSelection())
				fSpeaker.Speak(fView.GetSelectedText());
		}

		public void StopSpeakClick(object sender, EventArgs e) { fSpeaker.StopSpeaking(); }

		/// <summary>
		/// The user picks the pages in the print range chooser, which holds them to the book's
		/// page limit; nothing prints when the book may not be printed.
		/// </summary>
		public void Print()
		{
			// Printing needs a view and the book's print permission; the chooser dialog is owned
			// by this host's window.
			if (fView == null || !fView.IsPrintAllowed())
				return;
			using (MPrintRangeChooser prc = new MPrintRangeChooser(fView))
			{
				// ShowDialog returns a nullable bool, so anything but true, a cancel included,
				// ends here.
				if (!prc.CanPrint || new PrintChooserDialog(prc) { Owner = Window.GetWindow(this) }.ShowDialog() != true)
					return;
				PrintJob job = new PrintJob(prc.FromIndex, prc.ToIndex, fBook.Title);
				// StartPrint's result is capped at ToIndex + 1 and then FromIndex is subtracted:
				// FromIndex 2, ToIndex 4 and a result of 10 give min(10, 5) - 2 = 3 pages.
				job.PrintJobInit += (s, e) => e.EndPage = Math.Min(fView.StartPrint(), prc.ToIndex + 1) - prc.FromIndex;
				// With CurrentPage 1 the view prints page FromIndex; with CurrentPage 3 it prints
				// FromIndex + 2.
				job.PrintPageExec += (s, e) => fView.PrintPage(e.HDC, prc.FromIndex + e.CurrentPage - 1, e.OriginOffsetX, e.OriginOffsetY);
				// EndPrint closes the print run that StartPrint opened in PrintJobInit.
				job.PrintJobEnd += (s, e) => fView.EndPrint();
				job.Start();
			}
		}

		#endregion

		#region Navigation

		public MDashBookmark MakeBookmark() { return fView == null ? null : fView.MakeBookmark(); }

		public void ShowBookmark(MDashBookmark inBookmark) { if (fView != null) fView.ShowBookmark(inBookmark); }

		/// <summary>
		/// Shows the section and, within it, the most precise target the SectionInfo holds.
		/// </summary>
		public void SetSection(SectionInfo si)
		{
			if (fView == null)
				return;
			// si is read without a null check, so it must not be null. The most precise target
			// wins: a valid bookmark, then an element ID, then a processing-instruction ID (IDs
			// count only when not negative), then an annotation, and only then the section ID.
			if (si.Bookmark != null && si.Bookmark.IsValid())
				fView.ShowBookmark(si.Bookmark);
			else if (si.ElementID >= 0)
				fView.ShowElement(si.ElementID);
			else if (si.ProcessingInstructionID >= 0)
				fView.ShowProcessingInstruction(si.ProcessingInstructionID);
			else if (si.Annotation != null)
				ShowAnnotation(si.Annotation);
			else
				fView.ShowElement(si.SectionID);
		}

		public void ShowElement(int inElementID) { if (fView != null) fView.ShowElement(inElementID); }

		public void ShowProcessingInstruction(int inID) { if (fView != null) fView.ShowProcessingInstruction(inID); }

		public void ShowAnnotation(MAnnotation inAnnotation)
		{
			// The annotation is found through the book, not the view; its element is shown only
			// when the lookup found it and gave a non-negative element ID.
			SectionInfo si = fBook.GetSectionForAnnotation(inAnnotation);
			if (fView != null && si.AnnotationFound && si.ElementID >= 0)
				fView.ShowElement(si.ElementID);
		}

		public void ShowFigure(MFigure inFigure) { if (fView != null) fView.SetView(inFigure, false); }

		/// <summary>
		/// Null clears the hit highlighting.
		/// </summary>
		public void SetSearchResults(MSearchResults inResults)
		{
			if (fView == null)
				return;
			if (inResults == null)
				fView.ClearSearchResults();
			else
				fView.SetSearchResults(inResults);
		}

		public void ScrollToRevealSearchResultInElementID(int inElementID) { if (fView != null) fView.ShowSearchResultInElementID(inElementID); }

		#endregion

		#region Helpers

		/// <summary>
		/// Raises an EventHandler event with this host as sender and empty args, when anyone is
		/// subscribed.
		/// </summary>
		private void Raise(EventHandler<EventArgs> h) { if (h != null) h(this, EventArgs.Empty); }

		internal static void CopyToClipboard(string inText, string inRTF)
		{
			DataObject data = new DataObject();
			// Plain text is always offered, with null turned into an empty string; RTF is added as
			// a second format only when it is non-empty.
			data.SetData(DataFormats.UnicodeText, inText ?? string.Empty);
			if (!string.IsNullOrEmpty(inRTF))
				data.SetData(DataFormats.Rtf, inRTF);
			Clipboard.SetDataObject(data, true);
		}

		/// <summary>
		/// A figure opens as a movie when it can play, else from its markup, else as an image.
		/// </summary>
		internal static void OpenFigure(MLormeFen inBook, MFigure inFigure)
		{
			// A movie needs both a movie track and MQuickTime's consent; a movie figure that
			// cannot open falls through to markup, then to an image window.
			if (inFigure.HasMovie() && MQuickTime.CanOpenMovieFigure(inBook, inFigure))
				ViewManager.ShowMovieWindow(inBook, inFigure);
			else if (inFigure.HasMarkupRepresentation())
				ViewManager.ShowXMLFigureWindow(inBook, inFigure);
			else
				ViewManager.ShowImageWindow(inBook, inFigure);
		}

		#endregion

		/// <summary>
		/// Book and kind are fixed at construction; fView is set in BuildWindowCore and cleared in
		/// DestroyWindowCore.
		/// </summary>
		private readonly MLormeFen fBook;
		private readonly MDashViewKind fKind;
		private readonly Speaker fSpeaker;
		private MDashView fView;
	}
}
