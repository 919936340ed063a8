/*
 * Fills a details table for the selected book from an MBookItemsManager, one row view model per
 * manager row index, and keeps a summary line in step with it. SetCurrentAsset replaces the
 * manager and reloads the rows. Marker events and the manager's highlight events both reload the
 * rows, saving and restoring the selected row by its unique ID around the reload. Commands for
 * sorting notes, jumping to an item, copying or exporting highlights and hiding a marker all read
 * the current manager, so they act on whatever asset SetCurrentAsset last set. RefreshContextItems
 * builds the context menu from the current row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// View model for the details table
	/// </summary>
	public class AssetDetailsViewModel : ViewModelBase
	{
		public AssetDetailsViewModel()
		{
			fDetails = new ObservableCollection<AssetDetailItemViewModel>();
			fIsVisible = true; //	Preserve current behavior.
			// Starts with the same text SetAssetDetailSummary shows when there is no manager or it
			// has no rows.
			Summary = UIAssets.GetString("NoBookSelected");
			// MarkerChanged and MarkerRemoved both route to OnHighlighterUpdate. Each handler goes
			// through EventHandlerUtils.MakeWeak with a lambda that removes the wrapper from the
			// same singleton event.
			MarkersObserver.Instance.MarkerChanged += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterUpdate, eh => MarkersObserver.Instance.MarkerChanged -= eh);
			MarkersObserver.Instance.MarkerRemoved += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterUpdate, eh => MarkersObserver.Instance.MarkerRemoved -= eh);
		}

		#region -=Properties=-

		public ObservableCollection<AssetDetailItemViewModel> Items
		{
			get
			{
				return fDetails;
			}
		}

		/// <summary>
		/// Event args are built once per type and reused for every notification of this property.
		/// </summary>
		static private PropertyChangedEventArgs sfContextItemsChangedEventArgs = ObservableHelper.CreateArgs<AssetDetailsViewModel>(x => x.ContextItems);
		private ReadOnlyCollection<MenuItemViewModel> fContextItems;
		public ReadOnlyCollection<MenuItemViewModel> ContextItems
		{
			get
			{
				return fContextItems;
			}
			// Only RefreshContextItems assigns this, and it always passes a new collection, so the
			// reference check lets each refresh raise a notification.
			private set
			{
				if (fContextItems != value)
				{
					fContextItems = value;
					NotifyPropertyChanged(sfContextItemsChangedEventArgs);
				}
			}
		}

		static private PropertyChangedEventArgs sfCurrentItemChangedEventArgs = ObservableHelper.CreateArgs<AssetDetailsViewModel>(x => x.CurrentItem);
		private AssetDetailItemViewModel fCurrentItem;
		public AssetDetailItemViewModel CurrentItem
		{
			get
			{
				return fCurrentItem;
			}
			set
			{
				if (fCurrentItem != value)
				{
					fCurrentItem = value;
					// The comparison is by reference, so setting the same row object again raises
					// nothing.
					NotifyPropertyChanged(sfCurrentItemChangedEventArgs);
				}
			}
		}

		static private PropertyChangedEventArgs sfSummaryChangedEventArgs = ObservableHelper.CreateArgs<AssetDetailsViewModel>(x => x.Summary);
		/// <summary>
		/// Summary of currently selected set of details items.
		/// </summary>
		private string fSummary;
		public string Summary
		{
			get
			{
				return fSummary;
			}
			// Unlike the other setters, this raises PropertyChanged even when the text is
			// unchanged.
			set
			{
				fSummary = value;
				NotifyPropertyChanged(sfSummaryChangedEventArgs);
			}
		}

		static private PropertyChangedEventArgs sfIsVisibleChangedEventArgs = ObservableHelper.CreateArgs<AssetDetailsViewModel>(x => x.IsVisible);
		private bool fIsVisible;
		public bool IsVisible
		{
			get
			{
				return fIsVisible;
			}
			set
			{
				if (fIsVisible != value)
				{
					fIsVisible = value;
					NotifyPropertyChanged(sfIsVisibleChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Save the width of the panel when it was last visible
		/// </summary>
		private double fSavedDetailWidth = 0;
		/// <summary>
		/// The getter turns anything at or below 1, including the initial 0, into 200. The setter
		/// ignores values at or below 1, so setting 1 after 350 keeps 350, and setting 1 first
		/// still reads as 200.
		/// </summary>
		public double SavedDetailWidth
		{
			get 
			{
				// We should never get a value less than 200 on the panel,
				// so if we do, it probably a default value that came from the
				// viewstate.  
				if ( fSavedDetailWidth <= 1 )
					return 200;
				return fSavedDetailWidth;
			}
			set
			{
				// we never want to save the bogus value of 1, coming from the view state
				// It's possible that the column width could be 1, but not likely.
				if ( value > 1 )
					fSavedDetailWidth = value;
			}
		}

		static private PropertyChangedEventArgs sfDetailWidthChangedEventArgs = ObservableHelper.CreateArgs<AssetDetailsViewModel>(x => x.DetailWidth);
		/// <summary>
		/// GridLength is a struct compared by value, so setting an equal width raises no
		/// notification.
		/// </summary>
		private GridLength fDetailWidth;
		/// <summary>
		/// Width of the window in the pane.
		/// </summary>
		public GridLength DetailWidth
		{
			get
			{
				return fDetailWidth;
			}
			set
			{
				if (fDetailWidth != value)
				{
					fDetailWidth = value;
					NotifyPropertyChanged(sfDetailWidthChangedEventArgs);
				}
			}
		}
		#endregion

		#region -=Public API=-

		/// <summary>
		/// Set the current asset and rebuild the view
		/// </summary>
		/// <remarks>
		/// If ivm is null then searchIsSet doesn't mean much, otherwise
		/// searchIsSet indicates that the contents of ivm are "Query Results",
		/// which means we should get information from the results, not the "Book Items Manager"
		/// </remarks>
		public void SetCurrentAsset(AssetItemViewModel ivm, bool searchIsSet, ArrayList filter)
		{
			ClearBookItemsManager();

			if (ivm != null)
			{
				// Cleared first so a non-search asset leaves fTerms null, which makes Activate
				// show plain elements rather than query hits.
				fTerms = null;

				fBookURL = ivm.Data.URL;
				fItemsMgr = new MBookItemsManager(ivm.Data.URL);
				fItemsMgr.HighlightAdded += OnHighlightAddRemove;
				fItemsMgr.HighlightRemoved += OnHighlightAddRemove;
				fItemsMgr.HighlightChanged += OnHighlightChanged;
				if (filter != null)
					fItemsMgr.FilterHighlights(filter);
				else
					fItemsMgr.FilterHighlights(new ArrayList()); //Just to be sure.

				// fTerms is kept alongside the manager so Activate and ShowAnnotation can pass the
				// same terms later.
				if (searchIsSet)
				{
					fTerms = ivm.Data.SearchTerms;
					fItemsMgr.SetSearchResults(ivm.Data.SearchTerms, ivm.Data.SearchResults);
				}
			}
			else
			{
				// ClearBookItemsManager has already nulled the field when a manager existed; this
				// covers the case with no prior manager.
				fItemsMgr = null;
			}

			LoadDetailList();
		}

		/// <summary>
		/// Rebuilds the rows after a marker change or removal. Rows are identified only by manager
		/// index, which can shift after Reset. So the selection is captured as a unique ID first,
		/// then the rows are reloaded and the same logical row is selected again.
		/// </summary>
		private void OnHighlighterUpdate(object sender, MarkerEventArgs mea)
		{
			if (fItemsMgr != null)
			{
				// SaveSelection must run before Reset, because it maps CurrentItem's index through
				// the manager's rows as they were before the reset.
				SaveSelection();
				fItemsMgr.Reset();
				LoadDetailList();
				RestoreSelection();
			}
		}

		/// <summary>
		/// Same save, reset, reload and restore sequence as OnHighlighterUpdate, triggered when the
		/// manager reports a highlight added or removed.
		/// </summary>
		private void OnHighlightAddRemove(object sender, HighlightEventArgs hea)
		{
			if (fItemsMgr != null)
			{
				SaveSelection();
				fItemsMgr.Reset();
				LoadDetailList();
				RestoreSelection();
			}
		}

		/// <summary>
		/// Same sequence as OnHighlightAddRemove, for a highlight whose contents changed.
		/// </summary>
		private void OnHighlightChanged(object sender, HighlightEventArgs hea)
		{
			if (fItemsMgr != null)
			{
				SaveSelection();
				fItemsMgr.Reset();
				LoadDetailList();
				RestoreSelection();
			}
		}

		#endregion

		#region -=Commands=-

		#region SortByLastModifiedCommand

		private RelayCommand fSortByLastModifiedCommand;
		/// <summary>
		/// The command is created on first access and then cached, so bindings and context menus
		/// share one instance. It can run only when a manager exists and reports note results.
		/// </summary>
		public ICommand SortByLastModifiedCommand
		{
			get
			{
				if (fSortByLastModifiedCommand == null)
					fSortByLastModifiedCommand = new RelayCommand(param => SortByLastModified(), param => CanRunNotesCommands());
				return fSortByLastModifiedCommand;
			}
		}

		private void SortByLastModified()
		{
			// Changing the order renumbers the manager's rows, so the row view models are rebuilt
			// to match the new indexes.
			fItemsMgr.SetNotesOrderBy(NotesSort.ByLastModified);
			LoadDetailList();
		}

		#endregion

		#region SortByBookOrderCommand

		private RelayCommand fSortByBookOrderCommand;
		/// <summary>
		/// Same lazy, cached pattern and CanRunNotesCommands gate as the other sort commands.
		/// </summary>
		public ICommand SortByBookOrderCommand
		{
			get
			{
				if (fSortByBookOrderCommand == null)
					fSortByBookOrderCommand = new RelayCommand(param => SortByBookOrder(), param => CanRunNotesCommands());
				return fSortByBookOrderCommand;
			}
		}

		private void SortByBookOrder()
		{
			fItemsMgr.SetNotesOrderBy(NotesSort.ByBookOrder);
			LoadDetailList();
		}

		#endregion

		#region SortByHighlighterCommand

		private RelayCommand fSortByHighlighterCommand;
		/// <summary>
		/// Same lazy, cached pattern and CanRunNotesCommands gate as the other sort commands.
		/// </summary>
		public ICommand SortByHighlighterCommand
		{
			get
			{
				if (fSortByHighlighterCommand == null)
					fSortByHighlighterCommand = new RelayCommand(param => SortByHighlighter(), param => CanRunNotesCommands());
				return fSortByHighlighterCommand;
			}
		}

		private void SortByHighlighter()
		{
			fItemsMgr.SetNotesOrderBy(NotesSort.ByMarker);
			LoadDetailList();
		}

		#endregion

		#region SortByNoteCommand

		private RelayCommand fSortByNoteCommand;
		/// <summary>
		/// Same lazy, cached pattern and CanRunNotesCommands gate as the other sort commands.
		/// </summary>
		public ICommand SortByNoteCommand
		{
			get
			{
				if (fSortByNoteCommand == null)
					fSortByNoteCommand = new RelayCommand(param => SortByNote(), param => CanRunNotesCommands());
				return fSortByNoteCommand;
			}
		}

		private void SortByNote()
		{
			fItemsMgr.SetNotesOrderBy(NotesSort.ByNote);
			LoadDetailList();
		}

		#endregion

		#region ActivateCommand

		private RelayCommand fActivateCommand;
		public ICommand ActivateCommand
		{
			get
			{
				if (fActivateCommand == null)
					fActivateCommand = new RelayCommand(param => Activate());
				return fActivateCommand;
			}
		}

		/// <summary>
		/// What happens depends on the current row's type. A highlight row opens its annotation
		/// together with any search terms. A level, figure or term row is resolved to an element
		/// ID, where a negative ID means there is nothing to show. That element is shown plainly
		/// when no search is active, or as a query hit when fTerms is set. Other row types, or no
		/// current row, do nothing.
		/// </summary>
		private void Activate()
		{
			if (CurrentItem != null)
			{
				// ItemIndex is the manager row index the row was created with in LoadDetailList.
				uint r = (uint)CurrentItem.ItemIndex;
				BookItemType item = fItemsMgr.GetItemType(r);
				if (item == BookItemType.HighlightItem)
				{
					MAnnotation annotation = fItemsMgr.GetAnnotation(r);
					if (annotation != null)
					{
						ViewManager.ShowAnnotation(annotation, fTerms);
					}
				}
				else if ((item == BookItemType.LevelItem) ||
						 (item == BookItemType.FigureItem) ||
						 (item == BookItemType.TermItem))
				{
					int eid = fItemsMgr.GetElementID(r);
					if (eid >= 0)
					{
						if (fTerms == null)
						{
							ViewManager.ShowElement(fBookURL, eid, false);
						}
						else
						{
							ViewManager.ShowQueryHit(fBookURL, fTerms, eid);
						}
					}
				}
			}
		}

		#endregion

		#region CopyHighlightCommand

		private RelayCommand fCopyHighlightCommand;
		public ICommand CopyHighlightCommand
		{
			get
			{
				if (fCopyHighlightCommand == null)
					fCopyHighlightCommand = new RelayCommand(param => CopyHighlight());
				return fCopyHighlightCommand;
			}
		}

		/// <summary>
		/// Copies only the current row's annotation as RTF. Passing true to Clipboard.SetDataObject
		/// keeps the data on the clipboard after the application exits. Any exception is written to
		/// the trace instead of propagating to the UI.
		/// </summary>
		private void CopyHighlight()
		{
			try
			{
				if (CurrentItem == null)
					return;
				MAnnotation annotation = fItemsMgr.GetAnnotation((uint)CurrentItem.ItemIndex);
				if (annotation == null)
					return;
				MAnnotationToRTF converter = new MAnnotationToRTF();
				converter.AddAnnotation(annotation);
				Clipboard.SetDataObject(converter.GetDataObject(), true);
				converter.Dispose();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		#endregion

		#region CopySelectedHighlightsCommand

		private RelayCommand fCopySelectedHighlightsCommand;
		public ICommand CopySelectedHighlightsCommand
		{
			get
			{
				if (fCopySelectedHighlightsCommand == null)
					fCopySelectedHighlightsCommand = new RelayCommand(param => CopySelectedHighlights());
				return fCopySelectedHighlightsCommand;
			}
		}

		/// <summary>
		/// Walks the rows in display order and adds only selected highlight rows with an
		/// annotation. When nothing qualifies, the clipboard is left untouched.
		/// </summary>
		private void CopySelectedHighlights()
		{
			try
			{
				MAnnotationToRTF converter = new MAnnotationToRTF();

				foreach (AssetDetailItemViewModel item in Items)
				{
					if (item.IsSelected == true)
					{
						BookItemType itemType = fItemsMgr.GetItemType((uint)item.ItemIndex);
						if (itemType == BookItemType.HighlightItem)
						{
							MAnnotation annotation = fItemsMgr.GetAnnotation((uint)item.ItemIndex);
							if (annotation != null)
							{
								converter.AddAnnotation(annotation);
							}
						}
					}
				}
				if (!converter.Empty())
				{
					Clipboard.SetDataObject(converter.GetDataObject(), true);
				}
				converter.Dispose();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		#endregion

		#region CopyAllHighlightsCommand

		private RelayCommand fCopyAllHighlightsCommand;
		public ICommand CopyAllHighlightsCommand
		{
			get
			{
				if (fCopyAllHighlightsCommand == null)
					fCopyAllHighlightsCommand = new RelayCommand(param => CopyAllHighlights());
				return fCopyAllHighlightsCommand;
			}
		}

		/// <summary>
		/// Same as CopySelectedHighlights but takes every highlight row regardless of selection.
		/// </summary>
		private void CopyAllHighlights()
		{
			try
			{
				MAnnotationToRTF converter = new MAnnotationToRTF();

				foreach (AssetDetailItemViewModel item in Items)
				{
					BookItemType itemType = fItemsMgr.GetItemType((uint)item.ItemIndex);
					if (itemType == BookItemType.HighlightItem)
					{
						MAnnotation annotation = fItemsMgr.GetAnnotation((uint)item.ItemIndex);
						if (annotation != null)
						{
							converter.AddAnnotation(annotation);
						}
					}
				}
				if (!converter.Empty())
				{
					Clipboard.SetDataObject(converter.GetDataObject(), true);
				}
				converter.Dispose();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		#endregion

		#region ExportSelectedHighlightsCommand

		private RelayCommand fExportSelectedHighlightsCommand;
		public ICommand ExportSelectedHighlightsCommand
		{
			get
			{
				if (fExportSelectedHighlightsCommand == null)
					fExportSelectedHighlightsCommand = new RelayCommand(param => ExportSelectedHighlights());
				return fExportSelectedHighlightsCommand;
			}
		}

		/// <summary>
		/// Collects highlights the same way as CopySelectedHighlights, but hands them to the
		/// converter's ExportToFile instead of the clipboard. No export happens when no selected
		/// highlight was found.
		/// </summary>
		private void ExportSelectedHighlights()
		{
			try
			{
				MAnnotationToRTF converter = new MAnnotationToRTF();

				foreach (AssetDetailItemViewModel item in Items)
				{
					if (item.IsSelected == true)
					{
						BookItemType itemType = fItemsMgr.GetItemType((uint)item.ItemIndex);
						if (itemType == BookItemType.HighlightItem)
						{
							MAnnotation annotation = fItemsMgr.GetAnnotation((uint)item.ItemIndex);
							if (annotation != null)
							{
								converter.AddAnnotation(annotation);
							}
						}
					}
				}
				if (!converter.Empty())
				{
					converter.ExportToFile();
				}
				converter.Dispose();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		#endregion

		#region ExportAllHighlightsCommand

		private RelayCommand fExportAllHighlightsCommand;
		public ICommand ExportAllHighlightsCommand
		{
			get
			{
				if (fExportAllHighlightsCommand == null)
					fExportAllHighlightsCommand = new RelayCommand(param => ExportAllHighlights());
				return fExportAllHighlightsCommand;
			}
		}

		/// <summary>
		/// Exports every highlight row's annotation through ExportToFile, skipping the export when
		/// the book has none.
		/// </summary>
		private void ExportAllHighlights()
		{
			try
			{
				MAnnotationToRTF converter = new MAnnotationToRTF();

				foreach (AssetDetailItemViewModel item in Items)
				{
					BookItemType itemType = fItemsMgr.GetItemType((uint)item.ItemIndex);
					if (itemType == BookItemType.HighlightItem)
					{
						MAnnotation annotation = fItemsMgr.GetAnnotation((uint)item.ItemIndex);
						if (annotation != null)
						{
							converter.AddAnnotation(annotation);
						}
					}
				}
				if (!converter.Empty())
				{
					converter.ExportToFile();
				}
				converter.Dispose();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		#endregion

		#region HideHighlighterCommand
		private RelayCommand fHideHighlighterCommand;

		public ICommand HideHighlighterCommand
		{
			get
			{
				if (fHideHighlighterCommand == null)
					fHideHighlighterCommand = new RelayCommand(param => HideHighlighter());
				return fHideHighlighterCommand;
			}
		}

		/// <summary>
		/// Sets the current annotation's marker to not visible, acting only when a marker exists
		/// and is currently visible.
		/// </summary>
		private void HideHighlighter()
		{
			//	In an activity, the command may be invoked with CurrentItem = null.
			if (CurrentItem != null)
			{
				var annotation = fItemsMgr.GetAnnotation((uint)CurrentItem.ItemIndex);
				if (annotation != null)
				{
					var marker = annotation.Marker;
					if (marker != null && marker.Visible)
					{
						marker.Visible = false;
					}
				}
			}
		}

		#endregion HideHighlighterCommand
		#endregion

		#region -=Utility=-

		/// <summary>
		/// Gate for the four sort commands: needs a current manager that reports note results.
		/// </summary>
		private bool CanRunNotesCommands()
		{
			return fItemsMgr != null && fItemsMgr.HasNoteResults;
		}

		// this method is here because we need a list of menu items for the details' list. We cannot recreate 
		// the list every time because the isChecked attribute doesn't work properly in these menu items
		// when they are recreated.
		// So there is a ContextItems list which is created once for each selection change and the items in this
		// list are compared for the Checked flags and that's it.
		public void RefreshContextItems()
		{
			List<MenuItemViewModel> list = new List<MenuItemViewModel>();

			if (CurrentItem != null)
			{
				uint r = (uint)CurrentItem.ItemIndex;

				list.Add(new MenuItemViewModel(UIAssets.GetString("SortNotesByMenu")));

				List<MenuItemViewModel> sublist = new List<MenuItemViewModel>();
				MenuItemViewModel child = new MenuItemViewModel(UIAssets.GetString("LastModifiedMenu"), SortByLastModifiedCommand);
				child.IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.ByLastModified;
				sublist.Add(child);
				child = new MenuItemViewModel(UIAssets.GetString("BookOrderMenu"), SortByBookOrderCommand);
				child.IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.ByBookOrder;
				sublist.Add(child);
				child = new MenuItemViewModel(UIAssets.GetString("MarkerMenu"), SortByHighlighterCommand);
				child.IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.ByMarker;
				sublist.Add(child);
				child = new MenuItemViewModel(UIAssets.GetString("NoteMenu"), SortByNoteCommand);
				child.IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.ByNote;
				sublist.Add(child);

				// Index 0 is the sort header added above, so the submenu attaches to it.
				list[0].Items = new ReadOnlyCollection<MenuItemViewModel>(sublist);

				if (fItemsMgr.GetItemType(r) == BookItemType.HighlightItem)
				{
					list.Add(new MenuItemViewModel(UIAssets.GetString("GoToHighlight"), ActivateCommand));
					list.Add(new MenuItemViewModel());
					list.Add(new MenuItemViewModel(UIAssets.GetString("CopyHighlight"), CopyHighlightCommand));
					list.Add(new MenuItemViewModel(UIAssets.GetString("CopySelectedHighlights"), CopySelectedHighlightsCommand));
					list.Add(new MenuItemViewModel(UIAssets.GetString("CopyAllHighlights"), CopyAllHighlightsCommand));
					list.Add(new MenuItemViewModel(UIAssets.GetString("ExportSelectedHighlights"), ExportSelectedHighlightsCommand));
					list.Add(new MenuItemViewModel(UIAssets.GetString("ExportAllHighlights"), ExportAllHighlightsCommand));

					MAnnotation annotation = fItemsMgr.GetAnnotation(r);
					if ( annotation != null && annotation.Marker != null )
					{ 
						list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("HideHighlighter"),annotation.Marker.Label), HideHighlighterCommand));
					}
				}
			}

			ContextItems = new ReadOnlyCollection<MenuItemViewModel>(list);
		}

		/// <summary>
		/// Clears the rows and creates one row view model per manager index from 0 to Count minus
		/// 1. For example, a Count of 3 gives rows for indexes 0, 1 and 2. Each row keeps the
		/// manager and its index, which is what the commands later cast back to uint. With no
		/// manager the list stays empty. The summary is updated last so it reflects the new rows.
		/// </summary>
		private void LoadDetailList()
		{
			fDetails.Clear();

			if (fItemsMgr != null)
			{
				int cnt = fItemsMgr.Count;
				for (int i = 0; i < cnt; i++)
				{
					AssetDetailItemViewModel details = new AssetDetailItemViewModel(fItemsMgr, i);
					fDetails.Add(details);
				}
			}

			SetAssetDetailSummary();
		}

		/// <summary>
		/// A missing manager and a manager with zero rows both show the "NoBookSelected" text;
		/// otherwise the manager's own status text is shown.
		/// </summary>
		private void SetAssetDetailSummary()
		{
			if ((fItemsMgr == null) || (fItemsMgr.Count == 0))
			{
				Summary = UIAssets.GetString("NoBookSelected");
				return;
			}
			Summary = fItemsMgr.StatusText;
		}

		/// <summary>
		/// Handlers are removed before Dispose so a disposed manager no longer calls into this view
		/// model. The field is nulled so the event handlers' null checks skip their work.
		/// </summary>
		private void ClearBookItemsManager()
		{
			if (fItemsMgr != null)
			{
				fItemsMgr.HighlightAdded -= OnHighlightAddRemove;
				fItemsMgr.HighlightRemoved -= OnHighlightAddRemove;
				fItemsMgr.HighlightChanged -= OnHighlightChanged;
				fItemsMgr.Dispose();
				fItemsMgr = null;
			}
		}

		/// <summary>
		/// Save the details selection so we can try to restore it after changes. 
		/// Subsequent calls to RestoreSelection can use this saved selection although the
		/// application of the selection to the current details is persistent.
		/// </summary>
		private void SaveSelection()
		{
			fSelectionID = "";
			if (CurrentItem != null)
			{
				fSelectionID = fItemsMgr.GetUniqueIDForRow((uint)CurrentItem.ItemIndex);
			}
		}

		/// <summary>
		/// Restore the details selection if the row has moved.
		/// </summary>
		/// <remarks>
		/// If the details are recreated, because the user changes the SortOrder,
		/// for example, the details selection changes. This method restores
		/// the selected row by USID.
		/// <para/>
		/// The local fSelectionID is set by SaveSelection.
		/// </remarks>
		private void RestoreSelection()
		{
			if (!string.IsNullOrEmpty(fSelectionID))
			{
				int index = fItemsMgr.FindRowWithUniqueID(fSelectionID);
				foreach (var item in Items)
				{
					if (item.ItemIndex == index)
					{
						CurrentItem = item;
						break;
					}
				}
			}
		}

		protected override void OnViewClosed()
		{
			// Disposes the manager and unhooks its highlight events when the view closes.
			ClearBookItemsManager();
		}

		#endregion

		#region -=Members=-

		/// <summary>
		/// Exposed through Items and bound by the view; it is rebuilt in place by LoadDetailList,
		/// never replaced.
		/// </summary>
		private ObservableCollection<AssetDetailItemViewModel> fDetails;

		/// <summary>
		/// Data source for details table.
		/// </summary>
		private MBookItemsManager fItemsMgr;

		/// <summary>
		/// Search terms used in current selection.
		/// </summary>
		private MSearchTerms fTerms;

		/// <summary>
		/// URL of asset corresponding to current selection.
		/// </summary>
		private string fBookURL;

		/// <summary>
		/// Stash the selection ID for all of our usid supporting apis.
		/// </summary>
		private string fSelectionID;

		#endregion

	}
}
