using System;
using System.Windows.Controls;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;
using JalreRio.Bookshelf.ViewModel;
using System.Windows.Input;
using JalreRio.Mvvm;
using JalreRio.Mvvm.AttachedBehaviors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using VMD = JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Application window. Displays the book content and note list.
	/// </summary>
	public partial class BookWindow : JalreRio.Bookshelf.View.ContentWindow
	{
		private PersistState fStateInfo = null;
		private int fNoteStatsDelta;
		private int fHighlightStatsDelta;
		private RegionNavigationFocusBehavior[] fRegionFocus;
	
		/// <summary>
		/// Reached only through the public constructors, which each set DataContext and start state
		/// tracking after this runs.
		/// </summary>
		protected BookWindow() : base()
		{
			InitializeComponent();
			// F6 and Shift+F6 move the focus through the regions that BookViewModel.Regions names, in
			// a group of this window's own; the field keeps the focus behaviours, which the group's
			// map holds only weakly.
			string group = "BookWindow" + GetHashCode();
			fRegionFocus = new RegionNavigationFocusBehavior[] {
				new RegionNavigationFocusBehavior { RegionGroupName = group, RegionName = "Navigation", AutoFocusChild = true },
				new RegionNavigationFocusBehavior { RegionGroupName = group, RegionName = "Main", AutoFocusChild = true } };
			fRegionFocus[0].Attach(fContentView.fNavView);
			fRegionFocus[1].Attach(fContentView.fBookBorder);
			RegionNavigationTriggerBehavior trigger = new RegionNavigationTriggerBehavior { RegionGroupName = group };
			BindingOperations.SetBinding(trigger, RegionNavigationTriggerBehavior.RegionsProperty, new Binding("DataContext.Regions") { Source = this });
			trigger.Attach(this);
			fNoteStatsDelta = 0;	/* Count the number of notes we created or deleted */
			fHighlightStatsDelta = 0; /* Count the number of highlights we created or deleted */
			// The singleton's event holds this window; the handler is removed in OnClosing so a
			// closed window stops counting.
			HighlightNotify.Instance.HighlightStatsChanged += UpdateHighlightStats;
			Loaded += OnLoaded;
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);
		}

		/// <summary>
		/// Create window 
		/// </summary>
		/// <param name="inBook"></param>
		public BookWindow(JalreRio.Bookshelf.Base.MLormeFen inBook) : this()
		{
			Name = "LormeFenForm";

			DataContext = new BookViewModel(inBook);

			/* start tracking  window state */
			TrackState();
			// Only one of LormeFen and PictureBook is expected to be set; both are null-checked
			// and detached in OnClosing.
			if (LormeFen != null)
				LormeFen.BookRefReleasing += OnBookRefReleasing;

			MLog.ContentOpen(ISBN);
				
		}

		public BookWindow(JalreRio.Bookshelf.Base.MVBKPictureBook inBook) : this()
		{
			Name = "PictureBookForm";

			/* The DataContext must be set before we create the content view */
			DataContext = new BookViewModel(inBook);
						
			/* start tracking  window state */
			TrackState();
			if (PictureBook != null)
				PictureBook.BookRefReleasing += OnBookRefReleasing;

			MLog.ContentOpen(ISBN);
		}

		public override bool IsPrimary
		{
			get { return true; }
		}

		/// <summary>
		/// SubmenuOpened is a routed event; marking it handled stops it bubbling to the parent File
		/// item.
		/// </summary>
		private void OnRecentSubmenuOpening(object sender, RoutedEventArgs e)
		{
			ViewManager.PopulateRecentMenu(e.Source as MenuItem);
			e.Handled = true;
		}

		private void ViewToolbarExecute(object sender, ExecutedRoutedEventArgs e)
		{
			VMD.BookViewModel bvm = DataContext as VMD.BookViewModel;
			if (bvm != null)
				bvm.ShowToolbar = !bvm.ShowToolbar;
		}

		private void OnWindowSubmenuOpened(object sender, RoutedEventArgs e)
		{
			MenuItem mi = e.Source as MenuItem;

			ViewManager.PopulateWindowMenu(mi);
			e.Handled = true;
		}

		private void ShowQuickLookupExecute(object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowQuickLookup();
			e.Handled = true;
		}

		private void ShowBookshelfExecute(object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowBookshelf();
			e.Handled = true;
		}

		private void ShowIndexExecute(object sender, ExecutedRoutedEventArgs e)
		{
			VMD.BookViewModel bvm = DataContext as VMD.BookViewModel;
			if (bvm != null && bvm.IsLormeFen)
				ViewManager.ShowIndex(LormeFen);
		}

		/// <summary>
		/// Closes when the book reference is released. Once OnClosed has cleared DataContext, a
		/// later release does nothing here.
		/// </summary>
		private void OnBookRefReleasing(object sender, EventArgs ea)
		{
			if (DataContext != null)
			{
				Close();
			}
		}

	
		/// <summary>
		/// Display the bookshelf
		/// </summary>
		/// <param name="ioSender"></param>
		/// <param name="iEA"></param>
		private void OnToolbarBookshelfButtonClick(object ioSender, System.Windows.RoutedEventArgs iEA)
		{
			ViewManager.ShowBookshelf();
		}

		private void OnBookSubmenuOpened(object sender, RoutedEventArgs e)
		{
			// The check marks are not bound, so they are refreshed each time the Book menu opens.
			fFastHighlightsMI.IsChecked = fContentView.IsFastHighlightMode();
			VMD.BookViewModel bvm = DataContext as VMD.BookViewModel;
			if (bvm != null)
			{

				// At most one sort item is checked, the one matching NotesSortOrder; any other
				// order leaves all four unchecked.
				fBookOrderMI.IsChecked = (bvm.NotesListVM.NotesSortOrder == NotesSort.ByBookOrder);
				fLastModifiedMI.IsChecked = (bvm.NotesListVM.NotesSortOrder == NotesSort.ByLastModified);
				fHighlightOrderMI.IsChecked = (bvm.NotesListVM.NotesSortOrder == NotesSort.ByMarker);
				fNoteOrderMI.IsChecked = (bvm.NotesListVM.NotesSortOrder == NotesSort.ByNote);
			}
		}

		/// <summary>
		/// Deltas may be negative and are summed for the window's lifetime. For example, three
		/// notes added and one deleted give a note delta of 2.
		/// </summary>
		private void UpdateHighlightStats(object sender, HighlightStatsEventArgs ea)
		{
			fHighlightStatsDelta += ea.HighlightDelta;
			fNoteStatsDelta += ea.NotesDelta;
		}
		
		public override void GoToElement(int inID)
		{
			fContentView.GoToElement(inID);
		}
		
		public override void GoToAnnotation(MAnnotation a)
		{
			fContentView.GoToAnnotation(a);
		}

		public override void GoToPage(string inPage)
		{
			fContentView.GoToPage(inPage);
		}

		public override void GoToID(string inID)
		{
			fContentView.GoToID(inID);
		}

		public override void ShowFigure(MFigure inFigure)
		{
			fContentView.ShowFigure(inFigure);
		}

		public override void ShowVSTILink(MVSTILink inLink)
		{
			fContentView.GoToLink(inLink);
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Paired with StopMonitor in OnClosing.
			FullScreen.Instance.StartMonitor(this);			
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Cleanup and usage logging run only when no handler cancelled the close, so stats are
			// logged once per window.
			if (e.Cancel == false)
			{
				HighlightNotify.Instance.HighlightStatsChanged -= UpdateHighlightStats;
				if (LormeFen != null)
					LormeFen.BookRefReleasing -= OnBookRefReleasing;

				if (PictureBook != null)
					PictureBook.BookRefReleasing -= OnBookRefReleasing;

				FullScreen.Instance.StopMonitor(this);

				/* Log usage */
				MLog.ContentClose(ISBN);
				MLog.ContentStats(ISBN, fNoteStatsDelta, fHighlightStatsDelta);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Dropping the DataContext releases the BookViewModel from this window's bindings
			// before the forced collection.
			DataContext = null;
			GC.Collect();

		}


		/// <summary>
		/// take advantage of window state tracking in PersistState.
		/// </summary>
		private void TrackState()
		{
			// State is keyed by ISBN, and the same PersistState instance is shared with the
			// content view.
			fStateInfo = new PersistState(this, ISBN);
			fContentView.SetPersistState(fStateInfo);
		}


	}

}
