namespace JalreRio.Bookshelf
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Controls;
	using Microsoft.Win32;
	using JalreRio.Bookshelf.Base;
	using JalreRio.Bookshelf.Commands;
	using JalreRio.Bookshelf.View;
	using JalreRio.Bookshelf.ViewModel;

	/// <summary>
	/// Interaction logic for BookshelfWindow.xaml
	/// </summary>
	public partial class BookshelfWindow : AppWindow
	{
		#region Private variables

		PersistState						fStateInfo;

		TreeViewDragDropManager				fDragDropMgr;

		#endregion Private variables
		#region Constructor and initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public BookshelfWindow()
		{
			InitializeComponent();

			this.Loaded += OnWindowLoaded;

			fStateInfo = new PersistState(this, "BookshelfWindow");
			fStateInfo.LoadStateEvent += OnLoadState;
			fStateInfo.SaveStateEvent += OnSaveState;

			Title = Brand.Instance.BrandName;

			fCollections.KeyDown += OnCollectionsKeyDown;
			fCollections.MouseDoubleClick += OnCollectionsDoubleClick;
		}

		#endregion Constructor and initialization
		#region Public behavior

		/// <summary>
		/// If app was launched to register, data model needs to be set
		/// up this way.
		/// </summary>
		public void Register()
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
				viewModel.SetModelForRegister();
		}

		/// <summary>
		/// Release the book if it's open
		/// </summary>
		public void ReleaseBook(String inURL)
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				// The open book is released only when its base URL matches the given URL exactly.
				if ((viewModel.AssetList.CurrentItem != null) && viewModel.AssetList.CurrentItem.Data.BaseURL.Equals(inURL))
				{
					viewModel.AssetList.CurrentItem = null;
					viewModel.AssetDetails.SetCurrentAsset(null, false, null);
				}
			}
		}

		/// <summary>
		/// Search
		/// </summary>
		public void Search(MSearchTerms terms)
		{
			// Setting the text only fills the search box; the asset list search terms are changed
			// by OnSearch when the box raises its Search event.
			fSearch.Text = terms.Smart;
		}

		/// <summary>
		/// Search references
		/// </summary>
		public void SearchReferences(MSearchTerms terms)
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				// The references collection is selected before the search text is set, so the
				// search runs within that collection.
				viewModel.Collections.SelectReferencesCollection();
				Search(terms);
			}
		}

		#endregion Public behavior

		#region Private behavior

		/// <summary>
		/// Save the current selected category name
		/// </summary>
		private void SaveCategory()
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				// Only the last selected item is kept, so with several collections selected the
				// final one in the enumeration wins; with none selected the title stays empty and
				// nothing is saved.
				int id = -1;
				String title = String.Empty;
				foreach (CollectionItemViewModel item in viewModel.Collections.SelectedItems)
				{
					title = item.Title;
					id = item.Data.CategoryID;
				}

				if (title.Length > 0)
				{
					fStateInfo.SetValue("SelectedCategory", title);
					fStateInfo.SetValue("SelectedCategoryID", id);
				}
			}
		}

		/// <summary>
		/// Restore the previously used collection
		/// </summary>
		private void RestoreCategory()
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				int catid = fStateInfo.GetIntValue("SelectedCategoryID", -1);
				// An ID of zero or less means no usable ID was stored, so the saved title is tried
				// next, and failing that the first root item is chosen when there is one.
				if (catid <= 0)
				{
					// No ID: try using last known title string
					String title = fStateInfo.GetStringValue("SelectedCategory", String.Empty);
					if (title.Length > 0)
						viewModel.Collections.SelectCategory(title);
					else if (viewModel.Collections.RootItems.Count > 0)
						viewModel.Collections.RootItems[0].IsSelected = true;
				}
				else
					viewModel.Collections.SelectCategory(catid);
			}
		}

		/// <summary>
		/// Tell the collections update routine that this collection has been changed
		/// </summary>
		private void NotifyCollectionChanged(MNavTreeItem item)
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
				viewModel.AssetList.NotifyCategoryChanged(item);
		}

		/// <summary>
		/// Handler for collections double-click: rename the selected collection if allowed
		/// </summary>
		void OnCollectionsDoubleClick(object sender, MouseButtonEventArgs e)
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if ((viewModel != null) && viewModel.Collections.RenameCollectionCommand.CanExecute(null))
			{
				viewModel.Collections.RenameCollectionCommand.Execute(null);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handler for collections key-down events
		/// </summary>
		void OnCollectionsKeyDown(object sender, KeyEventArgs e)
		{
			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				if ((e.Key == Key.Delete) || (e.Key == Key.Back))
				{
					viewModel.Collections.RemoveCollectionCommand.Execute(null);
					e.Handled = true;
				}
				else if (e.Key == Key.Return)
				{
					if (viewModel.Collections.RenameCollectionCommand.CanExecute(null))
					{
						viewModel.Collections.RenameCollectionCommand.Execute(null);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// When loaded, check the render mode, hook up search, verify the license
		/// and attach the drag-drop manager to the collections view
		/// </summary>
		void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);

			fSearch.Search += new RoutedEventHandler(OnSearch);

			// If bad license we can't proceed
			if (LicenseService.Instance.LicenseExists && (MAssetManager.Instance.MachineValidForLicense == false))
			{
				MessageViewModel message = new MessageViewModel();
				message.Title = Brand.Instance.BrandName;
				message.AcceptText = UIAssets.GetString("UpdateLicense");
				message.CancelText = UIAssets.GetString("Cancel");
				message.Instruction = String.Empty;
				message.Description = String.Format(UIAssets.GetString("LicenseNotRegistered"), Brand.Instance.BrandName);
				message.Image = ImageResource.Instance.SystemIconsWarning;
				message.ImageAltText = UIAssets.GetString("WarningIcon");

				bool? result = ViewManager.Show(message);
				if (result == true)
				{
					App app = global::System.Windows.Application.Current as App;
					app.UpdateLicense(true);
				}
				// Returns whichever button was chosen, which leaves the window without drop
				// handling.
				return;
			}
			else if (LicenseService.Instance.RegisteredWithAuthToken && MLicenseUpdate.UpdateNeeded)
			{
				MessageViewModel message = new MessageViewModel();
				message.Title = Brand.Instance.BrandName;
				message.AcceptText = UIAssets.GetString("UpdateNow");
				message.CancelText = UIAssets.GetString("Cancel");
				message.Instruction = String.Format(UIAssets.GetString("BookListUpdateNeeded"), Brand.Instance.BrandName);
				message.Description = UIAssets.GetString("BookListIsIncomplete");

				bool? result = ViewManager.Show(message);
				if (result == true)
				{
					App app = global::System.Windows.Application.Current as App;
					app.UpdateLicense(true);
				}
				// This branch also returns before the drag-drop manager is attached, whether or
				// not the user chooses to update.
				return;
			}

			// Attach drag-drop manager to the collections view
			// Manager will detach as window is destroyed
			fDragDropMgr = new TreeViewDragDropManager(fCollections);
			fDragDropMgr.PerformDrop += OnCollectionsDrop;

			// Refresh control bindings
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Handle a drop in the collections part of the app view.  Capture the filename/URL
		/// being dropped there and add it to the collection under the drop point.
		/// </summary>
		void OnCollectionsDrop(object sender, DragEventArgs e)
		{
			// Accept only a copy drop in collections (no drag/drop moved allowed)
			e.Effects = DragDropEffects.Copy;

			// Maybe it's a webpage URL we're dropping in
			if (e.Data.GetDataPresent("UniformResourceLocator"))
			{
				try
				{
					Stream URLStream;
					String filename = e.Data.GetData("UniformResourceLocator") as String;
					// Some drag sources hand the URL over as a string and others as a stream, so a
					// null from the string cast means the stream form must be read instead.
					if (filename == null)
					{
						// Firefox provides as a stream
						URLStream = (Stream)e.Data.GetData("UniformResourceLocator");
						StreamReader reader = new StreamReader(URLStream);
						filename = reader.ReadToEnd();
						reader.Close();
					}

					// Default title and author are empty
					String title = String.Empty;
					String author = String.Empty;

					// Type-1 URL: VSTI URL is embedded in the URL so we can look for a VBK asset
					using (MVSTILink url = new MVSTILink(filename))
					{
						// For the vbk protocol the asset is looked up by the link's base URL; any
						// other protocol is looked up by the full dropped text.
						if (url.Protocol.Equals("vbk"))
						{
							// Should be if we registered this handler
							title = MAssetManager.Instance.GetTitle(url.BaseURL);
							author = MAssetManager.Instance.GetAuthor(url.BaseURL);
						}
						else
						{
							// This is an HTTP? URL so see if the VSTI URL maps to an asset
							title = MAssetManager.Instance.GetTitle(filename);
							author = MAssetManager.Instance.GetAuthor(filename);
						}

						// Type-2 URL: No asset title, so use the document title
						// passed in FileGroupDescriptor as the new collection entry title
						if (String.IsNullOrEmpty(title))
						{
							// Reached only when no asset title was found for the link; the
							// document title then comes from the FileGroupDescriptor data the
							// source put alongside the URL.
							URLStream = (Stream)e.Data.GetData("FileGroupDescriptor");
							byte[] buffer = new byte[512];
							URLStream.Read(buffer, 0, 512);
							URLStream.Close();
							StringBuilder sb = new StringBuilder();
							// The file name sits at byte 76 of the FileGroupDescriptor block and
							// runs to the first zero byte; only the first 512 bytes are read, so a
							// name with no terminator inside that buffer runs the index past the
							// end and the exception lands in the catch below.
							for (int i = 76; buffer[i] != 0; i++)
								sb.Append((char)buffer[i]);
							title = sb.ToString();
							if (title.EndsWith(".url") || (title.EndsWith(".URL")))
							{
								// Get rid of ".url"
								title = sb.ToString(0, sb.Length - 4);
							}
						}
						// Type-3 URL: If URI has a fragment, perhaps it references a page within an HTML
						// document, so see if there's a text fragment to drag along.
						else if (url.HasPointerFragment)
						{
							// Get non-URL data, if any
							String contents = (String)e.Data.GetData(DataFormats.Text);
							if (!String.IsNullOrEmpty(contents))
								title = contents;
						}
					}

					// Get current collection and accept this URL as a new item
					CollectionItemViewModel dest = fDragDropMgr.ItemUnderDragCursor as CollectionItemViewModel;
					if (dest != null)
					{
						MNavTreeItem destItem = dest.Data;
						// Items are added only when the drop lands on a bookshelf collection; any
						// other node under the cursor ignores the drop.
						if (destItem.IsBookshelfCollection)
						{
							destItem.AddItem(filename, title, author);
							NotifyCollectionChanged(destItem);
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure while reading the URL drop data is traced, and nothing is added
					// to the collection.
					Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				CollectionItemViewModel dest = fDragDropMgr.ItemUnderDragCursor as CollectionItemViewModel;
				if (dest != null)
				{
					MNavTreeItem destItem = dest.Data;
					String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
					foreach (String file in files)
					{
						MOFileRef fileRef = new MOFileRef(file);
						String URL = "file:///" + file;
						String title = fileRef.FileNameNoExtension;
						if (destItem.IsBookshelfCollection)
							destItem.AddItem(URL, title, String.Empty);
					}
					// Called once for the whole batch, even when the destination was not a
					// bookshelf collection and so nothing was added.
					NotifyCollectionChanged(destItem);
				}
			}
		}

		/// <summary>
		/// Handle the collection item changed action:
		/// - Populate item list and set item list to return to this collection
		/// - Notify search box of new category context
		/// - Notify search box of search context
		/// - Notify detail view of new context
		/// </summary>
		private void OnCollectionItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Marked handled so the selection change stops at this window.
			e.Handled = true;

			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel == null)
				return;

			CollectionItemViewModel ncievm = e.NewValue as CollectionItemViewModel;
			if (ncievm != null)
			{
				// If the selected item is a regular collection, update the item list, else clear it
				var nextCollection = new System.Collections.ArrayList();
				nextCollection.Add(ncievm.Data);

				// Welcome and copy-content collections clear the asset list and the
				// category-scoped search label; only ordinary collections scope the search to
				// their title.
				if (ncievm.IsWelcomeCollection)
				{
					fSearch.LabelText = UIAssets.GetString("Search");
					fSearch.Text = String.Empty;
					viewModel.AssetList.SetCategories(null);
					viewModel.SetModelForWelcome();
				}
				else if (viewModel.CopyContent.SetCategory(nextCollection))
				{
					// Copy Content View
					fSearch.LabelText = UIAssets.GetString("Search");
					fSearch.Text = String.Empty;
					viewModel.AssetList.SetCategories(null);
					viewModel.SetModelForCopyContent();
				}
				else
				{
					fSearch.LabelText = String.Format(UIAssets.GetString("SearchCategoryContextText"), ncievm.Title);
					fSearch.Text = String.Empty;
					viewModel.AssetList.SetCategories(nextCollection);
					viewModel.SetModelForAssets();
				}
			}
			else
			{
				viewModel.AssetList.SetCategories(null);
			}

			viewModel.Collections.OnSelectedChanged();
		}

		/// <summary>
		/// Launch update-license, called from splash screen or Help menu
		/// </summary>
		private void OnUpdateLicense(object sender, RoutedEventArgs e)
		{
			App app = global::System.Windows.Application.Current as App;
			app.UpdateLicense(true);
		}

		#endregion Private behavior
		#region Command Handlers

		/// <summary>
		/// Command predicate for any command that can always execute ("About"
		/// and so forth).
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Can-execute event</param>
		private void AlwaysCanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Command predicate for any command that can only execute when the app is licensed
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Can-execute event</param>
		private void AllowIfLicensed(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = LicenseService.Instance.Licensed;
		}

		/// <summary>
		/// Command executor for Close command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ApplicationCommandsClose(Object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Command executor for Help command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ApplicationCommandsHelp(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowHelp(String.Empty, false);
		}

		/// <summary>
		/// Command executor for Exit command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ExitCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			App app = global::System.Windows.Application.Current as App;
			app.ExitApplication(false);
		}

		/// <summary>
		/// Command predicate for search commands (search box must be enabled).
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Can-execute event</param>
		private void SearchCanExecute(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = fSearch.IsEnabled;
		}

		/// <summary>
		/// Command executor for Search command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void SearchCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			fSearch.Focus();
		}

		/// <summary>
		/// Execute search only when delegate is invoked.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Delegate event arguments</param>
		private void OnSearch(object sender, RoutedEventArgs e)
		{
			// Handled here, we don't want to bubble up
			e.Handled = true;

			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				MSearchTerms terms = new MSearchTerms();
				terms.Smart = fSearch.Text;
				viewModel.AssetList.SearchTerms = terms;
			}
		}

		/// <summary>
		/// Command executor for AdvancedSearch command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void AdvancedSearchCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			AdvancedSearchDialog dialog = new AdvancedSearchDialog();
			dialog.Owner = this;
			if (dialog.ShowDialog() == true)
			{
				BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
				if ((viewModel != null) && (!dialog.SearchTerms.IsEmpty()))
					viewModel.AssetList.SearchTerms = dialog.SearchTerms;
			}
		}

		/// <summary>
		/// Command executor for About command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void AboutCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowAboutDialog();
		}

		/// <summary>
		/// Command executor for BackupNotes command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void BackupNotesCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = UIAssets.GetString("NotesDatabaseFilter");
			// Slashes from the short date format are replaced so the date can be part of a file
			// name; other separators in the local format pass through as they are.
			String todaysDate = DateTime.Now.ToShortDateString().Replace("/", "-");
			dialog.FileName = String.Format(UIAssets.GetString("NotesDatabaseFilename"), todaysDate);
			if (dialog.ShowDialog(this).Value)
			{
				MOFileRef.BackupNotes(dialog.FileName);

				// Save the directory we used last as the backup spot
				MViewerPrefs.Instance.SetValue("NotesBackupFile", dialog.FileName);
			}
		}

		/// <summary>
		/// Command executor for RestoreNotes command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void RestoreNotesCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			// Ask the user to confirm they want to delete anything that's out there
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = UIAssets.GetString("NotesDatabaseFilter");
			String filename = MViewerPrefs.Instance.GetStringValue("NotesBackupFile", String.Empty);
			if (filename.Equals(String.Empty) == false)
				dialog.FileName = filename;

			if (dialog.ShowDialog(this).Value && File.Exists(dialog.FileName))
			{
				int existingNotesCount = MOFileRef.ValidateRestoreNotes(dialog.FileName);
				// A negative count from validation means the file is not restored; a positive
				// count means notes already exist, and the user is asked first unless that prompt
				// was turned off.
				if (existingNotesCount >= 0)
				{
					if ((existingNotesCount > 0)
					 && MViewerPrefs.Instance.GetBooleanValue("AskBeforeNotesBackup", true))
					{
						MessageViewModel message = new MessageViewModel();
						message.Title = UIAssets.GetString("ReplaceNotesTitle");
						message.Instruction = UIAssets.GetString("ReplaceNotesMessage");
						message.Description = String.Empty;
						message.CheckboxText = UIAssets.GetString("DoNotAsk");
						message.CheckboxValue = false;

						bool? result = ViewManager.Show(message);
						if (result == true)
						{
							MOFileRef.RestoreNotes(dialog.FileName);
							bool checkboxValue = message.CheckboxValue.Value;
							// Ticking the checkbox turns the confirmation off for later restores.
							MViewerPrefs.Instance.SetValue("AskBeforeNotesBackup", !checkboxValue);
						}
					}
					else
					{
						MOFileRef.RestoreNotes(dialog.FileName);
					}
				}
			}
		}

		/// <summary>
		/// Enable the recently viewed submenu only when there are recent items.
		/// </summary>
		/// <param name="sender">Menu sender</param>
		/// <param name="e">Routed event arguments</param>
		private void OnFileSubmenuOpened(Object sender, RoutedEventArgs e)
		{
			// The recently viewed store could be broken so we have to handle exceptions
			try
			{
				fRecentMenu.IsEnabled = (MRecentlyViewed.Instance.ItemsList.Count > 0);
			}
			catch (Exception)
			{
				fRecentMenu.IsEnabled = false;
			}
		}

		private void OnAccountSubmenuOpened(object sender, RoutedEventArgs e)
		{
			fShowMyAccount.Header = String.Format(UIAssets.GetString("MyAccountMenu"), LicenseService.Instance.Account);
		}

		/// <summary>
		/// Process a request to open the recently viewed submenu
		/// </summary>
		private void OnRecentSubmenuOpening(object sender, RoutedEventArgs e)
		{
			ViewManager.PopulateRecentMenu(e.Source as MenuItem);
			e.Handled = true;
		}

		/// <summary>
		/// Process a request to open the highlighters submenu.  We only do
		/// this on demand because the menu items have to refer to highlighters
		/// that might not exist until the notes database is loaded up.
		/// </summary>
		private void OnHighlightersSubmenuOpening(object sender, RoutedEventArgs e)
		{
			MenuItem m = e.Source as MenuItem;
			if (m == null)
			{
				e.Handled = true;
				return;
			}

			MNavTreeItem root = null;
			// The top-level Highlighters item has no Tag and is filled from the grouped markers;
			// nested items carry their tree node in Tag from an earlier pass.
			if (m.Tag == null)
			{
				// Populate the root item with the highlighter items
				root = MMarker.GetGroupedMarkers();
			}
			else
			{
				root = m.Tag as MNavTreeItem;
			}

			// Rebuilt on every opening so the check marks follow the current marker visibility.
			m.Items.Clear();

			int itemNumber = 1;
			foreach (MNavTreeItem item in root.Items)
			{
				MenuItem mi = new MenuItem();

				// Use number-prefix (alt-key access) for topmost items
				if (itemNumber < 10)
				{
					mi.Header = String.Format("_{0} {1}", itemNumber, item.Title);
				}
				else
				{
					mi.Header = item.Title;
				}
				mi.Tag = item;

				// Command and tag for marker items
				if (item.IsMarkerItem)
				{
					mi.IsCheckable = true;
					mi.IsChecked = item.Marker.Visible;
					mi.Command = new ToggleHighlighterCommand(item.Marker.ID);
				}
				else if (item.HasChildren)
				{
					// Otherwise add a placeholder-item for the submenu
					// When the user asks for the submenu, we'll re-struct the menu for real
					MenuItem phmi = new MenuItem();
					phmi.Header = "Placeholder";
					mi.Items.Add(phmi);
				}

				m.Items.Add(mi);

				itemNumber++;
			}

			e.Handled = true;
		}

		/// <summary>
		/// Command executor for Subscribe command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void SubscribeCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowSubscribeDialog(String.Empty);
		}

		/// <summary>
		/// Command executor for ShowPreferences command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ShowPreferencesCommandExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowPreferences();
		}

		/// <summary>
		/// Command executor for ShowActivityListcommand.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ShowActivityListExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowActivityList();
		}

		/// <summary>
		/// Command executor for ToggleFullScreenExecute command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ToggleFullScreenExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			FullScreen.Instance.Toggle(this);
		}

		/// <summary>
		/// Process a request to open the main window submenu
		/// </summary>
		private void OnWindowSubmenuOpened(object sender, RoutedEventArgs e)
		{
			MenuItem m = e.Source as MenuItem;
			ViewManager.PopulateWindowMenu(m);
			e.Handled = true;
		}

		/// <summary>
		/// Command executor for executor for ShowQuickLookup command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ShowQuickLookupExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowQuickLookup();
			e.Handled = true;
		}

		/// <summary>
		/// Process a hits against the Store Button in the Bookshelf UI
		/// </summary>
		private void OnStoreButtonClick(object sender, RoutedEventArgs e)
		{
			ViewManager.ShowStore();
		}

		/// <summary>
		/// Command executor for ShowMyAccount command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ShowMyAccountExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowMyAccount();
		}

		/// <summary>
		/// Command executor for ShowSendFeedback command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ShowSendFeedbackExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowSendFeedback();
		}

		/// <summary>
		/// Command executor for CheckforSoftwareUpdates command.
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void CheckForSoftwareUpdatesExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			App app = global::System.Windows.Application.Current as App;
			app.VersionCheck(false);
		}

		/// <summary>
		/// When the context menu goes visible, update the list of context items for the new user context.
		/// As you click one control then use the right mouse on another, the user context changes, but there
		/// is not enough time to update this menu.  Therefore, when the context menu is about to be shown,
		/// this routine is called.
		/// </summary>
		private void OnContextMenuVisible(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue == true)
			{
				BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
				if (viewModel != null)
					viewModel.Collections.RefreshContextItems();
			}
		}

		/// <summary>
		/// Command executor for trace control
		/// </summary>
		/// <param name="sender">Command sender</param>
		/// <param name="e">Executed command event</param>
		private void ShowTraceExecute(Object sender, ExecutedRoutedEventArgs e)
		{
		}

		/// <summary>
		/// Ask for the debug dialog be shown
		/// </summary>
		private void ShowDebugOptionsExecute(Object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowDebugDialog();
		}
		#endregion Command Handlers
		#region AppWindow overrides

		/// <summary>
		/// Can this window shut down the app?
		/// </summary>
		public override bool IsMainWindow
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Once intialized...
		/// </summary>
		/// <param name="e">Event args</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Start watching for full screen mode changed
			FullScreen.Instance.StartMonitor(this);

			// Focus on the collections window initially
			fCollections.Focus();
		}

		/// <summary>
		/// While closing, shut out full screen watcher
		/// </summary>
		/// <param name="e">Cancel event args</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// If we're not cancelling...
			if (!e.Cancel)
			{
				// Stop watching for full screen mode changed
				FullScreen.Instance.StopMonitor(this);
			}
		}

		/// <summary>
		/// Actual cleanup when this window is destroyed
		/// </summary>
		/// <param name="e">Unused event args</param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Forcibly detach circular view-model links
			if (fSearch != null)
			{
				fSearch.Suggestions = null;
			}
			DataContext = null;

			// Encourage immediate garbage collection
			GC.Collect();
		}

		/// <summary>
		/// When activated
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
		}
		#endregion AppWindow overrides
		#region IPersistState event handlers

		/// <summary>
		/// Save window state
		/// </summary>
		private void OnSaveState(object sender, EventArgs ea)
		{
			int i = (int)fCollectionsColumn.Width.Value;
			// A zero width is not saved, so a collapsed column does not come back collapsed on the
			// next start.
			if (i > 0)
				fStateInfo.SetValue("Split1", i);

			SaveCategory();

			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				fStateInfo.SetValue("ShowDetails", viewModel.AssetDetails.IsVisible);
				fStateInfo.SetValue("AssetDetailsSplit", (int)viewModel.AssetDetails.SavedDetailWidth);
			}
		}

		/// <summary>
		/// Restore window state
		/// </summary>
		private void OnLoadState(object sender, EventArgs ea)
		{
			// The view model is created here, on state load, rather than in the constructor, so
			// DataContext stays null until PersistState raises LoadStateEvent.
			DataContext = new BookshelfViewModel();

			// Hooked up after the DataContext is in place so the selection made by RestoreCategory
			// below reaches OnCollectionItemChanged with a view model present.
			fCollections.SelectedItemChanged += OnCollectionItemChanged;

			// The column width from the XAML is the default when no split has been saved.
			GridLength gl = new GridLength(fStateInfo.GetIntValue("Split1", (int)fCollectionsColumn.Width.Value));
			fCollectionsColumn.Width = gl;

			RestoreCategory();

			BookshelfViewModel viewModel = DataContext as BookshelfViewModel;
			if (viewModel != null)
			{
				viewModel.AssetDetails.SavedDetailWidth = fStateInfo.GetIntValue("AssetDetailsSplit", 200);
				bool showDetails = fStateInfo.GetBooleanValue("ShowDetails", true);
				viewModel.AssetDetails.IsVisible = showDetails;
				if (showDetails)
					viewModel.AssetDetails.DetailWidth = new GridLength(viewModel.AssetDetails.SavedDetailWidth);
			}
		}

		#endregion IPersistState event handlers
	}
}
