/*
 * Wraps a native reading view: each property and command passes the raw view pointer held in fView
 * to a matching Module1 function and returns its result unchanged. The constructor hands this
 * object to DashView.New, and the internal Do methods turn raw native pointers into managed
 * wrappers (bookmarks, annotations, figures, menus, link info) before raising the matching event.
 * Each event is backed by a private delegate field, so subscribers are reached only through those
 * Do methods. Dispose first resets the view handle and then disposes it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base;

public partial class MDashView : IDisposable
{
	/// <summary>
	/// Backing delegates for the custom events below; add and remove combine into these fields, and
	/// the Do methods read them to raise the events.
	/// </summary>
	private MDashView.LocationChangedHandler NotifyLocationChangedDel;

	private MDashView.EditNoteHandler EditNoteDel;

	private MDashView.WarnDeleteHandler ShowNoteDeleteWarningDel;

	private MDashView.DRMStateChangedHandler CopyDRMStateChangedDel;

	private MDashView.HasSelectionChangedHandler HasSelectionChangedDel;

	private MDashView.ViewLayoutChangedHandler NotifyViewLayoutChangedDel;

	private MDashView.SearchForTermsHandler SearchForTermsDel;

	private MDashView.CopyTextToClipboardHandler CopyTextToClipboardDel;

	private MDashView.CopyFigureToClipboardHandler CopyFigureToClipboardDel;

	private MDashView.DragSelectionHandler DragSelectionDel;

	private MDashView.DragFigureHandler DragFigureDel;

	private MDashView.UpdateToolTipHandler UpdateToolTipDel;

	private MDashView.ShowContextMenuHandler ShowContextMenuDel;

	private MDashView.ShowFigureHandler ShowFigureDel;

	private MDashView.LinkEventHandler ActivateLinkDel;

	private EventHandler ScrollInfoChangedDel;

	private EventHandler FocusChangedDel;

	private EventHandler StructureChangedDel;

	private EventHandler TextChangedDel;

	/// <summary>
	/// Owns the native view; m_Our is the raw pointer given to every Module1 call in this class. It
	/// is assigned once in the constructor and reset and disposed in Dispose.
	/// </summary>
	private readonly ViewHandle fView;

	/// <summary>
	/// Set only by the constructor and exposed read-only through DashViewKind; no other code here
	/// changes it.
	/// </summary>
	private MDashViewKind fDashViewKind;

	public MDashViewKind DashViewKind
	{
		get
		{
			return fDashViewKind;
		}
	}

	public unsafe bool ShowPageNumbers
	{
		// U1 marshals the bool as a single byte, and the same marshalling is used on every bool
		// return and parameter in this class.
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return Module1.ViewShowPageNumbers(fView.m_Our);
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			Module1.SetViewShowPageNumbers(fView.m_Our, value);
		}
	}

	public unsafe bool ShowOutlineNumbers
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return Module1.ViewShowOutlineNumbers(fView.m_Our);
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			Module1.SetViewShowOutlineNumbers(fView.m_Our, value);
		}
	}

	public unsafe double VerticalScrollPercent
	{
		get
		{
			// Position divided by total size, both converted to double first so the ratio is not
			// truncated: position 250 in a size of 1000 gives 0.25. A size of 0 yields Infinity or
			// NaN instead of throwing, because this is floating-point division.
			return (double)Module1.ViewVPosition(fView.m_Our) / (double)Module1.ViewVSize(fView.m_Our);
		}
	}

	public unsafe double VerticalViewSize
	{
		get
		{
			// Returns the same size value that VerticalScrollPercent divides by and that
			// SetVScroll multiplies by.
			return Module1.ViewVSize(fView.m_Our);
		}
	}

	public unsafe bool VerticallyScrollable
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return Module1.ViewVScrollable(fView.m_Our);
		}
	}

	public unsafe double HorizontalScrollPercent
	{
		get
		{
			// Horizontal counterpart of VerticalScrollPercent: position 40 in a size of 200 gives
			// 0.2; a zero size gives Infinity or NaN.
			return (double)Module1.ViewHPosition(fView.m_Our) / (double)Module1.ViewHSize(fView.m_Our);
		}
	}

	public unsafe double HorizontalViewSize
	{
		get
		{
			return Module1.ViewHSize(fView.m_Our);
		}
	}

	public unsafe bool HorizontallyScrollable
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return Module1.ViewHScrollable(fView.m_Our);
		}
	}

	public unsafe int TotalLayoutHeight
	{
		get
		{
			return Module1.ViewTotalLayoutHeight(fView.m_Our);
		}
	}

	public unsafe int MinIdealLayoutWidth
	{
		get
		{
			return Module1.ViewMinIdealLayoutWidth(fView.m_Our);
		}
	}

	public unsafe int MaxIdealLayoutWidth
	{
		get
		{
			return Module1.ViewMaxIdealLayoutWidth(fView.m_Our);
		}
	}

	public unsafe bool IsBookText
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return Module1.ViewIsBookText(fView.m_Our);
		}
	}

	public event MDashView.LocationChangedHandler NotifyLocationChanged
	{
		// Synchronized locks on this instance during add and remove, so concurrent subscriptions
		// cannot lose each other's combine; the same pattern is repeated for every event below.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.NotifyLocationChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.NotifyLocationChangedDel -= value;
		}
	}

	public event MDashView.EditNoteHandler EditNote
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.EditNoteDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.EditNoteDel -= value;
		}
	}

	public event MDashView.WarnDeleteHandler ShowNoteDeleteWarning
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.ShowNoteDeleteWarningDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.ShowNoteDeleteWarningDel -= value;
		}
	}

	public event MDashView.DRMStateChangedHandler CopyDRMStateChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.CopyDRMStateChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.CopyDRMStateChangedDel -= value;
		}
	}

	public event MDashView.HasSelectionChangedHandler HasSelectionChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.HasSelectionChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.HasSelectionChangedDel -= value;
		}
	}

	public event MDashView.ViewLayoutChangedHandler NotifyViewLayoutChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.NotifyViewLayoutChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.NotifyViewLayoutChangedDel -= value;
		}
	}

	public event MDashView.SearchForTermsHandler SearchForTerms
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.SearchForTermsDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.SearchForTermsDel -= value;
		}
	}

	public event MDashView.CopyTextToClipboardHandler CopyTextToClipboard
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.CopyTextToClipboardDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.CopyTextToClipboardDel -= value;
		}
	}

	public event MDashView.CopyFigureToClipboardHandler CopyFigureToClipboard
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.CopyFigureToClipboardDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.CopyFigureToClipboardDel -= value;
		}
	}

	public event MDashView.DragSelectionHandler DragSelection
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.DragSelectionDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.DragSelectionDel -= value;
		}
	}

	public event MDashView.DragFigureHandler DragFigure
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.DragFigureDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.DragFigureDel -= value;
		}
	}

	public event MDashView.UpdateToolTipHandler UpdateToolTip
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.UpdateToolTipDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.UpdateToolTipDel -= value;
		}
	}

	public event MDashView.ShowContextMenuHandler ShowContextMenu
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.ShowContextMenuDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.ShowContextMenuDel -= value;
		}
	}

	public event MDashView.ShowFigureHandler ShowFigure
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.ShowFigureDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.ShowFigureDel -= value;
		}
	}

	public event MDashView.LinkEventHandler ActivateLink
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.ActivateLinkDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.ActivateLinkDel -= value;
		}
	}

	public event EventHandler ScrollInfoChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.ScrollInfoChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.ScrollInfoChangedDel -= value;
		}
	}

	public event EventHandler FocusChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.FocusChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.FocusChangedDel -= value;
		}
	}

	public event EventHandler StructureChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.StructureChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.StructureChangedDel -= value;
		}
	}

	public event EventHandler TextChanged
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			this.TextChangedDel += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			this.TextChangedDel -= value;
		}
	}

	/// <summary>
	/// A view of inBook drawn in the window inParent; the view's notifications come back through
	/// the Do methods below.
	/// </summary>
	public unsafe MDashView(MLormeFen inBook, MDashViewKind inKind, nint inParent)
	{
		fDashViewKind = inKind;
		// A null book is passed to native code as a null pointer rather than throwing, and this
		// instance is handed to the native view as it is created.
		fView = new ViewHandle(DashView.New(this, inBook == null ? null : inBook.LormeFenRef(), inParent));
	}

	internal unsafe DashView* ViewRef()
	{
		return fView.m_Our;
	}

	private unsafe void ResetView()
	{
		// Resets the handle's native pointer with 0; Dispose calls this before disposing fView.
		fView.Reset(0);
	}

	public unsafe void SetView(MFigure inFigure, [MarshalAs(UnmanagedType.U1)] bool inCaption)
	{
		// inFigure is dereferenced through FigureRef, so a null figure throws here before any
		// native call.
		Module1.ViewShowFigure(fView.m_Our, inFigure.FigureRef(), inCaption);
	}

	public unsafe void ShowElement(int inElementID)
	{
		Module1.ViewShowElement(fView.m_Our, inElementID);
	}

	public unsafe void ShowProcessingInstruction(int inProcessingInstructionID)
	{
		Module1.ViewShowProcessingInstruction(fView.m_Our, inProcessingInstructionID);
	}

	public unsafe void ShowSearchResultInElementID(int inElementID)
	{
		Module1.ViewShowSearchResultInElementID(fView.m_Our, inElementID);
	}

	public unsafe void ShowBookmark(MDashBookmark inBookmark)
	{
		// An invalid bookmark is ignored silently; only a valid one reaches the native view
		// through GetBookmark.
		if (inBookmark.IsValid())
		{
			Module1.ViewShowBookmark(fView.m_Our, inBookmark.GetBookmark());
		}
	}

	public unsafe nint GetHWND()
	{
		// Wraps the native window pointer returned for this view as an nint handle for the caller.
		return new IntPtr((void*)Module1.ViewWindow(fView.m_Our));
	}

	public unsafe void Focus()
	{
		Module1.ViewFocus(fView.m_Our);
	}

	public unsafe void Invalidate()
	{
		Module1.ViewInvalidate(fView.m_Our);
	}

	public unsafe void NextPage()
	{
		Module1.ViewNextPage(fView.m_Our);
	}

	public unsafe void PreviousPage()
	{
		Module1.ViewPreviousPage(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsBrowserMode()
	{
		return Module1.ViewIsBrowserMode(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsColumnMode()
	{
		return Module1.ViewIsColumnMode(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsReadingMode()
	{
		return Module1.ViewIsReadingMode(fView.m_Our);
	}

	public unsafe void SetBrowserMode()
	{
		Module1.SetViewBrowserMode(fView.m_Our);
	}

	public unsafe void SetColumnMode()
	{
		Module1.SetViewColumnMode(fView.m_Our);
	}

	public unsafe void SetReadingMode()
	{
		Module1.SetViewReadingMode(fView.m_Our);
	}

	public unsafe void ClearSelection()
	{
		Module1.ViewClearSelection(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool HasSelection()
	{
		return Module1.ViewHasSelection(fView.m_Our);
	}

	public unsafe void SelectAll()
	{
		Module1.ViewSelectAll(fView.m_Our);
	}

	public unsafe void MakeHighlight()
	{
		Module1.ViewMakeHighlight(fView.m_Our);
	}

	public unsafe void MakeAndEditHighlight()
	{
		Module1.ViewMakeAndEditHighlight(fView.m_Our);
	}

	public unsafe void ClearSearchResults()
	{
		Module1.ViewClearSearchResults(fView.m_Our);
	}

	public unsafe void SetFastHighlightMode([MarshalAs(UnmanagedType.U1)] bool isActive)
	{
		Module1.SetViewFastHighlightMode(fView.m_Our, isActive);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsFastHighlightModeActive()
	{
		return Module1.ViewIsFastHighlightModeActive(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsPrinting()
	{
		return Module1.ViewIsPrinting(fView.m_Our);
	}

	public unsafe int StartPrint()
	{
		// The int from the native StartPrint is passed back unchanged; PrintPage and EndPrint act
		// on the same native view.
		return Module1.ViewStartPrint(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool PrintPage(int inPrintDC, int inTileNumber, int inXOffset, int inYOffset)
	{
		// inPrintDC, the tile number and both offsets go straight to native code; the bool result
		// is returned as is.
		return Module1.ViewPrintPage(fView.m_Our, inPrintDC, inTileNumber, inXOffset, inYOffset);
	}

	public unsafe void EndPrint()
	{
		Module1.ViewEndPrint(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool CanCopySelection()
	{
		return Module1.ViewCanCopySelection(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool CanPrintSelection()
	{
		return Module1.ViewCanPrintSelection(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsCopyLimitExceeded()
	{
		return Module1.ViewIsCopyLimitExceeded(fView.m_Our);
	}

	public unsafe void CopySelectedText()
	{
		Module1.ViewCopySelectedText(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsCopyAllowed()
	{
		return Module1.ViewIsCopyAllowed(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsPrintAllowed()
	{
		return Module1.ViewIsPrintAllowed(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool CanIncreaseTextSize()
	{
		return Module1.ViewCanIncreaseTextSize(fView.m_Our);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool CanDecreaseTextSize()
	{
		return Module1.ViewCanDecreaseTextSize(fView.m_Our);
	}

	public unsafe void IncreaseTextSize()
	{
		Module1.ViewIncreaseTextSize(fView.m_Our);
	}

	public unsafe void DecreaseTextSize()
	{
		Module1.ViewDecreaseTextSize(fView.m_Our);
	}

	public unsafe void OnShowContextMenu(int inX, int inY)
	{
		// Despite the On prefix this is a command sent to the native view at the given
		// coordinates; the resulting menu comes back through DoShowContextMenu.
		Module1.ViewShowContextMenu(fView.m_Our, inX, inY);
	}

	public unsafe void ScrollVPositionBy(MDashScroll scrollAmt)
	{
		// The large or small step is read from the native view at call time; the decrement cases
		// negate it, so SmallDecrement with a step of 16 scrolls by -16. Any other MDashScroll
		// value matches no case and does nothing.
		switch (scrollAmt)
		{
		case MDashScroll.LargeDecrement:
			Module1.ScrollViewVBy(fView.m_Our, -Module1.ViewVLargeStep(fView.m_Our));
			break;
		case MDashScroll.LargeIncrement:
			Module1.ScrollViewVBy(fView.m_Our, Module1.ViewVLargeStep(fView.m_Our));
			break;
		case MDashScroll.SmallDecrement:
			Module1.ScrollViewVBy(fView.m_Our, -Module1.ViewVSmallStep(fView.m_Our));
			break;
		case MDashScroll.SmallIncrement:
			Module1.ScrollViewVBy(fView.m_Our, Module1.ViewVSmallStep(fView.m_Our));
			break;
		}
	}

	public unsafe void ScrollHPositionBy(MDashScroll scrollAmt)
	{
		// Same mapping as ScrollVPositionBy, using the horizontal step sizes and ScrollViewHBy.
		switch (scrollAmt)
		{
		case MDashScroll.LargeDecrement:
			Module1.ScrollViewHBy(fView.m_Our, -Module1.ViewHLargeStep(fView.m_Our));
			break;
		case MDashScroll.LargeIncrement:
			Module1.ScrollViewHBy(fView.m_Our, Module1.ViewHLargeStep(fView.m_Our));
			break;
		case MDashScroll.SmallDecrement:
			Module1.ScrollViewHBy(fView.m_Our, -Module1.ViewHSmallStep(fView.m_Our));
			break;
		case MDashScroll.SmallIncrement:
			Module1.ScrollViewHBy(fView.m_Our, Module1.ViewHSmallStep(fView.m_Our));
			break;
		}
	}

	public unsafe void SetVScroll(double verticalPercent)
	{
		// Inverse of VerticalScrollPercent: a size of 1000 and 0.25 give position 250. The cast
		// truncates toward zero, so 0.2505 also gives 250, and values outside 0..1 are passed on
		// unclamped.
		int num = (int)(Module1.ViewVSize(fView.m_Our) * verticalPercent);
		Module1.SetViewVPosition(fView.m_Our, num);
	}

	public unsafe void SetHScroll(double horizontalPercent)
	{
		// Horizontal counterpart of SetVScroll: a size of 200 and 0.2 give position 40, with the
		// same truncation and no clamping.
		int num = (int)(Module1.ViewHSize(fView.m_Our) * horizontalPercent);
		Module1.SetViewHPosition(fView.m_Our, num);
	}

	/// <summary>
	/// Static and tied to no view instance; it only forwards to Module1.AppTerminate.
	/// </summary>
	public static void AppTerminate()
	{
		Module1.AppTerminate();
	}

	internal unsafe void DoSendLocationChanged(JalreRioNative.DashBookmark* inLoc)
	{
		// The wrapper is built before checking for subscribers, so it exists even when nobody
		// listens. Copying the delegate field to a local first means a concurrent remove cannot
		// null it between the check and the call; every Do method follows this pattern.
		MDashBookmark inLocation = new MDashBookmark(inLoc);
		LocationChangedHandler notifyLocationChangedDel = this.NotifyLocationChangedDel;
		notifyLocationChangedDel?.Invoke(inLocation);
	}

	internal unsafe void DoSendEditNote(JalreRioNative.Highlight* inHighlight)
	{
		// The highlight pointer is wrapped as an MAnnotation so EditNote handlers get the managed
		// annotation, not the native pointer.
		MAnnotation inAnnotation = new MAnnotation(inHighlight);
		EditNoteHandler editNoteDel = this.EditNoteDel;
		editNoteDel?.Invoke(inAnnotation);
	}

	internal unsafe void DoSendWarnDelete(JalreRioNative.Highlight* inHighlight)
	{
		// Built the same way as DoSendEditNote, but the annotation is delivered to
		// ShowNoteDeleteWarning handlers.
		MAnnotation inAnnotation = new MAnnotation(inHighlight);
		WarnDeleteHandler showNoteDeleteWarningDel = this.ShowNoteDeleteWarningDel;
		showNoteDeleteWarningDel?.Invoke(inAnnotation);
	}

	internal void DoSendCopyDRMStateChanged([MarshalAs(UnmanagedType.U1)] bool inExceeded)
	{
		DRMStateChangedHandler copyDRMStateChangedDel = CopyDRMStateChangedDel;
		// The native flag is forwarded as is to CopyDRMStateChanged handlers; no state is kept
		// here.
		copyDRMStateChangedDel?.Invoke(inExceeded);
	}

	internal void DoSendSelectionChanged([MarshalAs(UnmanagedType.U1)] bool inHasSelection)
	{
		HasSelectionChangedHandler hasSelectionChangedDel = this.HasSelectionChangedDel;
		// Only the flag is forwarded; handlers can call HasSelection or CanCopySelection for more
		// detail.
		hasSelectionChangedDel?.Invoke(inHasSelection);
	}

	internal void DoSendViewLayoutChanged()
	{
		ViewLayoutChangedHandler notifyViewLayoutChangedDel = this.NotifyViewLayoutChangedDel;
		// Carries no data; handlers can re-read layout values such as TotalLayoutHeight or the
		// ideal widths.
		notifyViewLayoutChangedDel?.Invoke();
	}

	internal unsafe void DoCopyFigureToClipboard(Figure* inFigure)
	{
		// Wraps the native figure so CopyFigureToClipboard handlers receive an MFigure.
		MFigure inFigure2 = new MFigure(inFigure);
		CopyFigureToClipboardHandler copyFigureToClipboardDel = this.CopyFigureToClipboardDel;
		copyFigureToClipboardDel?.Invoke(inFigure2);
	}

	internal unsafe void DoDragFigure(NativeBook* book, Figure* inFigure)
	{
		MLormeFen inBook = null;
		// The book is wrapped only when SharedBookGet finds a shared book for the pointer;
		// otherwise handlers receive a null MLormeFen. The figure is always wrapped.
		if (Module1.SharedBookGet(book) != null)
		{
			inBook = new MLormeFen(book);
		}
		MFigure inFigure2 = new MFigure(inFigure);
		DragFigureHandler dragFigureDel = this.DragFigureDel;
		dragFigureDel?.Invoke(inBook, inFigure2);
	}

	internal unsafe void DoShowContextMenu(NativeMenuItem* inMenuItems)
	{
		// The native menu item list is wrapped once as an MMenuItem and passed whole to the
		// handlers.
		MMenuItem inMenu = new MMenuItem(inMenuItems);
		ShowContextMenuHandler showContextMenuDel = this.ShowContextMenuDel;
		showContextMenuDel?.Invoke(inMenu);
	}

	internal unsafe void DoShowFigure(Figure* inFigure)
	{
		// Wraps the native figure for ShowFigure handlers, in the same way as
		// DoCopyFigureToClipboard.
		MFigure inFig = new MFigure(inFigure);
		ShowFigureHandler showFigureDel = this.ShowFigureDel;
		showFigureDel?.Invoke(inFig);
	}

	internal unsafe void DoActivateLink(XMLElement* dx)
	{
		// The link target is taken from the native XML element by building an XREFInfo from it.
		XREFInfo xi = new XREFInfo(dx);
		LinkEventHandler activateLinkDel = this.ActivateLinkDel;
		activateLinkDel?.Invoke(xi);
	}

	internal void DoScrollInfoChanged()
	{
		EventHandler scrollInfoChangedDel = this.ScrollInfoChangedDel;
		// The parameterless EventHandler events send this view as the sender and EventArgs.Empty,
		// since no event data exists; the three methods below do the same.
		if (scrollInfoChangedDel != null)
		{
			EventArgs empty = EventArgs.Empty;
			scrollInfoChangedDel(this, empty);
		}
	}

	internal void DoFocusChanged()
	{
		EventHandler focusChangedDel = this.FocusChangedDel;
		if (focusChangedDel != null)
		{
			EventArgs empty = EventArgs.Empty;
			focusChangedDel(this, empty);
		}
	}

	internal void DoStructureChanged()
	{
		EventHandler structureChangedDel = this.StructureChangedDel;
		if (structureChangedDel != null)
		{
			EventArgs empty = EventArgs.Empty;
			structureChangedDel(this, empty);
		}
	}

	internal void DoTextChanged()
	{
		EventHandler textChangedDel = this.TextChangedDel;
		if (textChangedDel != null)
		{
			EventArgs empty = EventArgs.Empty;
			textChangedDel(this, empty);
		}
	}

	internal unsafe void DoExportHighlight(JalreRioNative.Highlight* inHighlight)
	{
		// Raises no event: the highlight is wrapped, added to a new MAnnotationToRTF, and written
		// to a file only when the converter reports it is not empty after the add.
		MAnnotation inAnnotation = new MAnnotation(inHighlight);
		MAnnotationToRTF mAnnotationToRTF = new MAnnotationToRTF();
		mAnnotationToRTF.AddAnnotation(inAnnotation);
		if (!mAnnotationToRTF.Empty())
		{
			mAnnotationToRTF.ExportToFile();
		}
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// With disposing false nothing is released; the try/finally makes sure fView is disposed
		// even when ResetView throws.
		if (disposing)
		{
			try
			{
				ResetView();
			}
			finally
			{
				((IDisposable)fView).Dispose();
			}
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// After an explicit Dispose the object is taken off the finalization queue, so cleanup
		// does not run a second time.
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The delegate types are nested in MDashView and define the signatures for the events above;
	/// bool parameters use the same one-byte marshalling.
	/// </summary>
	public delegate void CopyFigureToClipboardHandler(MFigure inFigure);

	/// <summary>
	/// Used by both the CopyTextToClipboard and DragSelection events, which pass the text in plain
	/// and RTF form.
	/// </summary>
	public delegate void CopyTextToClipboardHandler(string inText, string inRTF);

	public delegate void DRMStateChangedHandler([MarshalAs(UnmanagedType.U1)] bool inExceeded);

	/// <summary>
	/// When raised from DoDragFigure, inBook can be null if no shared book was found.
	/// </summary>
	public delegate void DragFigureHandler(MLormeFen inBook, MFigure inFigure);

	public delegate void DragSelectionHandler(string inText, string inRTF);

	public delegate void EditNoteHandler(MAnnotation inAnnotation);

	public delegate void HasSelectionChangedHandler([MarshalAs(UnmanagedType.U1)] bool inHasSelection);

	public delegate void LinkEventHandler(XREFInfo xi);

	public delegate void LocationChangedHandler(MDashBookmark inLocation);

	public delegate void SearchForTermsHandler(string inURL, string inTerms);

	public delegate void ShowContextMenuHandler(MMenuItem inMenu);

	public delegate void ShowFigureHandler(MFigure inFig);

	public delegate void UpdateToolTipHandler(MToolTip inToolTip);

	public delegate void ViewLayoutChangedHandler();

	public delegate void WarnDeleteHandler(MAnnotation inAnnotation);
}
