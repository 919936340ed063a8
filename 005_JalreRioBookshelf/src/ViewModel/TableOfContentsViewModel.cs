using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	public class TableOfContentsViewModel : BookDataViewModel
	{
		#region ------------ Enums --------------

		#endregion  ------------ Enums --------------

		#region ------------ Events -------------

		public event EventHandler<EventArgs> LocationChanged;

		#endregion ------------ Events -------------

		#region ----------- Fields -----------

		protected MContentSearchResults fSearchRoot;

		private int fSyncLocation;
		private bool fSyncAction;
		private Boolean fIgnoreNextSelection = false;

		#endregion ----------- Fields -----------

		#region ------- Constructors ---------

		protected TableOfContentsViewModel()
		{
			// -1 marks "no reader position yet"; the sync methods skip negative values.
			fSyncLocation = -1;
			fRootItems = new ReadOnlyCollection<TreeItemViewModel>(new List<TreeItemViewModel>());
			fChapterList = new ReadOnlyCollection<OptionViewModel<int>>(new List<OptionViewModel<int>>());

			// Builds the context menu once; its commands are created lazily by the property
			// getters.
			RefreshContextItems();
		}

		#endregion --- Constructors ---------

		#region --- Public Properties ---

		public ICommand CopyOutlineTitleCommand
		{
			get
			{
				if (fCopyOutlineTitleCommand == null)
				{
					fCopyOutlineTitleCommand = new RelayCommand(
					   (param) =>
					   {
						   CopyOutlineTitle();
					   });
				}
				return fCopyOutlineTitleCommand;
			}
		}

		/// <summary>
		/// Copy the current item's title to the clipboard
		/// </summary>
		protected void CopyOutlineTitle()
		{
			try
			{
				if(CurrentItem != null)
				{
					if(!String.IsNullOrEmpty(CurrentItem.Title))
					{
						// Falls back to the search item's TitleText only when Title is empty.
						// Clipboard errors are traced, not thrown.
						Clipboard.SetData(DataFormats.Text, CurrentItem.Title);
					}
					else
					{
						TableOfContentsSearchItemViewModel item = CurrentItem as TableOfContentsSearchItemViewModel;
						if(item != null)
						{
							Clipboard.SetData(DataFormats.Text, item.Data.TitleText);
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		public ICommand CopyOutlineLinkCommand
		{
			get
			{
				if (fCopyOutlineLinkCommand == null)
				{
					fCopyOutlineLinkCommand = new RelayCommand(
					   (param) =>
					   {
						   CopyOutlineLink();
					   });
				}
				return fCopyOutlineLinkCommand;
			}
		}

		/// <summary>
		/// Copy the current item's URL to the clipboard
		/// </summary>
		protected virtual void CopyOutlineLink()
		{
			try
			{
				TableOfContentsSearchItemViewModel item = CurrentItem as TableOfContentsSearchItemViewModel;
				if(item != null)
				{
					Clipboard.SetData(DataFormats.Text, item.Data.CopyableURL);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		public ICommand PrevChapterCommand
		{
			get
			{
				if (fPrevChapterCommand == null)
				{
					fPrevChapterCommand = new RelayCommand(
					   (param) =>
					   {
						   PrevChapter();
					   },
					   (param) =>
					   {
						   return CanPrevChapter();
					   }
					);
				}
				return fPrevChapterCommand;
			}
		}

		protected virtual void PrevChapter()
		{
			if (fCurrentChapter != null && fChapterList != null && fChapterList.Count > 0)
			{
				// IndexOf is -1 when the current chapter is not in the list, so both Prev and Next
				// do nothing then.
				int index = fChapterList.IndexOf(fCurrentChapter);
				if (index > 0)
				{
					CurrentChapter = fChapterList[index - 1];
				}
			}
		}

		protected virtual bool CanPrevChapter()
		{
			if (fCurrentChapter != null && fChapterList != null && fChapterList.Count > 0)
			{
				int index = fChapterList.IndexOf(fCurrentChapter);
				if (index > 0)
				{
					return true;
				}
			}
			return false;
		}

		public ICommand NextChapterCommand
		{
			get
			{
				if (fNextChapterCommand == null)
				{
					fNextChapterCommand = new RelayCommand(
					   (param) =>
					   {
						   NextChapter();
					   },
					   (param) =>
					   {
						   return CanNextChapter();
					   }
					);
				}
				return fNextChapterCommand;
			}
		}

		protected virtual void NextChapter()
		{
			if (fCurrentChapter != null && fChapterList != null && fChapterList.Count > 0)
			{
				int index = fChapterList.IndexOf(fCurrentChapter);

				if (index >= 0 && index < fChapterList.Count - 1)
				{
					CurrentChapter = fChapterList[index + 1];
				}
			}
		}

		protected virtual bool CanNextChapter()
		{
			if (fCurrentChapter != null && fChapterList != null && fChapterList.Count > 0)
			{
				int index = fChapterList.IndexOf(fCurrentChapter);
				if (index >= 0 && index < fChapterList.Count - 1)
				{
					return true;
				}
			}
			return false;
		}


		public ReadOnlyCollection<MenuItemViewModel> ContextItems
		{
			get 
			{
				return fContextItems; 
			}
			private set  
			{
				if (fContextItems != value)
				{
					fContextItems = value;
					OnPropertyChanged("ContextItems");
				}
			}
		}

		public override string Title
		{
			get
			{
				return UIAssets.GetString("Contents");
			}
		}

		public override ImageSource Icon
		{
			get
			{
				return ImageResource.Instance.ChapterTab;
			}
		}

		public override string Status
		{
			get 
			{
				if (String.IsNullOrEmpty(SearchTerms.Content))
				{
					// Status counts RootItems.Count - 1 as the entries, so two root items give the
					// singular text.
					if (RootItems.Count == 2)
						return UIAssets.GetString("BookTOCStatus1");
					else
						return string.Format(UIAssets.GetString("BookTOCStatus2"), (RootItems.Count - 1));
				}
				else if (fSearchRoot == null)
				{
					return base.Status;
				}
				else
				{
					if (BookHitCount == 1)
					{
						return string.Format(UIAssets.GetString("BookTOCSearchStatus1"), SearchTerms.Content);
					}
					else
					{
						return string.Format(UIAssets.GetString("BookTOCSearchStatus2"), BookHitCount, SearchTerms.Content);
					}
				}
			}
		}

		public ReadOnlyCollection<TreeItemViewModel> RootItems
		{
			get
			{
				return fRootItems;
			}

			protected set
			{
				if (fRootItems != value)
				{
					fRootItems = value;
					NotifyPropertyChanged(TableOfContentsViewModel.sfRootItemsChangedEventArgs); // SYNC_PROPERTY
				}
			}
		}

		public TreeItemViewModel CurrentItem
		{
			get 
			{ 
				return fCurrentItem; 
			}
			set  
			{
				// A selection pushed from SetCurrentItem to re-select the current item arrives
				// here once and is absorbed. It takes the value only when nothing was selected;
				// otherwise it re-runs SyncLocation so the tree goes back to the reader position
				// instead of moving it.
				if(fIgnoreNextSelection)
				{
					fIgnoreNextSelection = false;
					if(fCurrentItem != value)
					{
						if (fCurrentItem == null)
						{
							fCurrentItem = value;
						}
						else
						{
							SyncLocation();
						}
					}
				}
				else if (fCurrentItem != value)
				{
					fCurrentItem = value;
					NotifyPropertyChanged(TableOfContentsViewModel.sfCurrentItemChangedEventArgs); // SYNC_PROPERTY
					// An item that collapsed on selection takes the selection without moving the
					// reader; the flag is cleared so the next selection of it counts.
					if (value != null && value.CollapedOnSelection)
					{
						value.CollapedOnSelection = false;
					}
					else
					{
						// This is a user selection, so the reader is asked to move;
						// SetSyncLocation does nothing while a sync is running.
						SetSyncLocation();
					}
				}
			}
		}

		/// <summary>
		/// Sets the selection from code without raising LocationChanged. If the item is unchanged
		/// but the tree lost its highlight, it sets fIgnoreNextSelection first so the CurrentItem
		/// setter absorbs the echo.
		/// </summary>
		protected void SetCurrentItem(TreeItemViewModel value)
		{
			if (value != fCurrentItem)
			{
				fCurrentItem = value;
				if (fCurrentItem != null)
				{
					fCurrentItem.IsSelected = true;
				}
				NotifyPropertyChanged(TableOfContentsViewModel.sfCurrentItemChangedEventArgs); // SYNC_PROPERTY
			}
			else
			{
				if (fCurrentItem != null && !fCurrentItem.IsSelected)
				{
					fIgnoreNextSelection = true;
					fCurrentItem.IsSelected = true;
				}
			}
		}

		public bool ShowOutline
		{
			get
			{ 
				return fShowOutline; 
			}

			set
			{
				if (value != fShowOutline)
				{
					fShowOutline = value;
					OnPropertyChanged("ShowOutline");
					SetOutline();
				}
			}
		}

		public bool ShowPageNumbers
		{
			get
			{ 
				return fShowPageNumbers; 
			}

			set
			{
				if (value != fShowPageNumbers)
				{
					fShowPageNumbers = value;
					OnPropertyChanged("ShowPageNumbers");
					SetPageVisibility();
				}
			}
		}
		public virtual bool HasSearchResults { get { return false; } }
		public virtual MSearchResults LormeFenSearchResults { get { return null; } }
		public virtual MPictureBookSearchResults PictureBookSearchResults { get { return null; } }
		public virtual int BookHitCount { get { return 0; } }

		// protected base for the property
		public ReadOnlyCollection<OptionViewModel<int>> ChapterList
		{
			get
			{
				return fChapterList;
			}

			protected set
			{
				if (fChapterList != value)
				{
					fChapterList = value;
					NotifyPropertyChanged(TableOfContentsViewModel.sfChapterListChangedEventArgs); // SYNC_PROPERTY
				}
			}
		}

		public OptionViewModel<int> CurrentChapter
		{
			get { return fCurrentChapter; }

			set
			{
				// Sets the chapter silently first; only if the TOC selection had to move is the
				// reader sent to the new location.
				if (fCurrentChapter != value)
				{
					SetCurrentChapter(value);
					if (SyncToCurrentChapter(fCurrentChapter))
					{
						SetSyncLocation();
					}
				}
			}
		}

		// sync prop - setter just sets the value. "actions" are sync'd separately
		// protected base for the property
		protected void SetCurrentChapter(OptionViewModel<int> value)
		{
			if (fCurrentChapter != value)
			{
				fCurrentChapter = value;
				NotifyPropertyChanged(TableOfContentsViewModel.sfCurrentChapterChangedEventArgs); // SYNC_PROPERTY
			}
		}
		#endregion --- Public Properties ---

		#region --- Public Methods ---

		/// <summary>
		/// Rebuilds the TOC items
		/// </summary>
		public virtual void Reset()
		{
			// NOTE: this function calls the other SyncLocation functions as necessary. 
			//		 The separate functions are there because at times we'll need to do each separately

			fSyncAction = true;

			fCurrentItem = null;
			// If we're merging old search results with new normal (no search) content, the the search results were destroyed.
			if (fSearchRoot != null)
			{
				fSearchRoot = null;
			}

			if (HasSearchResults)
			{
				LoadSearch();
				// -1 means no reader position has been set yet, so there is nothing to restore.
				if (fSyncLocation != -1)
				{
					SyncLocation();
				}
			}
			else
			{
				// Absorbs the one selection the view may push back after the normal tree is
				// rebuilt.
				fIgnoreNextSelection = true;

				LoadNormal();
				LoadChapterList();

				if (fSyncLocation != -1)
				{
					SyncLocation();
				}

			}

			fSyncAction = false;
		}

		public void SyncChapter()
		{
			fSyncAction = true;

			if (fSyncLocation >= 0)
			{
				// scroll to chapter. 
				SyncCurrentChapterToLocation(fSyncLocation);
			}

			fSyncAction = false;
		}

		public void SyncTOC()
		{
			fSyncAction = true;

			if (fSyncLocation >= 0)
			{
				// Find the current TOC entry based on location
				// Expand the tree as necessary
				// select that toc item
				SyncCurrentItemToLocation(fSyncLocation);
			}

			fSyncAction = false;
		}

		/// <summary>
		/// Whenever the reader position changes, this function
		/// is finally called to sync up the toc item and chapter
		/// </summary>
		public void SyncLocation()
		{
			fSyncAction = true;

			if (fSyncLocation >= 0)
			{
				// Find the current TOC entry based on location
				// Expand the tree as necessary
				// select that toc item
				SyncCurrentItemToLocation(fSyncLocation);

				// scroll to chapter. 
				SyncCurrentChapterToLocation(fSyncLocation);
			}

			fSyncAction = false;
		}

		public void SetLocation(int inElementID)
		{
			// NOTE: this function calls the other SyncLocation functions as necessary. 
			//		 The separate functions are there because at times we'll need to do each separately

			fSyncAction = true;

			// Stored first so later user selections can be compared with it and only real moves
			// raise LocationChanged.
			fSyncLocation = inElementID;

			// Find the current TOC entry based on location
			// Expand the tree as necessary
			// select that toc item
			SyncCurrentItemToLocation(fSyncLocation); // WhereAmI

			// scroll to the selected chapter (only select chapter when it "contains" the position of the toc item)?
			SyncCurrentChapterToLocation(fSyncLocation);

			fSyncAction = false;
		}

		public void SetLocation(MPDFLocation loc)
		{
			SetLocation(loc.Position);
		}

		#endregion --- Public Methods ---

		#region --- Private Methods ---
		/// <summary>
		/// Raises LocationChanged only for user-driven changes. While fSyncAction is true,
		/// selections come from syncing to the reader and must not be sent back as moves. A null or
		/// unknown item gives -1.
		/// </summary>
		void SetSyncLocation()
		{
			if (!fSyncAction)
			{
				int location = GetTOCLocation(CurrentItem);

				if (location != fSyncLocation)
				{
					fSyncLocation = location;
					if (LocationChanged != null)
					{
						LocationChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		void RefreshContextItems()
		{
			List<MenuItemViewModel> items = new List<MenuItemViewModel>();
			items.Add(new MenuItemViewModel(UIAssets.GetString("CopyOutlineTitle"), CopyOutlineTitleCommand));
			items.Add(new MenuItemViewModel(UIAssets.GetString("CopyOutlineLink"), CopyOutlineLinkCommand));

			ContextItems = new ReadOnlyCollection<MenuItemViewModel>(items);
		}

		void SetOutline()
		{
			if (!HasSearchResults)
			{
				// The cast assumes every root item is a normal TOC item when no search results are
				// shown; another type would throw InvalidCastException.
				foreach (TableOfContentsItemViewModel item in RootItems)
				{
					item.SetOutline();
				}
			}
			else
			{
				// The whole search root gets the outline setting once per root item. The cast
				// assumes every root item is a search item while results are shown.
				foreach (TableOfContentsSearchItemViewModel item in RootItems)
				{
					fSearchRoot.ShowOutline(ShowOutline);
					item.ShowOutline = ShowOutline;
				}
			}
		}

		void SetPageVisibility()
		{
			if (!HasSearchResults)
			{
				foreach (TableOfContentsItemViewModel item in RootItems)
				{
					item.ShowPage = ShowPageNumbers;
				}
			}
			else
			{
				foreach (TableOfContentsSearchItemViewModel item in RootItems)
				{
					item.ShowPage = ShowPageNumbers;
				}
			}
		}

		protected virtual void LoadNormal()
		{
		}

		protected virtual void LoadSearch()
		{
		}

		protected virtual void LoadChapterList()
		{
		}

		protected void OnTOCIsExpandedChanged(object sender, EventArgs e)
		{
			TableOfContentsItemViewModel selected = sender as TableOfContentsItemViewModel;
			if (selected != null && selected.IsExpanded && selected.IsSelected)
			{
				// If the parent tree item is being expanded, and it is currently selected, then the WhereAmI logic
				// was having trouble determining which item was closest to the current location.  So we forcefeed it here.

				SyncCurrentItemToLocation(selected, fSyncLocation);
			}
		}

		int GetTOCLocation(TreeItemViewModel tocVM)
		{
			int location = -1;

			TableOfContentsItemViewModel item = tocVM as TableOfContentsItemViewModel;
			if (item != null)
			{
				location = item.Location;
			}
			else
			{
				TableOfContentsSearchItemViewModel searchItem = tocVM as TableOfContentsSearchItemViewModel;
				if (searchItem != null)
				{
					location = searchItem.Location;
				}
			}
			return location;
		}

		// Find the TOC Item which matches the location - allows nil or invalid toc entries
		protected void SyncCurrentItemToLocation(TableOfContentsItemViewModel parent, int inLocation)
		{
			if (fSearchRoot == null)
			{
				// Normal TOC
				SyncLocationNormal(parent, inLocation);
			}
			else
			{
				// search results
				SyncLocationSearch(inLocation);
			}
		}

		// Find the TOC Item which matches the location - allows nil or invalid toc entries
		protected void SyncCurrentItemToLocation(int inLocation)
		{
			if (fSearchRoot == null)
			{
				// Normal TOC
				SyncLocationNormal(inLocation);
			}
			else
			{
				// search results
				SyncLocationSearch(inLocation);
			}
		}

		/// <summary>
		/// Returns true only when it moved the TOC/search selection. A false result tells the
		/// CurrentChapter setter not to push a location to the reader. For example, with chapters
		/// at 100 and 250 and the current item at 180, choosing the chapter at 100 keeps the item
		/// and returns false.
		/// </summary>
		protected bool SyncToCurrentChapter(OptionViewModel<int> chapterVM)
		{
			bool result = false;

			if (chapterVM != null)
			{
				// this handles switching to the latest chapter via the dropdown box.  We do an extra check at this level 
				// to make sure that we only change the current toc/search item for invalid toc/search items (i.e., any item outside the current chapter range)
				int location = GetTOCLocation(CurrentItem);

				int chapterLoc = chapterVM.GetValue();

				// CanNextChapter checks fCurrentChapter, not chapterVM; the setter sets both to
				// the same value before calling this, so index + 1 is in range.
				if (CanNextChapter() == true)
				{
					int index = fChapterList.IndexOf(chapterVM);
					int nextChapLoc = fChapterList[index + 1].GetValue();
					// check to see if the current toc/search item is within the current chapter (we don't want to change it if it is valid)
					if (location >= chapterLoc && location < nextChapLoc)
					{
						// We don't need to change the toc/search item if it is valid, so we return... simple enough!
						return result;
					}
				}
				else
				{
					// The last chapter has no upper bound, so any item at or past its start counts
					// as inside it.
					if (location >= chapterLoc)
					{
						// We don't need to change the toc/search item if it is valid, so we return... simple enough!
						return result;
					}
				}
				// else if we do need to change something

				SyncCurrentItemToLocation(chapterLoc);
				result = true;
			}
			return result;
		}

		// Find the current Chapter based on location - allows nil or invalid toc entries
		// ..(it will just drop back to the nearest practical chapter)
		protected void SyncCurrentChapterToLocation(int inLocation)
		{
			// If current is perfect match, just leave it
			if (fCurrentChapter != null && fCurrentChapter.GetValue() == inLocation)
			{
				return;
			}

			OptionViewModel<int> bestMatch = null;
			foreach (OptionViewModel<int> item in fChapterList)
			{
				// if perfect match
				if (item.GetValue() == inLocation)
				{
					SetCurrentChapter(item);
					return;
				}

				// out of range - use previous entry
				if (item.GetValue() >= inLocation)
				{
					break;
				}

				bestMatch = item;
			}
			// this results in a no-op if no matches!
			if (bestMatch != null)
			{
				SetCurrentChapter(bestMatch);
			}
		}

		// This function is responsible for figuring out the current spot, invalid spots, and everything
		// between based on the reader location... I wish it waere easier, but thrilled to have deep
		// campari integration for location based reporting.

		// Sync the TOC to the current Book Element (or PDF offset)
		void SyncLocationNormal(int inLocation)
		{
			if (inLocation < 0)
			{
				return;
			}

			if (fRootItems != null)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "SyncLocationNormal - ID = " + inLocation, Constants.Verbose);
				try
				{
					TableOfContentsItemViewModel bestMatch = null;
					foreach (TableOfContentsItemViewModel tocEntry in fRootItems)
					{
						Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "SyncLocationNormal - " + tocEntry.Location + " - " + tocEntry.Title, Constants.Verbose);

						if (tocEntry.Location == inLocation)
						{
							// perfect match
							SetCurrentItem(tocEntry);
							Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "SyncLocationNormal - Section Match -- " + inLocation + " - " + tocEntry.Title, Constants.Verbose);
							return;
						}

						if (tocEntry.Location >= inLocation)
						{
							// out of range - use previous entry and drill down further
							break;
						}
						bestMatch = tocEntry;
					}

					if (bestMatch == null)
					{
						Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "SyncLocationNormal - No match -- do nothing", Constants.Verbose);
					}
					else if (!bestMatch.HasChildren || !bestMatch.IsExpanded)
					{
						Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "SyncLocationNormal - Best section match -- no child", Constants.Verbose);
						SetCurrentItem(bestMatch);
					}
					else
					{
						// drill down to find deeper match
						SyncLocationNormal(bestMatch, inLocation);
					}
				}
				catch (Exception e)
				{
					Trace.WriteLineIf(Constants.TSwitch.TraceError, e + "\n" + e.StackTrace, Constants.Exceptions);
				}
			}
		}

		// Sync the current toc item based on a passed in location
		void SyncLocationNormal(TableOfContentsItemViewModel parent, int inLocation)
		{
			Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "WhereAmI - Going deeper - " + parent.Title, Constants.Verbose);

			if (parent.HasPlaceholder)
			{
				parent.LoadChildren();
			}

			TableOfContentsItemViewModel bestMatch = null;
			foreach (TableOfContentsItemViewModel child in parent.Children)
			{
				if (child.Location == inLocation)
				{
					SetCurrentItem(child);
					Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "WhereAmI - Perfect Match -- " + inLocation + " - " + child.Title, Constants.Verbose);
					return;
				}

				if (child.Location >= inLocation)
				{
					break;
				}

				bestMatch = child;
			}
			// didn't find a child that is a perfect match result and doesn't have children

			if (bestMatch == null)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "WhereAmI - No child match -- selecting parent", Constants.Verbose);
				SetCurrentItem(parent);
			}
			else if (!bestMatch.HasChildren || !bestMatch.IsExpanded)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "WhereAmI - Best child match - " + bestMatch.Title, Constants.Verbose);
				SetCurrentItem(bestMatch);
			}
			else
			{
				// drill down to find deeper match
				SyncLocationNormal(bestMatch, inLocation);
			}
		}

		void SyncLocationSearch(int inLocation)
		{
			// The "> 0" test also skips location 0. Only an exact match is selected; a nearer
			// entry with a different location leaves the selection alone.
			if (fRootItems != null && inLocation > 0)
			{
				TableOfContentsSearchItemViewModel result = FindLocation(fRootItems, inLocation);
				if (result != null && result.Location == inLocation)
				{
					SetCurrentItem(result);
				}
			}
		}

		// recursive function designed to find the most accurate result of search or something else
		private TableOfContentsSearchItemViewModel FindLocation(ReadOnlyCollection<TreeItemViewModel> inNodes, int inLocation)
		{
			TableOfContentsSearchItemViewModel closest = null;
			foreach (TableOfContentsSearchItemViewModel node in inNodes)
			{
				if (node.Location > inLocation) // result found
				{
					break;
				}
				closest = node;
			}

			if (closest != null && closest.IsExpanded && closest.HasChildren)
			{
				if (closest.HasPlaceholder)
				{
					closest.LoadChildren();
				}
				// search the children
				TableOfContentsSearchItemViewModel child = FindLocation(closest.Children, inLocation);
				if (child != null)
				{
					closest = child;
				}
			}
			return closest;
		}

		private TableOfContentsSearchItemViewModel FindLocation(ObservableCollection<TreeItemViewModel> inNodes, int inLocation)
		{
			TableOfContentsSearchItemViewModel closest = null;
			foreach (TableOfContentsSearchItemViewModel node in inNodes)
			{
				if (node.Location > inLocation) // result found
				{
					break;
				}
				closest = node;
			}

			if (closest != null && closest.IsExpanded && closest.HasChildren)
			{
				if (closest.HasPlaceholder)
				{
					closest.LoadChildren();
				}
				// search the children
				TableOfContentsSearchItemViewModel child = FindLocation(closest.Children, inLocation);
				if (child != null)
				{
					closest = child;
				}
			}
			return closest;
		}

		#endregion --- Private Methods ---

		#region ------ Private/protected Properties ------
		#endregion --- Private/protected Properties ---

		#region ---------- Commands -------------

		#endregion ------- Commands -----------

		#region ---------- Services -----------

		#endregion ------ Services --------

		#region -------- Event Handlers ---------
		#endregion ----- Event Handlers ------

		#region ----- Static Constructor -------

		protected static PropertyChangedEventArgs sfStatusChangedEventArgs = ObservableHelper.CreateArgs<TableOfContentsViewModel>(x => x.Status);
		static PropertyChangedEventArgs sfRootItemsChangedEventArgs = ObservableHelper.CreateArgs<TableOfContentsViewModel>(x => x.RootItems);
		static PropertyChangedEventArgs sfCurrentItemChangedEventArgs = ObservableHelper.CreateArgs<TableOfContentsViewModel>(x => x.CurrentItem);
		protected ReadOnlyCollection<TreeItemViewModel> fRootItems;
		private TreeItemViewModel fCurrentItem;

		static PropertyChangedEventArgs sfChapterListChangedEventArgs = ObservableHelper.CreateArgs<TableOfContentsViewModel>(x => x.ChapterList);
		static PropertyChangedEventArgs sfCurrentChapterChangedEventArgs = ObservableHelper.CreateArgs<TableOfContentsViewModel>(x => x.CurrentChapter);

		private RelayCommand fCopyOutlineTitleCommand;
		private RelayCommand fCopyOutlineLinkCommand;
		private RelayCommand fPrevChapterCommand;
		private RelayCommand fNextChapterCommand;
		private ReadOnlyCollection<MenuItemViewModel> fContextItems;
		protected ReadOnlyCollection<OptionViewModel<Int32>> fChapterList;
		private OptionViewModel<int> fCurrentChapter;

		private bool fShowOutline;
		private bool fShowPageNumbers;

		#endregion ---- Static Constructor ----
	}
}
