/*
 * Presents the highlights and notes of one book as a filtered, sorted list of item view models,
 * together with the context menu for the current selection. Many events end in LoadList: a
 * highlight added, changed or removed in the book collection, a highlighter changed or removed, a
 * new sort order or new search terms. LoadList clears the list and rebuilds it from the collection
 * after filtering by SearchTerms and sorting by fNotesSort. Commands act on items whose IsSelected
 * is set, and deleting relies on the removal event to reload the list. Setting CurrentItem
 * rebuilds ContextItems, whose entries depend on selection count, note text and subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;


using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf.ViewModel
{
    public class NotesListViewModel : BookDataViewModel
    {
        /// <summary>
        /// The list is filled before any handler is attached, so the first load never comes from an
        /// event. Marker events go through weak wrappers, whose second argument lets a wrapper
        /// detach itself from the singleton. The events of the per-book collection, which is
        /// created here and kept in a private field, are attached directly.
        /// </summary>
        public NotesListViewModel(String inISBN)
        {
            fISBN = inISBN;
            fCollection = new MSingleBookCollection(inISBN);
            fNotes = new ObservableCollection<NoteItemViewModel>();
            // Book order is the starting sort, and it is the entry checked in the sort submenu
            // until a sort command changes it.
            fNotesSort = NotesSort.ByBookOrder;

            LoadList();

            MarkersObserver.Instance.MarkerChanged += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterChanged, (eh) => MarkersObserver.Instance.MarkerChanged -= eh);
            MarkersObserver.Instance.MarkerRemoved += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterRemoved, (eh) => MarkersObserver.Instance.MarkerRemoved -= eh);

            fCollection.HighlightAdded += OnHighlightAdded;
            fCollection.HighlightChanged += OnHighlightChanged;
            fCollection.HighlightRemoved += OnHighlightRemoved;
        }

        public override String Title
        {
            get
            {
                return UIAssets.GetString("Notes");
            }
        }

        public override String ISBN
        {
            get
            {
                return fISBN;
            }
        }

        public override ImageSource Icon
        {
            get
            {
                return ImageResource.Instance.NoteTab;
            }
        }

        public ObservableCollection<NoteItemViewModel> Notes
        {
            get
            {
                return fNotes;
            }
        }

        public NotesSort NotesSortOrder
        {
            get
            {
                return fNotesSort;
            }
        }

        public NoteItemViewModel CurrentItem
        {
            get
            {
                return fCurrentItem;
            }
            set
            {
                // Assigning the same item again does nothing. A different item, null included,
                // raises the change and rebuilds the menu; with null the menu ends up empty.
                if (fCurrentItem != value)
                {
                    fCurrentItem = value;
                    NotifyPropertyChanged(sfCurrentItemChangedEventArgs);
                    RefreshContextItems();
                }
            }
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
                    NotifyPropertyChanged(sfContextItemsChangedEventArgs);
                }
            }
        }

        public override String Status
        {
            get
            {
                // No search with one note uses BookNotesStatus1; with 3 notes it uses
                // BookNotesStatus2 formatted with 3. With search terms, the count and the terms go
                // into the search variants instead. A count of zero takes the plural branch.
                if (String.IsNullOrEmpty(SearchTerms.Content))
                {
                    if (Notes.Count == 1)
                    {
                        return UIAssets.GetString("BookNotesStatus1");
                    }
                    else
                    {
                        return String.Format(UIAssets.GetString("BookNotesStatus2"), Notes.Count);
                    }
                }
                else
                {
                    if (Notes.Count == 1)
                    {
                        return String.Format(UIAssets.GetString("BookNotesSearchStatus1"), SearchTerms.Content);
                    }
                    else
                    {
                        return String.Format(UIAssets.GetString("BookNotesSearchStatus2"), Notes.Count, SearchTerms.Content);
                    }
                }
            }
        }

        public ReadOnlyCollection<NoteItemViewModel> SelectedItems
        {
            get
            {
                // Built fresh on every read by scanning Notes, so it keeps list order and is a
                // snapshot that does not follow later selection changes.
                List<NoteItemViewModel> selectedItems = new List<NoteItemViewModel>();
                foreach (NoteItemViewModel item in Notes)
                {
                    if (item.IsSelected)
                    {
                        selectedItems.Add(item);
                    }
                }
                return new ReadOnlyCollection<NoteItemViewModel>(selectedItems);
            }
        }

        #region Sort List
        /// <summary>
        /// Gets a command that sorts the list view by the date each note was last changed.
        /// </summary>
        public ICommand SortByLastModifiedCommand
        {
            get
            {
                // Each command is created on first read and reused afterwards, so every binding
                // gets the same instance.
                return fSortByLastModifiedCommand ?? (fSortByLastModifiedCommand = new RelayCommand(param => SortByLastModified()));
            }
        }
        private RelayCommand fSortByLastModifiedCommand;

        private void SortByLastModified()
        {
            // Only the sort field changes here; LoadList applies it by re-sorting the collection
            // and rebuilding every item.
            fNotesSort = NotesSort.ByLastModified;
            LoadList();
        }

        /// <summary>
        /// Gets a command that sorts the list view by the order in which the highlights appear in the book.
        /// </summary>
        public ICommand SortByBookOrderCommand
        {
            get
            {
                return fSortByBookOrderCommand ?? (fSortByBookOrderCommand = new RelayCommand(param => SortByBookOrder()));
            }
        }
        private RelayCommand fSortByBookOrderCommand;

        private void SortByBookOrder()
        {
            fNotesSort = NotesSort.ByBookOrder;
            LoadList();
        }

        /// <summary>
        /// Gets a command that sorts the list view by the name of the highlighter each note is using.
        /// </summary>
        public ICommand SortByHighlighterCommand
        {
            get
            {
                return fSortByHighlighterCommand ?? (fSortByHighlighterCommand = new RelayCommand(param => SortByHighlighter()));
            }
        }
        private RelayCommand fSortByHighlighterCommand;

        private void SortByHighlighter()
        {
            fNotesSort = NotesSort.ByMarker;
            LoadList();
        }

        /// <summary>
        /// Gets a command that sorts the list view by the contents of each note.
        /// </summary>
        public ICommand SortByNoteCommand
        {
            get
            {
                return fSortByNoteCommand ?? (fSortByNoteCommand = new RelayCommand(param => SortByNote()));
            }
        }
        private RelayCommand fSortByNoteCommand;

        private void SortByNote()
        {
            fNotesSort = NotesSort.ByNote;
            LoadList();
        }
        #endregion

        public ICommand EditNoteCommand
        {
            get
            {
                // CanEditNote decides whether the command is enabled for the current item.
                return fEditNoteCommand ?? (fEditNoteCommand = new RelayCommand(param => EditNote(), param => CanEditNote()));
            }
        }
        private RelayCommand fEditNoteCommand;

        // Shows the Note window to perform an edit or to view a note being shared.
        private void EditNote()
        {
            // CurrentItem must be non-null here; CanEditNote guards this when the call comes
            // through the command.
            ViewManager.ShowNoteWindow(CurrentItem.Annotation);
        }

        // Consults the CurrentItem to find out if it is possible edit it (or view it, if it's shared)
        // Thus, sharers can only edit/view their own notes
        // Subscribers can only view the notes that are being shared
        private bool CanEditNote()
        {
            if (CurrentItem == null) return false;

            // User can see/edit notes for highlights if they have text attached to them, 
            // or their highlights are NOT shared
            return (CurrentItem.Annotation.NoteText.Length > 0) || !CurrentItem.Annotation.IsSubscribed;
        }

        /// <summary>
        /// Gets a command that copies the text and attached comment(s) of the selected highlight(s) to the clipboard.
        /// </summary>
        public ICommand CopyHighlightsCommand
        {
            get
            {
                return fCopyHighlightsCommand ?? (fCopyHighlightsCommand = new RelayCommand(param => CopySelectedHighlights()));
            }
        }
        private RelayCommand fCopyHighlightsCommand;

        /// <summary>
        /// Copies the text and attached comment(s) of the selected highlight(s) to the clipboard. This
        /// method cannot be tested because the clipboard requires a viewer process to be running.
        /// </summary>
        private void CopySelectedHighlights()
        {
            #region Try
            try
            {
                // A current item is required, yet the export takes every selected item in Notes,
                // not just the current one.
                if (CurrentItem != null)
                {
                    // Create an RTF representation of the selected highlight(s).
                    MAnnotationToRTF exportedHighlights = new MAnnotationToRTF();
                    foreach (NoteItemViewModel item in Notes)
                    {
                        if (item.IsSelected)
                        {
                            // Selected items are added in list order, so the current sort order
                            // sets their order in the RTF.
                            exportedHighlights.AddAnnotation(item.Annotation);
                        }
                    }

                    // Copy the RTF to the clipboard.
                    if (!exportedHighlights.Empty())
                    {
                        // The second argument asks the clipboard to keep the data after the
                        // application exits.
                        Clipboard.SetDataObject(exportedHighlights.GetDataObject(), true);
                    }
                    exportedHighlights.Dispose();
                }
			}
			#endregion
			#region Catch

			catch (Exception e)
			{
                // Failures are only traced when the error switch is on; the user sees no message.
                Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}

			#endregion
		}

        /// <summary>
        /// Gets a command that exports the text and attached comment(s) of the selected highlight(s) to a rich text file.
        /// </summary>
        public ICommand ExportHighlightsCommand
        {
            get
            {
                return fExportHighlightsCommand ?? (fExportHighlightsCommand = new RelayCommand(param => ExportSelectedHighlights()));
            }
        }
        private RelayCommand fExportHighlightsCommand;

        /// <summary>
        /// Exports the text and attached comment(s) of the selected highlight(s) to a rich text file.
        /// </summary>
        private void ExportSelectedHighlights()
        {
            #region Try
            try
            {
                // Create an RTF representation of the selected highlight(s).
                if (CurrentItem != null)
                {
                    MAnnotationToRTF exportedHighlights = new MAnnotationToRTF();
                    // Same selection rule and order as the copy command; only the output target
                    // differs.
                    foreach (NoteItemViewModel item in Notes)
                    {
                        if (item.IsSelected)
                        {
                            exportedHighlights.AddAnnotation(item.Annotation);
                        }
                    }

                    // Save the RTF to a file.
                    if (!exportedHighlights.Empty())
                    {
                        exportedHighlights.ExportToFile();
                    }
                    exportedHighlights.Dispose();
                }
			}
			#endregion
			#region Catch

			catch (Exception e)
			{
                Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}

			#endregion
		}

        /// <summary>
        /// Gets a command that removes the selected highlight.
        /// </summary>
        public ICommand RemoveHighlightsCommand
        {
            get
            {
                return fRemoveHighlightsCommand ?? (fRemoveHighlightsCommand = new RelayCommand(param => RemoveSelectedHighlights()));
            }
        }
        private RelayCommand fRemoveHighlightsCommand;

        /// <summary>
        /// Removes the selected highlight. This method cannot be tested because it uses a message box for
        /// confirmation.
        /// </summary>
        private void RemoveSelectedHighlights()
        {
            if (CurrentItem != null)
            {
                // Set when any selected highlight carries note text; only then is the user asked
                // to confirm before anything is removed.
                Boolean resetExistingHighlightWithNote = false;
                List<NoteItemViewModel> highlightsToRemove = new List<NoteItemViewModel>();
                foreach (NoteItemViewModel item in Notes)
                {
                    if (item.IsSelected)
                    {
                        highlightsToRemove.Add(item);
                        if (item.Annotation.NoteText.Length > 0)
                        {
                            resetExistingHighlightWithNote = true;
                        }
                    }
                }

                if (resetExistingHighlightWithNote)
                {
                    MessageViewModel message = new MessageViewModel();
                    message.AcceptText = UIAssets.GetString("OK");
                    message.CancelText = UIAssets.GetString("Cancel");
                    message.Description = UIAssets.GetString("DeleteHighlightMessage");
                    message.Title = UIAssets.GetString("DeleteHighlightTitle");
                    message.Image = ImageResource.Instance.SystemIconsQuestion;
                    message.ImageAltText = UIAssets.GetString("QuestionIcon");

                    Boolean? result = ViewManager.Show(message);
                    // Only an explicit true removes the highlights; false or null leaves all of
                    // them in place.
                    if ((result.GetValueOrDefault() == true) && (result.HasValue == true))
                    {
                        RemoveHighlights(highlightsToRemove);
                        return;
                    }
                }
                else 
                {
                    RemoveHighlights(highlightsToRemove);
                }
            }
        }

        private void RemoveHighlights(List<NoteItemViewModel> highlights)
        {
            foreach (NoteItemViewModel item in highlights)
            {
                #region Try
                try
                {
                    // A failing delete is traced and the loop goes on, so one failure does not
                    // stop the remaining highlights from being removed.
                    item.Annotation.Delete();
                    // The highlight is removed from the collection of displayed items
                    // when the highlight is removed event is fired.
                }
                #endregion
                #region Catch
                catch (Exception e)
                {
                    Trace.WriteLineIf(Constants.TSwitch.TraceError, "Failed to remove a highlight", Constants.Exceptions);
                    Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
                }
                #endregion
            }
        }

        private void OnHighlightRemoved(Object sender, HighlightEventArgs mea)
        {
            // Every handler rebuilds the whole list rather than patching one item, so existing
            // item view models are replaced by new ones.
            LoadList();
        }

        private void OnHighlightChanged(Object sender, HighlightEventArgs mea)
        {
            LoadList();
        }

        private void OnHighlightAdded(Object sender, HighlightEventArgs mea)
        {
        	LoadList();
        }

        private void OnHighlighterRemoved(Object sender, MarkerEventArgs mea)
        {
            LoadList();
        }

        private void OnHighlighterChanged(Object sender, MarkerEventArgs mea)
        {
            LoadList();
        }

        protected override void ApplySearchTerms()
        {
        	LoadList();
            // Status depends on both the search terms and the note count, so it is announced after
            // the list has been rebuilt.
            NotifyPropertyChanged(sfStatusChangedEventArgs);
        }

        private void LoadList()
        {
		#region Try
		try
		{
			// The collection is filtered, then sorted, before its Annotations are read. Clearing
			// first means an exception midway leaves an empty or partly filled list rather than
			// duplicates.
			ClearList();
			fCollection.Filter(SearchTerms);
			fCollection.Sort(fNotesSort);
			System.Collections.ArrayList annotations = fCollection.Annotations;
			foreach (MAnnotation annotationItem in annotations)
			{
				// Annotations not marked Visible are skipped, so Notes can hold fewer items than
				// the collection.
				if (annotationItem.Visible)
				{
					fNotes.Add(new NoteItemViewModel(annotationItem));
				}
			}
		}
		#endregion
		#region Catch

		catch (Exception e)
		{
            Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
		}

		#endregion
	}

        private void ClearList()
        {
            fNotes.Clear();
        }

        public void RefreshContextItems()
        {
            // With no current item the menu is empty. Otherwise it is built in groups: the sort
            // submenu, then add or edit note for a single selection, a separator, copy and export,
            // and another separator. Then come change and hide highlighter, an optional separator,
            // and remove. Labels depend on whether more than one item is selected and on the
            // current item's note text.
            List<MenuItemViewModel> menuItems = new List<MenuItemViewModel>();
            if (CurrentItem != null)
            {
                ReadOnlyCollection<NoteItemViewModel> selectedItems = SelectedItems;
                // With two items selected this is true: the note and hide entries are left out,
                // and copy, export and remove use their plural labels.
                Boolean multipleSelection = selectedItems.Count > 1;
            
                // Sort notes by
                menuItems.Add(new MenuItemViewModel(UIAssets.GetString("SortNotesByMenu")));
                List<MenuItemViewModel> sortMenuItems = new List<MenuItemViewModel>();
                MenuItemViewModel menuItem = new MenuItemViewModel(UIAssets.GetString("LastModifiedMenu"), SortByLastModifiedCommand);
                menuItem.IsChecked = (fNotesSort == NotesSort.ByLastModified);
                sortMenuItems.Add(menuItem);
                menuItem = new MenuItemViewModel(UIAssets.GetString("BookOrderMenu"), SortByBookOrderCommand);
                menuItem.IsChecked = (fNotesSort == NotesSort.ByBookOrder);
                sortMenuItems.Add(menuItem);
                menuItem = new MenuItemViewModel(UIAssets.GetString("MarkerMenu"), SortByHighlighterCommand);
                menuItem.IsChecked = (fNotesSort == NotesSort.ByMarker);
                sortMenuItems.Add(menuItem);
                menuItem = new MenuItemViewModel(UIAssets.GetString("NoteMenu"), SortByNoteCommand);
                menuItem.IsChecked = (fNotesSort == NotesSort.ByNote);
                sortMenuItems.Add(menuItem);
                // The sort header was added first, so index 0 is always that header; its submenu
                // checks the entry matching fNotesSort.
                menuItems[0].Items = new ReadOnlyCollection<MenuItemViewModel>(sortMenuItems);

                // Add or edit note
                String description;
                if (!multipleSelection)
                {
                    // Note text gives View when subscribed and Edit otherwise, and an empty note
                    // gives Add. CanEditNote still decides enablement, so an empty subscribed note
                    // gets a disabled Add entry.
                    if (CurrentItem.Annotation.NoteText.Length > 0)
                    {
                        if (CurrentItem.Annotation.IsSubscribed)
                        {
                            description = UIAssets.GetString("ViewNote");
                        }
                        else
                        {
                            description = UIAssets.GetString("EditNote");
                        }
                    }
                    else
                    {
                        description = UIAssets.GetString("AddNoteToHighlight");
                    }
                    menuItems.Add(new MenuItemViewModel(description, EditNoteCommand));
                }

                // Separator
                menuItems.Add(new MenuItemViewModel());

                // Copy highlights
                if (!multipleSelection)
                {
                    if (CurrentItem.Annotation.NoteText.Length > 0)
                    {
                        menuItems.Add(new MenuItemViewModel(UIAssets.GetString("CopyHighlightWithNote"), CopyHighlightsCommand));
                    }
                    else
                    {
                        menuItems.Add(new MenuItemViewModel(UIAssets.GetString("CopyHighlight"), CopyHighlightsCommand));
                    }
                }
                else
                {
                    menuItems.Add(new MenuItemViewModel(UIAssets.GetString("CopySelectedHighlights"), CopyHighlightsCommand));
                }

                // Export highlights
                if (!multipleSelection)
                {
                    if (CurrentItem.Annotation.NoteText.Length > 0)
                    {
                        menuItems.Add(new MenuItemViewModel(UIAssets.GetString("ExportHighlightWithNote"), ExportHighlightsCommand));
                    }
                    else
                    {
                        menuItems.Add(new MenuItemViewModel(UIAssets.GetString("ExportThisHighlight"), ExportHighlightsCommand));
                    }
                }
                else
                {
                    menuItems.Add(new MenuItemViewModel(UIAssets.GetString("ExportSelectedHighlights"), ExportHighlightsCommand));
                }

                // Separator
                menuItems.Add(new MenuItemViewModel());

                // Change highlighters
                Boolean useSecondSeparator = false;
                if (!multipleSelection && !CurrentItem.Annotation.IsSubscribed) // Advisors are not allowed to change highlighters
                {
                    // Build the menu
                    menuItems.Add(new MenuItemViewModel(UIAssets.GetString("ChangeToHighlighter")));
                    sortMenuItems = new List<MenuItemViewModel>();
                    System.Collections.ArrayList ac = MMarker.GetMarkers();
                    for (int i = 0; i < ac.Count; i++)
                    {
                        MMarker marker = (MMarker)ac[i];
                        // Only markers with IsNormal or IsShared are listed; every marker from
                        // GetMarkers is disposed after the check, whether listed or not.
                        if (marker.IsNormal || marker.IsShared)
                        {
                            ICommand command = new ChangeHighlighterCommand(CurrentItem.Annotation, marker.ID);
                            Bitmap icon;
                            // Only the annotation's current marker gets its color box with the
                            // last flag set to true, which sets its icon apart from the others.
                            if (CurrentItem.Annotation.Marker.ID.Equals(marker.ID))
                            {
                                icon = marker.GetColorBox(16, 0, 0, true) as Bitmap;
                            }
                            else
                            {
                                icon = marker.GetColorBox(16, 0, 0, false) as Bitmap;
                            }
                            ImageSource colorBox = null;
                            // A color box that is not a Bitmap leaves the entry without an icon.
                            if(icon != null)
                            {
                                colorBox = ImageResource.BitmapToBitmapSource(icon);
                            }
                            sortMenuItems.Add(new MenuItemViewModel(marker.Label, command, colorBox));
                        }
                        marker.Dispose();
                    }
                    // Add the marker menu to the context menu
                    menuItems[menuItems.Count - 1].Items = new ReadOnlyCollection<MenuItemViewModel>(sortMenuItems);
                    useSecondSeparator = true;
                }
                else if (multipleSelection)
                {
                    // The submenu appears if at least one selected annotation is not subscribed,
                    // yet each command still receives every selected annotation, subscribed or
                    // not.
                    Boolean hasNonSharedNotes = false;
                    foreach (NoteItemViewModel item in selectedItems)
                    {
                        if (!item.Annotation.IsSubscribed)
                        {
                            hasNonSharedNotes = true;
                        }
                    }

                    // Build the menu
                    if (hasNonSharedNotes)
                    {
                        menuItems.Add(new MenuItemViewModel(UIAssets.GetString("ChangeToHighlighter")));
                        sortMenuItems = new List<MenuItemViewModel>();
                        System.Collections.ArrayList ac = MMarker.GetMarkers();
                        for (int i = 0; i < ac.Count; i++)
                        {
                            MMarker marker = (MMarker)ac[i];
                            if (marker.IsNormal || marker.IsShared)
                            {
                                ChangeHighlighterCommand command = new ChangeHighlighterCommand(marker.ID);
                                foreach (NoteItemViewModel item in selectedItems)
                                {
                                    command.AddAnnotation(item.Annotation);
                                }
                                // With several annotations there is no single current marker to
                                // single out, so every color box uses false.
                                Bitmap icon = marker.GetColorBox(16, 0, 0, false) as Bitmap;
                                ImageSource colorBox = null;
                                if (icon != null)
                                {
                                    colorBox = ImageResource.BitmapToBitmapSource(icon);
                                }
                                sortMenuItems.Add(new MenuItemViewModel(marker.Label, command, colorBox));
                            }
                            marker.Dispose();
                        }
                        // Add the marker menu to the context menu
                        menuItems[menuItems.Count - 1].Items = new ReadOnlyCollection<MenuItemViewModel>(sortMenuItems);
                        useSecondSeparator = true;
                    }
                }

                // Hide highlighters
                if (!multipleSelection)
                {
                    // The label names the current item's marker, and the command gets only that
                    // marker's ID.
                    menuItems.Add(new MenuItemViewModel(String.Format(UIAssets.GetString("HideHighlighter"), CurrentItem.Annotation.Marker.Label), new HideHighlighterCommand((CurrentItem.Annotation.Marker.ID))));
                    useSecondSeparator = true;
                }

                // Separator
                if (useSecondSeparator)
                {
                    menuItems.Add(new MenuItemViewModel());
                }

                // Remove highlights
                if (multipleSelection)
                {
                    description = UIAssets.GetString("RemoveSelectedHighlights");
                }
                else if (CurrentItem.Annotation.NoteText.Length > 0)
                {
                    description = UIAssets.GetString("RemoveHighlightAndNote");
                }
                else
                {
                    description = UIAssets.GetString("RemoveHighlight");
                }
                // The remove entry is always last and always present when there is a current item;
                // only its label varies.
                menuItems.Add(new MenuItemViewModel(description, RemoveHighlightsCommand));
            }
            // Assigned even when empty; a new collection is built each time, so the setter always
            // sees a different reference and raises the change.
            ContextItems = new ReadOnlyCollection<MenuItemViewModel>(menuItems);
        }

        /// <summary>
        /// Per-book source that does the filtering and sorting; fNotes is the list the view shows
        /// and is rebuilt from it.
        /// </summary>
        private MSingleBookCollection fCollection;
        private ObservableCollection<NoteItemViewModel> fNotes;
        private NotesSort fNotesSort;
        private String fISBN;

        /// <summary>
        /// These argument objects are built once per type from the property expressions and reused
        /// for every notification.
        /// </summary>
        private static PropertyChangedEventArgs sfCurrentItemChangedEventArgs = ObservableHelper.CreateArgs<NotesListViewModel>(x => x.CurrentItem);
        private NoteItemViewModel fCurrentItem;
        private static PropertyChangedEventArgs sfContextItemsChangedEventArgs = ObservableHelper.CreateArgs<NotesListViewModel>(x => x.ContextItems);
        private ReadOnlyCollection<MenuItemViewModel> fContextItems;
        private static PropertyChangedEventArgs sfStatusChangedEventArgs = ObservableHelper.CreateArgs<NotesListViewModel>(x => x.Status);

	}
}
