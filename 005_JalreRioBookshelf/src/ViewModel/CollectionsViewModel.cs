/*
 * Keeps the navigation tree for the bookshelf pane. RootItems mirrors the top-level children of a
 * root item taken from MBookshelfBrowse, with separators and other entries wrapped in different
 * item view models. Reset rebuilds that list wholesale, and the library-folder, license,
 * visibility and device notifications call it and then fall back to the welcome category. Marker
 * notifications patch the highlighter entries in place, or rebuild them through ReloadHighlighters
 * when no single marker is named. Busy flags on the downloads, optical-drive and notes categories
 * follow their services. RelayCommand properties back a context menu that RefreshContextItems
 * builds from CurrentItem, which OnSelectedChanged sets from the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using static JalreRio.Bookshelf.Commands.AppCommand;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using VSCONST = JalreRio.Bookshelf.Base.Constants;

namespace JalreRio.Bookshelf.ViewModel
{
	class CollectionsViewModel : ViewModelBase
	{
		/// <summary>
		/// Data root from the last Reset. Commands treat null as nothing to act on, and top-level
		/// collections are created in it and deleted from it.
		/// </summary>
		private MNavTreeItem fRoot;
		/// <summary>
		/// Created once in the constructor and never replaced, only cleared and refilled, so the
		/// RootItems binding keeps the same instance across every Reset.
		/// </summary>
		private ObservableCollection<TreeItemViewModel> fCollections;
		private ReadOnlyCollection<MenuItemViewModel> fContextItems;
		/// <summary>
		/// Set by OnSelectedChanged only when the selection counts as an asset collection, so it
		/// can keep pointing at an earlier item; the context menu and the marker commands read it.
		/// </summary>
		private NavTreeItemViewModel fCurrentItem;

		#region Initialization
		public CollectionsViewModel()
		{
			// The list must exist before Reset, which clears and fills it.
			fCollections = new ObservableCollection<TreeItemViewModel>();
			Reset();

			// Every subscription below is wrapped by MakeWeak, which also gets a lambda that
			// detaches the wrapper from the same event.
			MarkersObserver.Instance.MarkerAdded += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterAdded,
				eh => MarkersObserver.Instance.MarkerAdded -= eh);
			MarkersObserver.Instance.MarkerRemoved += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterRemoved,
				eh => MarkersObserver.Instance.MarkerRemoved -= eh);
			MarkersObserver.Instance.MarkerChanged += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterChanged,
				eh => MarkersObserver.Instance.MarkerChanged -= eh);
			MAssetManager.Instance.LibraryFolderAdded += EventHandlerUtils.MakeWeak<LibraryFolderEventArgs>(OnLibraryFolderChanged,
				eh => MAssetManager.Instance.LibraryFolderAdded -= eh);
			MAssetManager.Instance.LibraryFolderRemoved += EventHandlerUtils.MakeWeak<LibraryFolderEventArgs>(OnLibraryFolderChanged,
				eh => MAssetManager.Instance.LibraryFolderRemoved -= eh);
			MAssetManager.Instance.LicenseCleared += EventHandlerUtils.MakeWeak<EventArgs>(OnLicenseCleared,
				eh => MAssetManager.Instance.LicenseCleared -= eh);
			PreferencesObserver.Instance.CollectionVisibilityChanged += EventHandlerUtils.MakeWeak<EventArgs>(OnCollectionVisibilityChanged,
				eh => PreferencesObserver.Instance.CollectionVisibilityChanged -= eh);
			// A disc or drive put in or taken out adds or drops its category, as a visibility change does.
			DeviceEvents.MediaInserted += EventHandlerUtils.MakeWeak<DeviceEventArgs>(OnCollectionVisibilityChanged, eh => DeviceEvents.MediaInserted -= eh);
			DeviceEvents.MediaRemoved += EventHandlerUtils.MakeWeak<DeviceEventArgs>(OnCollectionVisibilityChanged, eh => DeviceEvents.MediaRemoved -= eh);
			DeviceEvents.RemovableDiskAdded += EventHandlerUtils.MakeWeak<DeviceEventArgs>(OnCollectionVisibilityChanged, eh => DeviceEvents.RemovableDiskAdded -= eh);
			DeviceEvents.RemovableDiskRemoved += EventHandlerUtils.MakeWeak<DeviceEventArgs>(OnCollectionVisibilityChanged, eh => DeviceEvents.RemovableDiskRemoved -= eh);
			// Download and copy busy changes only update busy flags on existing items; they never
			// rebuild the tree.
			MAssetDownload.Instance.BusyChanged += EventHandlerUtils.MakeWeak<EventArgs>(OnDownloadSetBusy,
				eh => MAssetDownload.Instance.BusyChanged -= eh);
			CopyFileController.Instance.BusyChanged += EventHandlerUtils.MakeWeak<EventArgs>(OnCopyFileSetBusy,
				eh => CopyFileController.Instance.BusyChanged -= eh);

			// All three web service events refresh the notes category's busy flag; Ready also
			// reloads the highlighter entries.
			MMarkerDatabase.Instance.WebServiceStarted += EventHandlerUtils.MakeWeak<EventArgs>(OnSyncingStarted,
				eh => MMarkerDatabase.Instance.WebServiceStarted -= eh);
			MMarkerDatabase.Instance.WebServiceReady += EventHandlerUtils.MakeWeak<EventArgs>(OnSyncingReady,
				eh => MMarkerDatabase.Instance.WebServiceReady -= eh);
			MMarkerDatabase.Instance.WebServiceFailed += EventHandlerUtils.MakeWeak<WebServiceFailedEventArgs>(OnSyncingFailed,
				eh => MMarkerDatabase.Instance.WebServiceFailed -= eh);

			UpdateLicense.UpdateLicenseVM.LicenseUpdateStarted += EventHandlerUtils.MakeWeak<EventArgs>(OnLicenseUpdateStarted,
				eh => UpdateLicense.UpdateLicenseVM.LicenseUpdateStarted -= eh);
			UpdateLicense.UpdateLicenseVM.LicenseUpdateFinished += EventHandlerUtils.MakeWeak<EventArgs>(OnLicenseUpdateFinished,
				eh => UpdateLicense.UpdateLicenseVM.LicenseUpdateFinished -= eh);
			UpdateLicense.UpdateLicenseVM.LicenseUpdateDone += EventHandlerUtils.MakeWeak<EventArgs>(OnLicenseUpdateDone,
				eh => UpdateLicense.UpdateLicenseVM.LicenseUpdateDone -= eh);

			Register.Register += EventHandlerUtils.MakeWeak<EventArgs>(OnRegister,
				eh => Register.Register -= eh);
			ShowCategoryCommand.ShowCategory += EventHandlerUtils.MakeWeak<EventArgs>(OnShowCategory,
				eh => ShowCategoryCommand.ShowCategory -= eh);
			
			// Runs after Reset has filled the list, so a welcome category can be found and
			// selected.
			SelectWelcomeCollection();
		}

		private void OnRegister(object sender, EventArgs e) { SelectWelcomeCollection(); }

		/// <summary>
		/// Reset discards the old item view models, so the downloads category is selected again on
		/// the new one and its busy flag is taken from the download service, replacing the forced
		/// busy set when the update started.
		/// </summary>
		private void OnLicenseUpdateFinished(object sender, EventArgs e)
		{
			Reset();
			foreach (NavTreeItemViewModel item in RootItems)
				if (item.Data.IsDownloadsCategory)
				{
					item.IsSelected = true;
					item.IsBusy = MAssetDownload.Instance.Busy;
					break;
				}
		}

		/// <summary>
		/// Forces the downloads category busy for the whole license update, whatever the download
		/// service reports. Only the first downloads category found is changed.
		/// </summary>
		private void OnLicenseUpdateStarted(object sender, EventArgs e)
		{
			foreach (NavTreeItemViewModel item in RootItems)
				if (item.Data.IsDownloadsCategory)
				{
					item.IsSelected = true;
					item.IsBusy = true;
					break;
				}
		}

		/// <summary>
		/// Restores the real download busy state without rebuilding the tree or touching the
		/// selection.
		/// </summary>
		private void OnLicenseUpdateDone(object sender, EventArgs e)
		{
			foreach (NavTreeItemViewModel item in RootItems)
				if (item.Data.IsDownloadsCategory)
				{
					item.IsBusy = MAssetDownload.Instance.Busy;
					break;
				}
		}

		private void OnHighlighterChanged(object sender, MarkerEventArgs mea)
		{
			// A null Marker means a bulk change, so all highlighter entries are rebuilt instead of
			// one.
			if (mea.Marker == null)
			{
				Trace.WriteLine("OnHighlighterChanged bulk");
				ReloadHighlighters();
				return;
			}

			var item = FindViewModelForMarker(mea.Marker.ID, mea.Marker.Owner);
			if (item == null)
				return;

			// Only the matching item reloads its data; a marker with no view model is ignored.
			item.LoadData();
		}

		private void OnHighlighterRemoved(object sender, MarkerEventArgs mea)
		{
			if (mea.Marker == null)
			{
				Trace.WriteLine("OnHighlighterRemoved bulk");
				ReloadHighlighters();
				return;
			}

			// The ID comes from the event args here, while the owner comes from the marker.
			var item = FindViewModelForMarker(mea.ID, mea.Marker.Owner);
			if (item == null)
				return;

			var parent = item.Parent;
			if (parent != null)
			{
				parent.Children.Remove(item);
				// A group emptied by this removal is dropped as well, from its own parent or from
				// the root list. Example: a group holding one highlighter loses it, Count becomes
				// 0 and the group disappears. Only that one level is pruned.
				if (parent.Children.Count == 0)
				{
					if (parent.Parent != null)
					{
						parent.Parent.Children.Remove(parent);
					}
					else
					{
						fCollections.Remove(parent);
					}
				}
			}
			else
			{
				fCollections.Remove(item);
			}
		}

		private void OnHighlighterAdded(object sender, MarkerEventArgs mea)
		{
			if (mea.Marker == null)
			{
				Trace.WriteLine("OnHighlighterAdded bulk");
				ReloadHighlighters();
				return;
			}

			// A view model is created only when none matches yet, so a repeated add notification
			// does not insert a second entry.
			var item = FindViewModelForMarker(mea.Marker.ID, mea.Marker.Owner);
			if (item == null)
				AddHighlighter(mea.Marker);
		}

		private void OnLibraryFolderChanged(object sender, LibraryFolderEventArgs lfea)
		{
			Reset();

			/// If user added/removed a library folder, when viewing the highlighter pane 
			/// select the welcome pane in case the selected pane no longer exists.
			if (SelectedItems.Count == 0)
				SelectWelcomeCollection();
		}

		/// <summary>
		/// Unlike the other rebuild handlers, this one always returns to the welcome category,
		/// after a soft reset of the license service.
		/// </summary>
		private void OnLicenseCleared(object sender, EventArgs e)
		{
			Reset();
			LicenseService.Instance.SoftReset();
			SelectWelcomeCollection();
		}

		private void OnCollectionVisibilityChanged(object sender, EventArgs e)
		{
			Reset();

			/// If user changed the users visibilty to remove permissions for "Everthing", when viewing the
			/// the highlighter pane select the welcome pane in case the highlighter pane no longer exists.
			if (SelectedItems.Count == 0)
				SelectWelcomeCollection();
		}

		private void OnDownloadSetBusy(object sender, EventArgs e)
		{
			// There is no break, so every downloads category takes the download service's busy
			// state.
			foreach (NavTreeItemViewModel item in RootItems)
				if (item.Data.IsDownloadsCategory) item.IsBusy = MAssetDownload.Instance.Busy;
		}

		private void OnCopyFileSetBusy(object sender, EventArgs e)
		{
			// Each optical-drive item is asked about its own folder path, so a copy on one drive
			// marks only that drive busy.
			foreach (NavTreeItemViewModel item in RootItems)
				if (item.Data.IsOpticalDriveCategory) item.IsBusy = CopyFileController.Instance.IsBusy(item.Data.FolderPath);
		}

		private void OnSyncingFailed(object sender, WebServiceFailedEventArgs args)
		{
			// The notes state is refreshed first; the message is traced only when it is not empty.
			NotesSetState();

			if (!args.Message.Equals(String.Empty))
				Trace.WriteLineIf(VSCONST.TSwitch.TraceError, args.Message, VSCONST.Exceptions);
		}

		private void OnSyncingReady(object sender, EventArgs e)
		{
			NotesSetState();
			// A completed sync can change the markers, so the highlighter entries are rebuilt and
			// their selection and expansion restored.
			ReloadHighlighters();
		}

		private void OnSyncingStarted(object sender, EventArgs e) { NotesSetState(); }
		
		private void OnShowCategory(object sender, EventArgs e)
		{
			// Only a ShowCategoryCommand sender carries a category ID; any other sender is
			// ignored.
			var sc = sender as ShowCategoryCommand;
			if (sc != null)
				SelectCategory(sc.CategoryID);
		}

		#endregion

		#region Commands
		public ICommand AddCollectionCommand
		{
			get
			{
				// Each command is created on the first get and cached, so every binding gets the
				// same instance.
				if (fAddCollectionCommand == null)
					fAddCollectionCommand = new RelayCommand(param => AddCollection(), param => CanAddCollection());
				return fAddCollectionCommand;
			}
		}
		private RelayCommand fAddCollectionCommand;

		public bool CanAddCollection() { return LicenseService.Instance.LicenseExists; }
		public void AddCollection()
		{
			if (fCollections.Count == 0 || fRoot == null)
				return;

			var last = fCollections[fCollections.Count - 1] as NavTreeItemViewModel;
			var data = last.Data;
			// When the last root entry is neither a user collection nor a separator, a separator
			// is added first, so user collections sit apart at the end. The separator goes into
			// the view list only, not into fRoot.
			if (!data.IsBookshelfCollection && !data.IsSeparator)
			{
				data = MNavTreeItem.CreateSeparator();
				var vm = new SeparatorItemViewModel(data);
				fCollections.Add(vm);
			}

			CollectionItemViewModel parentVM = null;
			var parentData = fRoot;
			var items = fCollections;
			var selected = SelectedItems;
			// Exactly one selected collection makes the new one its child; any other selection
			// adds it at the top level under fRoot.
			if (selected.Count == 1 && selected[0].Data.IsBookshelfCollection)
			{
				parentVM = selected[0];
				parentData = parentVM.Data;
				items = parentVM.Children;
			}

			// The data item is created on the parent first, and the view model wraps it.
			data = parentData.AddCollection();
			var newVM = new CollectionItemViewModel(data, parentVM);
			items.Add(newVM);
			if (parentVM != null && !parentVM.IsExpanded)
				parentVM.IsExpanded = true;

			// Selected and put into edit mode so the user can name it at once.
			newVM.IsSelected = true;
			newVM.IsInEditMode = true;
		}

		public ICommand RemoveCollectionCommand
		{
			get
			{
				if (fRemoveCollectionCommand == null)
					fRemoveCollectionCommand = new RelayCommand(param => RemoveSelectedCollections(), param => CanRemoveCollection());
				return fRemoveCollectionCommand;
			}
		}
		private RelayCommand fRemoveCollectionCommand;

		/// <summary>
		/// One removable item is enough to enable removal, even when other kinds are selected with
		/// it. Removable means a collection, a highlighter or a highlighter group.
		/// </summary>
		private bool CanRemoveCollection()
		{
			if (fCollections.Count == 0 || fRoot == null)
				return false;

			var selected = SelectedItems;
			foreach (var item in SelectedItems)
			{
				if (item.Data.IsBookshelfCollection || item.Data.IsMarkerItem
					|| item.Data.IsMarkerGroupCategory)
					return true;
			}
			return false;
		}

		private void RemoveSelectedCollections()
		{
			if (fCollections.Count == 0 || fRoot == null)
				return;

			var items = SelectedItems;
			if (items.Count == 0)
				return;

			var groups = new List<CollectionItemViewModel>();
			var highlighters = new List<CollectionItemViewModel>();
			foreach (var item in items)
			{
				if (item.Data.IsBookshelfCollection)
				{
					groups.Add(item);
				}
				else if (item.Data.IsMarkerItem)
				{
					highlighters.Add(item);
				}
				else if (item.Data.IsMarkerGroupCategory)
				{
					// A group whose children are still a placeholder is loaded first, so its real
					// highlighters can be gathered and removed.
					if (item.HasPlaceholder)
						item.LoadChildren();

					foreach (CollectionItemViewModel child in item.Children)
						highlighters.Add(child);
				}
			}

			// Collections are removed before highlighters, and each kind has its own confirmation.
			if (groups.Count > 0)
				RemoveCollections(groups);
			if (highlighters.Count > 0)
				RemoveHighlighters(highlighters);
		}

		public ICommand RenameCollectionCommand
		{
			get
			{
				if (fRenameCollectionCommand == null)
					fRenameCollectionCommand = new RelayCommand(param => RenameCollection(), param => CanRenameCollection());
				return fRenameCollectionCommand;
			}
		}
		private RelayCommand fRenameCollectionCommand;

		/// <summary>
		/// Needs exactly one selected collection or highlighter; highlighter groups cannot be
		/// renamed.
		/// </summary>
		private bool CanRenameCollection()
		{
			if (fCollections.Count == 0 || fRoot == null)
				return false;

			var selected = SelectedItems;
			if (selected.Count != 1)
				return false;
			var data = selected[0].Data;
			if (data.IsBookshelfCollection || data.IsMarkerItem)
				return true;

			return false;
		}

		private void RenameCollection()
		{
			if (fCollections.Count == 0 || fRoot == null)
				return;

			var selected = SelectedItems;
			if (selected.Count != 1)
				return;

			var item = selected[0];
			// Only switches the item into edit mode; no name is written here.
			item.IsInEditMode = true;
		}

		public ICommand AddHighlighterCommand
		{
			get
			{
				if (fAddHighlighterCommand == null)
					fAddHighlighterCommand = new RelayCommand(param => AddHighlighter(), param => CanAddHighlighter());
				return fAddHighlighterCommand;
			}
		}
		public bool CanAddHighlighter() { return LicenseService.Instance.LicenseExists; }
		public void AddHighlighter()
		{
			if (fCollections.Count == 0 || fRoot == null)
				return;

			// A new active marker is created, but no view model is added here. The new item is
			// selected and edited only if a view model with its ID and owner is found, such as one
			// created by OnHighlighterAdded; otherwise nothing is selected.
			var marker = new MMarker();
			marker.Active = true;

			var newItem = FindViewModelForMarker(marker.ID, marker.Owner);
			if (newItem != null)
			{
				newItem.IsSelected = true;
				newItem.IsInEditMode = true;
			}
		}
		private RelayCommand fAddHighlighterCommand;

		public ICommand CancelAllDownloadsCommand
		{
			get
			{
				if (fCancelAllDownloadsCommand == null)
					fCancelAllDownloadsCommand = new RelayCommand(
						param => CancelAllDownloads());
				return fCancelAllDownloadsCommand;
			}
		}
		private ICommand fCancelAllDownloadsCommand;

		private void CancelAllDownloads()
		{
			MAssetDownload.Instance.CancelAll();
		}

		public ICommand ClearDownloadHistoryCommand
		{
			get
			{
				if (fClearDownloadHistoryCommand == null)
					fClearDownloadHistoryCommand = new RelayCommand(param => ClearDownloadHistory());
				return fClearDownloadHistoryCommand;
			}
		}
		private ICommand fClearDownloadHistoryCommand;

		private void ClearDownloadHistory()
		{
			MAssetDownload.Instance.ClearHistory();
		}

		public ICommand DownloadMissingTitlesCommand
		{
			get
			{
				if (fDownloadMissingTitlesCommand == null)
					fDownloadMissingTitlesCommand = new RelayCommand(param => DownloadMissingTitles());
				return fDownloadMissingTitlesCommand;
			}
		}
		private ICommand fDownloadMissingTitlesCommand;

		private void DownloadMissingTitles()
		{
			var assetList = new ArrayList();
			// The data of every selected item is passed on, and the application is called only
			// when there is at least one.
			foreach (var item in SelectedItems)
				assetList.Add(item.Data);

			if (assetList.Count > 0)
				((App)Application.Current).DownloadMissingAssets(assetList);
		}

		public ICommand PublishChangesCommand
		{
			get
			{
				if (fPublishChangesCommand == null)
					fPublishChangesCommand = new RelayCommand(param => PublishChanges()) ;
				return fPublishChangesCommand;
			}
		}
		private ICommand fPublishChangesCommand;

		// Popup menu item... if a highlight collection is your's, publish all highlights on this collection
		// to JalreRio.
		private void PublishChanges()
		{ MMarkerDatabase.Instance.PublishHighlights(CurrentItem.Data.Marker); }
		/// <summary>
		/// Like PublishChanges, this acts on CurrentItem's marker, not on the selection.
		/// </summary>
		public ICommand RefreshSubscriptionCommand
		{
			get
			{
				if (fRefreshSubscriptionCommand == null)
					fRefreshSubscriptionCommand = new RelayCommand(param => RefreshSubscription()) ;
				return fRefreshSubscriptionCommand;
			}
		}
		private ICommand fRefreshSubscriptionCommand;

		// Popup menu item... if a highlight collection is someone elses, sync all highlights on this collection
		// with JalreRio.
		private void RefreshSubscription()
		{ MMarkerDatabase.Instance.SyncHighlights(CurrentItem.Data.Marker); }
		public ICommand ChangeHighlighterColorCommand
		{
			get
			{
				if (fChangeHighlighterColorCommand == null)
					fChangeHighlighterColorCommand = new RelayCommand(param => ChangeHighlighterColor()) ;
				return fChangeHighlighterColorCommand;
			}
		}
		private ICommand fChangeHighlighterColorCommand;
		// Popup menu to change the highlighter color for this collection
		private void ChangeHighlighterColor()
		{
			// Only a chosen color is assigned: the chooser returns null on cancel.
			var marker = CurrentItem.Data.Marker;
			var color = ViewManager.ShowColorChooser(marker.HighlightColor);
			if (color != null)
				marker.HighlightColor = color;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The same instance as fCollections, so it is cleared and refilled in place on Reset.
		/// </summary>
		public ObservableCollection<TreeItemViewModel> RootItems { get { return fCollections; } }
		public ReadOnlyCollection<MenuItemViewModel> ContextItems
		{
			get { return fContextItems; }
			private set
			{
				// Raises the notification only when the reference changes; RefreshContextItems
				// always passes a new list, so each refresh notifies.
				if (fContextItems != value)
				{
					fContextItems = value;
					NotifyPropertyChanged(ContextItemsChangedEventArgs);
				}
			}
		}
		/// <summary>
		/// Built once and reused for every notification of this property.
		/// </summary>
		static readonly PropertyChangedEventArgs ContextItemsChangedEventArgs
			= ObservableHelper.CreateArgs<CollectionsViewModel>(x => x.ContextItems);
		public NavTreeItemViewModel CurrentItem
		{
			get { return fCurrentItem; }
			set
			{
				if (fCurrentItem != value)
				{
					fCurrentItem = value;
					NotifyPropertyChanged(CurrentItemChangedEventArgs);
				}
			}
		}
		static readonly PropertyChangedEventArgs CurrentItemChangedEventArgs
			= ObservableHelper.CreateArgs<CollectionsViewModel>(x => x.CurrentItem);
		public Collection<CollectionItemViewModel> SelectedItems
		{
			get
			{
				// Built fresh on each get by walking the root list in tree order and descending
				// only into expanded items. Selected items inside collapsed branches are not
				// counted, and separators are skipped.
				var list = new Collection<CollectionItemViewModel>();
				foreach (var item in fCollections)
				{
					var vm = item as CollectionItemViewModel;
					if (vm != null && item.IsSelected)
						list.Add(vm);

					if (vm != null && vm.IsExpanded)
						AddSelected(list, vm);
				}
				return list;
			}
		}
		/// <summary>
		///  Is the selected collection a user collection of assets?
		/// </summary>
		public bool IsAssetCollectionSelected
		{
			get { return fIsAssetCollectionSelected; }
			private set
			{
				if (fIsAssetCollectionSelected != value)
				{
					fIsAssetCollectionSelected = value;
					NotifyPropertyChanged(IsAssetCollectionSelectedChangedEventArgs);
				}
			}
		}
		private bool fIsAssetCollectionSelected;
		static readonly PropertyChangedEventArgs IsAssetCollectionSelectedChangedEventArgs
			= ObservableHelper.CreateArgs<CollectionsViewModel>(x => x.IsAssetCollectionSelected);
		#endregion
		#region Methods
		/// <summary>
		/// Every item view model is replaced, so selection, expansion and busy flags are lost; the
		/// callers select something again afterwards.
		/// </summary>
		public void Reset()
		{
			fCollections.Clear();
			fRoot = MBookshelfBrowse.Instance.SourceItems();
			if (fRoot.HasChildren)
				foreach (MNavTreeItem item in fRoot.Items)
				{
					if (item.IsSeparator)
						fCollections.Add(new SeparatorItemViewModel(item));
					else
						fCollections.Add(new CollectionItemViewModel(item));
				}
			RefreshContextItems();
		}
		// Called from the view to notify when the user selection changes.
		// Default bindings are one way from listview to prevent loops.
		public void OnSelectedChanged()
		{
			// Two or more selected items always count as an asset collection, and a single one
			// counts unless it is the welcome category. CurrentItem then becomes the first
			// selected item in tree order; with nothing selected it is left as it was. Each
			// SelectedItems read walks the tree again.
			if (SelectedItems.Count > 1)
				IsAssetCollectionSelected = true;
			else if (SelectedItems.Count == 0)
				IsAssetCollectionSelected = false;
			else
				IsAssetCollectionSelected = !SelectedItems[0].IsWelcomeCollection;

			if (IsAssetCollectionSelected)
				CurrentItem = SelectedItems[0];
		}
		public void SelectCategory(int inCategoryID)
		{
			if (fRoot != null)
			{
				try
				{
					// The path lists category IDs from the top level down to the target. At each
					// level the matching item is expanded and entered while more IDs remain and it
					// has children; otherwise it is selected. Example: path [4, 9] expands item 4,
					// then selects item 9 among its children. An ID not found leaves the next ID
					// searched at the same level.
					var idArray = fRoot.PathToCategoryID(inCategoryID);
					var curItems = RootItems;

					for (var i = 0; i < idArray.Count; i++)
					{
						var id = (int)idArray[i];

						foreach (NavTreeItemViewModel item in curItems)
						{
							if (item.Data.CategoryID == id)
							{
								if (item.HasChildren && (i + 1) < idArray.Count)
								{
									item.IsExpanded = true;
									curItems = item.Children;
								}
								else
								{
									item.IsSelected = true;
								}
								break;
							}
						}
					}
				}
				catch (Exception e)
				{
					// Failures are traced and not rethrown, so a bad ID leaves the selection
					// unchanged.
					Trace.WriteLineIf(VSCONST.TSwitch.TraceError,
						e.ToString() + "\n" + e.StackTrace, VSCONST.Exceptions);
				}
			}
		}

		public void SelectCategory(String inCategoryTitle)
		{
			// Titles must match exactly, and only top-level items are checked. There is no break,
			// so every root item with that title is selected.
			foreach (NavTreeItemViewModel item in RootItems)
			{
				if (item.Title.Equals(inCategoryTitle))
				{
					item.IsSelected = true;
				}
			}
		}

		public void SelectDownloadCollection()
		{
			foreach (NavTreeItemViewModel item in RootItems)
			{
				if (item.Data.IsDownloadsCategory)
				{
					item.IsSelected = true;
					break;
				}
			}
		}

		/// <summary>
		/// Only the first welcome category is selected; when there is none, nothing changes.
		/// </summary>
		public void SelectWelcomeCollection()
		{
			foreach (NavTreeItemViewModel item in RootItems)
			{
				if (item.Data.IsWelcomeCategory)
				{
					item.IsSelected = true;
					break;
				}
			}
		}

		public void SelectReferencesCollection()
		{
			foreach (NavTreeItemViewModel item in RootItems)
			{
				if (item.Data.IsReferenceCategory)
				{
					item.IsSelected = true;
					break;
				}
			}
		}

		public void AddURLToGroup(NavTreeItemViewModel vm, string inURL, string inTitle, string inAuthor)
		{
			// Only user collections take items; any other kind is ignored without error.
			if (vm.Data != null && vm.Data.IsBookshelfCollection)
			{
				vm.Data.AddItem(inURL, inTitle, inAuthor);
			}
		}

		public void AddFileToGroup(NavTreeItemViewModel vm, string inFileName)
		{
			var fileRef = new MOFileRef(inFileName);
			var url = "file:///" + inFileName;
			var title = fileRef.FileNameNoExtension;

			if (vm.Data.IsBookshelfCollection)
			{
				vm.Data.AddItem(url, title, string.Empty);
			}
		}
		// Update the highlighter sections of the collections view when there is an
		// unspecified update (e.g., sync succeeded, etc).  Attempts to preserve
		// the current collection and expansion state...
		private void ReloadHighlighters()
		{
			// First pass: the highlighter run starts at the first marker item and then takes
			// markers and marker groups until a separator. Entries of other kinds in between
			// neither join the run nor end it. index records where the run starts.
			int i = -1, index = -1;
			var bookmarks = new List<CollectionItemViewModel>();
			foreach (var item in RootItems)
			{
				++i;
				var vm = item as CollectionItemViewModel;
				if (vm != null)
				{					
					if (bookmarks.Count == 0 && vm.Data.IsMarkerItem)
					{
						index = i;
						bookmarks.Add(vm);
					}
					else if (bookmarks.Count > 0)
					{
						if (vm.Data.IsMarkerItem || vm.Data.IsMarkerGroupCategory)
							bookmarks.Add(vm);
						else if (vm.Data.IsSeparator)
							break;
					}
				}
			}

			// Selection is remembered by marker ID for highlighters and by title for groups, and
			// expansion by group title. This lets them be matched against the new view models.
			var selected = new List<string>();
			var expanded = new List<string>();
			foreach (var item in bookmarks)
			{
				if (item.IsSelected)
				{
					if (item.Data.IsMarkerItem)
						selected.Add(item.Data.Marker.ID);
					else
						selected.Add(item.Data.Title);
				}

				if (item.IsExpanded &&  item.Data.IsMarkerGroupCategory)
					expanded.Add(item.Data.Title);

				if (item.HasChildren)
					foreach (var child in item.Children)
						if (child.IsSelected)
							selected.Add(((CollectionItemViewModel)child).Data.Marker.ID);
			}

			// The rebuild happens only when the run starts after position 0; with no run, or one
			// at the very top, nothing is changed.
			if (index > 0)
			{
				foreach (var item in bookmarks)
					RootItems.Remove(item);

				// The new entries are inserted one after another at the old run's position, in the
				// order GetGroupedMarkers gives.
				var mine = MMarker.GetGroupedMarkers();
				foreach (MNavTreeItem item in mine.Items)
				{
					var vm = new CollectionItemViewModel(item);
					RootItems.Insert(index++, vm);

					if ((item.IsMarkerItem && selected.Contains(item.Marker.ID)) ||
						selected.Contains(item.Title))
						vm.IsSelected = true;

					if (item.IsMarkerGroupCategory && expanded.Contains(item.Title))
						vm.IsExpanded = true;

					// Child selection is restored only inside groups that end up expanded.
					if (vm.HasChildren && vm.IsExpanded)
						foreach (CollectionItemViewModel child in vm.Children)
							if (child.Data.IsMarkerItem && selected.Contains(child.Data.Marker.ID))
								child.IsSelected = true;
				}
			}
		}

		private void NotesSetState()
		{
			try
			{
				// Only the first notes category mirrors the marker database's busy state; any
				// failure is traced and swallowed.
				foreach (NavTreeItemViewModel item in RootItems)
					if (item.Data.IsBooksWithNotesCategory)
					{
						item.IsBusy = MMarkerDatabase.Instance.Busy;
						break;
					}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(VSCONST.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, VSCONST.Exceptions);
			}
		}
		// Add context items relevant to the currently selected item.
		public void RefreshContextItems()
		{
			// The menu is built in sections: first the download and library items, then the
			// highlighter, group and collection items. A divider follows a section only if it
			// added something since the last divider, and divider holds the count at that point.
			// The add-collection and new-highlighter items always come last. Example: the
			// downloads category gives Cancel, Clear, divider, Add, New. With no CurrentItem the
			// menu is empty.
			var list = new List<MenuItemViewModel>();

			if (CurrentItem != null && CurrentItem.Data != null)
			{
				var title = CurrentItem.Data.Title;
				if (CurrentItem.Data.IsDownloadsCategory)
				{
					list.Add(new MenuItemViewModel(UIAssets.GetString("CancelAllDownloads"), CancelAllDownloadsCommand));
					list.Add(new MenuItemViewModel(UIAssets.GetString("ClearDownloadHistory"), ClearDownloadHistoryCommand));
				}

				if (CurrentItem.Data.IsLibraryCollection)
				{
					list.Add(new MenuItemViewModel(UIAssets.GetString("DownloadMissingTitles"), DownloadMissingTitlesCommand));
				}

				var divider = 0;
				if (list.Count > divider)
				{
					list.Add(new MenuItemViewModel());				// add a divider
					divider = list.Count;
				}

				if (CurrentItem.Data.IsMarkerItem && CurrentItem.Data.Marker != null)
				{
					var isMine = false;
					var isShared = false;
					try
					{
						isMine = CurrentItem.Data.Marker.IsMine;
						isShared = CurrentItem.Data.Marker.IsShared;

						// An own shared marker gets Publish, an own unshared one gets neither, and
						// someone else's gets Refresh. Delete and Unsubscribe are only labels;
						// both run the same remove command.
						if (isMine == true && isShared != false)
							list.Add(new MenuItemViewModel(UIAssets.GetString("PublishChanges"), PublishChangesCommand));
						else if (isMine == false)
							list.Add(new MenuItemViewModel(UIAssets.GetString("RefreshMenu"), RefreshSubscriptionCommand));

						if (isMine)
							list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("DeleteCollection"), title), RemoveCollectionCommand));
						else 
							list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("UnsubscribeCollection"), title), RemoveCollectionCommand));
						
						list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("RenameCollection"), title), RenameCollectionCommand));
						list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("ChangeHighlighterColor"), title), ChangeHighlighterColorCommand));
					}
					catch (Exception e)
					{
						// Items added before a failure stay in the menu; the remaining marker
						// items are left out.
						Trace.WriteLineIf(VSCONST.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, VSCONST.Exceptions);
					}
				}

				if (CurrentItem.Data.IsMarkerGroupCategory)
				{
					list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("UnsubscribeCollection"), title), RemoveCollectionCommand));
				}

				if (CurrentItem.Data.IsBookshelfCollection)
				{
					list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("DeleteCollection"), title), RemoveCollectionCommand));
					list.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("RenameCollection"), title), RenameCollectionCommand));
				}

				if (list.Count > divider)
				{
					list.Add(new MenuItemViewModel());				// add a divider
					divider = list.Count;
				}

				list.Add(new MenuItemViewModel(UIAssets.GetString("AddCollection"), AddCollectionCommand));
				list.Add(new MenuItemViewModel(UIAssets.GetString("NewHighlighter"), AddHighlighterCommand));
			}

			ContextItems = new ReadOnlyCollection<MenuItemViewModel>(list);
		}
		/// <summary>
		/// Top-level highlighters match by ID alone, while children of groups need both ID and
		/// owner. Only one level of groups is searched, and the first match wins.
		/// </summary>
		private CollectionItemViewModel FindViewModelForMarker(string id, string owner)
		{
			foreach (var item in fCollections)
			{
				var vm = item as NavTreeItemViewModel;
				if (vm != null)
				{
					if (vm.Data.IsMarkerItem)
					{
						if (vm.Data.Marker.ID.Equals(id))
							return vm as CollectionItemViewModel;
					}
					else if (vm.Data.IsMarkerGroupCategory)
					{
						foreach (var child in vm.Children)
						{
							var childVM = child as NavTreeItemViewModel;
							if (childVM != null && childVM.Data != null)
							{
								var marker = childVM.Data.Marker;
								if (marker.ID.Equals(id) && marker.Owner.Equals(owner))
								{
									return child as CollectionItemViewModel;
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Descends only into expanded children, mirroring SelectedItems. Children that are not
		/// collection view models are neither added nor entered.
		/// </summary>
		private void AddSelected(Collection<CollectionItemViewModel> list, CollectionItemViewModel item)
		{
			foreach (var child in item.Children)
			{
				var vm = child as CollectionItemViewModel;
				if (vm != null)
				{
					if (child.IsSelected)
						list.Add(vm);

					if (child.IsExpanded)
						AddSelected(list, vm);
				}
			}
		}
		/// <summary>
		/// One confirmation covers the whole batch, naming the single collection or giving the
		/// count. No prompt is shown when the WarnOnDeleteGroup preference is false, which is not
		/// the default. Ticking the checkbox and accepting turns the prompt off.
		/// </summary>
		private void RemoveCollections(List<CollectionItemViewModel> groups)
		{
			var perform = true;
			var mvm = new MessageViewModel();
			mvm.Title = UIAssets.GetString("DeleteGroupTitle");
			mvm.AcceptText = UIAssets.GetString("Delete");
			mvm.CheckboxText = UIAssets.GetString("DoNotAsk");

			if (groups.Count == 1)
			{
				var vm = groups[0];
				mvm.Description = String.Format(UIAssets.GetString("DeleteGroupLine2a"), vm.Data.Title);
			}
			else
			{
				mvm.Description = String.Format(UIAssets.GetString("DeleteGroupLine2b"), groups.Count.ToString());
			}

			var warn = "WarnOnDeleteGroup";
			if (MViewerPrefs.Instance.GetBooleanValue(warn, true))
			{
				var result = ViewManager.Show(mvm);
				// A declined dialog leaves every collection in place.
				if (result == false)
					perform = false;
				else if (mvm.CheckboxValue == true)
					MViewerPrefs.Instance.SetValue(warn, false);
			}

			if (perform)
			{
				foreach (var item in groups)
				{
					var dataParent = fRoot;
					var viewParent = fCollections;
					if (item.Parent != null)
					{
						viewParent = item.Parent.Children;
						dataParent = item.Parent.Data;
					}
					// Each item leaves its parent's view list, or the root list, before its data
					// is removed and deleted from the data parent.
					viewParent.Remove(item);
					item.Data.RemoveCollection();
					dataParent.DeleteChild(item.Data);
				}

				// delete the separator too, if present
				var fnvm = (NavTreeItemViewModel)fCollections[fCollections.Count - 1];
				if (fnvm.Data.IsSeparator)
					fCollections.Remove(fnvm);
			}
		}

		private void RemoveHighlighters(List<CollectionItemViewModel> highlighters)
		{
			try
			{
				var markers = MMarker.GetMarkers();

				// Counts the user's own markers and how many of them the removal would take. If
				// none would be left, a warning is shown and nothing is removed. Example: with 2
				// own markers, selecting both warns, while selecting one proceeds.
				var mine = 0;
				foreach (MMarker marker in markers)
					if (marker.IsMine) mine++;

				var remove = 0;
				foreach (var vm in highlighters)
				{
					var item = vm.Data;
					if (item != null && item.Marker.IsMine)
						++remove;
				}

				if (mine <= remove)
				{
					ViewManager.ShowLastHighlighterWarning();
					return;
				}

				// Results are ignored, so a declined dialog skips just that marker. A failure
				// stops the rest and is traced.
				foreach (var vm in highlighters)
				{
					var item = vm.Data;
					if (item != null)
					{
						MMarker marker = item.Marker;
						RemoveHighlighter(marker);						
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(VSCONST.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, VSCONST.Exceptions);
			}
		}

		private bool RemoveHighlighter(MMarker marker)
		{
			if (marker == null)
				return false;

			// Own markers are deleted, after a confirmation when they still have highlights; a
			// decline returns false. Subscribed markers are unsubscribed. Any other marker is only
			// traced, yet still returns true.
			if (marker.IsMine)
			{
				if (marker.HasHighlights)
				{
					var result = ViewManager.ShowRemoveHighlighterDialog(marker);
					if (result == false)
						return false;
					// HasHighlights is read again after the dialog, and only then is a bulk delete
					// logged.
					if (marker.HasHighlights)
						MLog.BulkHighlightDelete();
				}
				marker.Delete();
			}
			else if (marker.IsSubscribed)
			{
				marker.Unsubscribe();
			}
			else
			{
				Trace.WriteLineIf(VSCONST.TSwitch.TraceError,
					"Exception: Attempted to remove marker '" + marker.Label + "' that is not mine or subscribbed." , VSCONST.Exceptions);
			}
			return true;
		}
			
		private CollectionItemViewModel AddHighlighter(MMarker marker)
		{
			// A group whose title equals the owner takes the new item as a child, and the method
			// returns at once. Otherwise mark tracks the last top-level marker item, and the first
			// other entry after the run ends the scan.
			var mt = new MNavTreeItem(marker);
			int i = -1, mark = -1;
			foreach (NavTreeItemViewModel item in fCollections)
			{
				++i;

				if (item.Data.IsMarkerItem)
				{
					mark = i;
					continue;
				}

				if (item.Data.IsMarkerGroupCategory)
				{
					if (item.Title.Equals(marker.Owner))
					{
						var vm = new CollectionItemViewModel(mt, item);
						item.Children.Add(vm);
						return vm;
					}
					continue;
				}

				// look for end of bookmark group 
				if (mark > 0) break;
			}

			var newVM = new CollectionItemViewModel(mt);
			// The new item goes right after the last marker item. Example: markers at 5 and 6 with
			// a separator at 7 give mark 7, so it is inserted before the separator. With no marker
			// item, mark becomes 0 and the item is appended. When the last marker is the final
			// entry, mark equals Count and the item is appended too.
			++mark;
			if (mark > 0 && mark < fCollections.Count)
				fCollections.Insert(mark, newVM);		// sorted at the end (probably more useful)
			else
				fCollections.Add(newVM);				// add to the end

			return newVM;
		}
		#endregion		
	}	
}
