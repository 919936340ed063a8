/*
 * Backs the general page of the preferences dialog. Load copies stored preference values into
 * bindable properties and classifies the stored content folder as shared, user or custom. Save
 * writes them back and adjusts the asset manager's search paths. The download-location options are
 * built lazily on the first read of DownloadLocations, and each option's PropertyChanged feeds
 * OnContentLocationChanged, which updates fContentLocation, the shown path and the custom flag,
 * opening a folder browser for the custom choice. fContentLocation and fContentLocationPath are
 * the state that Save later reads to decide what to persist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class GeneralPreferencesViewModel : PreferencePageViewModel
	{
		public GeneralPreferencesViewModel() : base()
		{
			Image = ImageResource.Instance.General32;
			Label = UIAssets.GetString("General");

			// Seeded from the live view setting rather than from preferences, so that Save can
			// compare against it and apply only a real change.
			SoftwareRendering = ViewManager.SoftwareRendering;
		}

		#region Public Properties

		public String DownloadLocation
		{
			get { return fContentLocationPath; }
			private set
			{
				if (value != null)
				{
					if (!value.Equals(fContentLocationPath))
					{
						fContentLocationPath = value;
						NotifyPropertyChanged(sfDownloadLocationChangedEventArgs);
					}
				}
			}
		}

		public bool IsCustomDownloadLocation
		{
			get { return fIsCustomDownloadLocation; }
			set
			{
				if (value != fIsCustomDownloadLocation)
				{
					fIsCustomDownloadLocation = value;
					NotifyPropertyChanged(sfIsCustomDownloadLocationChangedEventArgs);
				}
			}
		}

		public bool AutoBookmark
		{
			get;
			set;
		}

		public bool ShowCaret
		{
			get;
			set;
		}

		public bool IncludeBibliographicInfo
		{
			get;
			set;
		}

		public bool DownloadNotifications
		{
			get;
			set;
		}

		public bool LogEvents
		{
			get;
			set;
		}

		public bool SoftwareRendering
		{
			get;
			set;
		}

		public bool PreferVBKLinkFormat
		{
			get;
			set;
		}

		public bool ShowSearchSuggestions
		{
			get;
			set;
		}

		public bool CanSetSoftwareRendering { get { return ViewManager.CanSetSoftwareRendering; } }

		public RelayCommand ChangeDownloadLocationCommand
		{
			get
			{
				if (fChangeDownloadLocationCommand == null)
				{
					// The command only replaces the path with a browsed folder; it does not change
					// which location option is selected.
					fChangeDownloadLocationCommand = new RelayCommand(param => this.ChangeDownloadLocation());
				}
				return fChangeDownloadLocationCommand;
			}
		}
		#endregion

		#region DownloadLocations

		public ReadOnlyCollection<OptionViewModel<ContentLocation>> DownloadLocations
		{
			get
			{
				if (fDownloadLocations == null)
				{
					// Built on first read, so the option marked selected is whichever matches
					// fContentLocation at that moment, normally the value Load set.
					CreateDownloadLocations();
				}

				return fDownloadLocations;
			}
		}

		void CreateDownloadLocations()
		{
			List<OptionViewModel<ContentLocation>> downloadLocations = new List<OptionViewModel<ContentLocation>>();
			downloadLocations.Add(new OptionViewModel<ContentLocation>(UIAssets.GetString("ContentLocationSharedBooks"), ContentLocation.SharedBooks));
			downloadLocations.Add(new OptionViewModel<ContentLocation>(UIAssets.GetString("ContentLocationMyBooks"), ContentLocation.MyBooks));
			downloadLocations.Add(new OptionViewModel<ContentLocation>(UIAssets.GetString("ContentLocationCustom"), ContentLocation.Custom));

			foreach (OptionViewModel<ContentLocation> location in downloadLocations)
			{
				// The selection is marked before the handler is attached, so this initial
				// selection does not trigger OnContentLocationChanged.
				if (location.GetValue() == fContentLocation)
				{
					location.IsSelected = true;
				}
				location.PropertyChanged += OnContentLocationChanged;
			}

			// The options are ordered by OptionViewModel's own comparison, so the displayed order
			// need not match the order they were added.
			downloadLocations.Sort();

			fDownloadLocations = new ReadOnlyCollection<OptionViewModel<ContentLocation>>(downloadLocations);
		}

		void OnContentLocationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OptionViewModel<ContentLocation> vm = sender as OptionViewModel<ContentLocation>;
			// Every property change of an option arrives here, so deselections and re-selecting
			// the current location are ignored.
			if (vm.IsSelected && vm.GetValue() != fContentLocation)
			{
				fOldContentLocation = fContentLocation;
				fContentLocation = vm.GetValue();
				switch (fContentLocation)
				{
					case ContentLocation.SharedBooks:
						IsCustomDownloadLocation = false;
						DownloadLocation = MOFileRef.SharedBooksFolder;
						break;
					case ContentLocation.MyBooks:
						IsCustomDownloadLocation = false;
						DownloadLocation = MOFileRef.UserBooksFolder;
						break;
					case ContentLocation.Custom:
						IsCustomDownloadLocation = true;
						// If the folder browser is cancelled, the location stays Custom while
						// DownloadLocation keeps the previous path.
						ChangeDownloadLocation();
						break;
				}
			}
		}

		void ChangeDownloadLocation()
		{
			FolderBrowserViewModel folderBrowser = new FolderBrowserViewModel();
			bool? result = ViewManager.ShowFolderBrowser(folderBrowser);
			// ShowFolderBrowser returns a nullable result, and only an explicit true accepts the
			// folder; false or null leave the path unchanged.
			if (result == true)
			{
				DownloadLocation = folderBrowser.SelectedPath;
			}
		}

		#endregion

		protected override void Load()
		{
			base.Load();
			AutoBookmark                = fPrefs.AutoBookmark;
			ShowCaret                   = fPrefs.ShowCaret;
			IncludeBibliographicInfo    = fPrefs.IncludeBibliographicInfo;
			DownloadNotifications       = fPrefs.DownloadNotifications;
			LogEvents                   = fPrefs.Logging;
			PreferVBKLinkFormat         = fPrefs.PreferVBKLinkFormat;
			ShowSearchSuggestions       = fPrefs.ShowSearchSuggestions;

			// String.Equals is an exact ordinal comparison, so the same folder written with
			// different casing or a trailing separator is classified as Custom.
			if (fPrefs.DefaultContentFolderPath.Equals(MOFileRef.SharedBooksFolder))
			{
				fContentLocation = ContentLocation.SharedBooks;
				IsCustomDownloadLocation = false;
			}
			else if (fPrefs.DefaultContentFolderPath.Equals(MOFileRef.UserBooksFolder))
			{
				fContentLocation = ContentLocation.MyBooks;
				IsCustomDownloadLocation = false;
			}
			else
			{
				fContentLocation = ContentLocation.Custom;
				IsCustomDownloadLocation = true;
			}
			// The field is written directly, raising no change notification, and it is filled from
			// DefaultLibraryFolder rather than the stored content path.
			fContentLocationPath = MOFileRef.DefaultLibraryFolder;
		}

		public override void Save()
		{
			base.Save();

			fPrefs.AutoBookmark                 = AutoBookmark;
			fPrefs.ShowCaret                    = ShowCaret;
			fPrefs.IncludeBibliographicInfo     = IncludeBibliographicInfo;
			fPrefs.DownloadNotifications        = DownloadNotifications;
			fPrefs.Logging                      = LogEvents;
			fPrefs.PreferVBKLinkFormat          = PreferVBKLinkFormat;
			fPrefs.ShowSearchSuggestions        = ShowSearchSuggestions;

			// The previous folder is kept so it can be dropped from the search paths once the new
			// one is stored.
			String surfLocation = fPrefs.DefaultContentFolderPath;

			fPrefs.DefaultContentFolderPath = fContentLocationPath;
			if (fContentLocation == ContentLocation.Custom)
			{
				MAssetManager.Instance.AddSearchPath(fContentLocationPath);
			}
			// The old folder is removed only if it changed and is not a built-in folder: custom
			// D:\Books changed to MyBooks removes D:\Books, while MyBooks changed to SharedBooks
			// removes nothing.
			if (!surfLocation.Equals(fPrefs.DefaultContentFolderPath) &&
				!surfLocation.Equals(MOFileRef.SharedBooksFolder) &&
				!surfLocation.Equals(MOFileRef.UserBooksFolder))
			{
				MAssetManager.Instance.RemoveSearchPath(surfLocation);
			}

			String writablePath = fPrefs.WritableContentFolderPath;
			// If the preferences report a different writable folder, a MyBooks or Custom choice is
			// reverted to that folder, its search path is removed and a warning is shown; a
			// SharedBooks choice is kept as is.
			if (!fPrefs.DefaultContentFolderPath.Equals(writablePath))
			{
				if (fContentLocation != ContentLocation.SharedBooks)
				{
					fPrefs.DefaultContentFolderPath = writablePath;
					MAssetManager.Instance.RemoveSearchPath(fContentLocationPath);

					MessageViewModel warningMessage = new MessageViewModel();
					warningMessage.Title = UIAssets.GetString("ContentPathErrorTitle");
					warningMessage.CancelText = String.Empty;
					warningMessage.Instruction = UIAssets.GetString("ContentPathErrorLine1");
					if (fContentLocation == ContentLocation.Custom)
					{
						warningMessage.Description = UIAssets.GetString("ContentPathCustomErrorLine2");
					}
					else
					{
						warningMessage.Description = UIAssets.GetString("ContentPathErrorLine2");
					}
					ViewManager.Show(warningMessage);
				}
			}

			// The live view setting is touched only when the user actually changed it on this
			// page.
			if (SoftwareRendering != ViewManager.SoftwareRendering)
			{
				fPrefs.SoftwareRendering = SoftwareRendering;
				ViewManager.SoftwareRendering = SoftwareRendering;
			}
		}

		#region Data
		ReadOnlyCollection<OptionViewModel<ContentLocation>> fDownloadLocations;
		RelayCommand fChangeDownloadLocationCommand;

		/// <summary>
		/// The selected location option; together with fContentLocationPath it decides what Save
		/// stores.
		/// </summary>
		private ContentLocation fContentLocation;
		private ContentLocation fOldContentLocation;
		private String fContentLocationPath;
		private bool fIsCustomDownloadLocation;

		/// <summary>
		/// Cached once per type and shared by all instances, so notifications do not allocate new
		/// argument objects.
		/// </summary>
		private static readonly System.ComponentModel.PropertyChangedEventArgs sfDownloadLocationChangedEventArgs = ObservableHelper.CreateArgs<GeneralPreferencesViewModel>(x => x.DownloadLocation);
		private static readonly System.ComponentModel.PropertyChangedEventArgs sfIsCustomDownloadLocationChangedEventArgs = ObservableHelper.CreateArgs<GeneralPreferencesViewModel>(x => x.IsCustomDownloadLocation);

		#endregion
	}
}
