/*
 * Backs a panel that checks a selected optical drive or removable disk for files to copy locally,
 * and then runs that copy. SetCategory records the source folder, and LoadData starts a
 * FetchLibraryCopyData task. That task's success handler fills Message and Summary, and it offers
 * the copy command only when there is room and work to do. CopyExecute hands the copy list to the
 * shared CopyFileController, whose progress and end events feed UpdateCopyStatus. Media removal,
 * default folder changes and the cancel command go through Cancel and Reset, which return the
 * panel to idle and set bReload.
 */
using System;
using System.Collections;
using System.ComponentModel;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Task;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using System.Windows.Input;

namespace JalreRio.Bookshelf.ViewModel
{
	class CopyInfoViewModel : ViewModelBase
	{
		private FetchLibraryCopyData fFetchData;
		private String fSrcLibraryFolder;
		private RelayCommand fCancelCommand;
		private RelayCommand fCopyCommand;
		/// <summary>
		/// When true, SetCategory reloads even if the folder is unchanged. Reset sets it, and
		/// LoadData clears it once a fetch starts.
		/// </summary>
		private bool bReload;

		public CopyInfoViewModel()
		{
			// Both device events go to the same handler, which acts only when the removed drive is
			// a prefix of the current source folder.
			DeviceEvents.MediaRemoved += EventHandlerUtils.MakeWeak<DeviceEventArgs>(OnMediaRemoved, (eh) => DeviceEvents.MediaRemoved -= eh);
			DeviceEvents.RemovableDiskRemoved += EventHandlerUtils.MakeWeak<DeviceEventArgs>(OnMediaRemoved, (eh) => DeviceEvents.RemovableDiskRemoved -= eh);
			PreferencesObserver.Instance.DefaultContentFolderChanged += EventHandlerUtils.MakeWeak<EventArgs>(OnDefaultFolderChanged, eh => PreferencesObserver.Instance.DefaultContentFolderChanged -= eh);

			CopyFileController.Instance.CopyFileProgress += EventHandlerUtils.MakeWeak<CopyFileProgressEventArgs>(OnCopyFileProgress, (eh) => CopyFileController.Instance.CopyFileProgress -= eh);
			CopyFileController.Instance.CopyFileEnded += EventHandlerUtils.MakeWeak<CopyFileEventArgs>(OnCopyFileDone, (eh) => CopyFileController.Instance.CopyFileEnded -= eh);

			// Only the cancel command has a can-execute check. The copy command is exposed through
			// ActionCommand only after a successful check.
			fCancelCommand = new RelayCommand((param) => CancelExecute(), (param) => CanCancel());
			fCopyCommand = new RelayCommand((param) => CopyExecute());
			// Reset must run after both commands exist because it assigns fCancelCommand to
			// ActionCommand. fSrcLibraryFolder is still empty here, so LoadData does nothing until
			// SetCategory supplies a folder.
			Reset();

			bReload = true;
			fSrcLibraryFolder = String.Empty;
		}

		private String fVolumeLabel;

		public String VolumeLabel
		{
			get { return fVolumeLabel; }

			private set
			{
				fVolumeLabel = value;
				NotifyPropertyChanged(VolumeLabelChangedEventArgs);
			}
		}

		private String fMessage;

		public String Message
		{
			get { return fMessage; }

			private set
			{
				fMessage = value;
				NotifyPropertyChanged(MessageChangedEventArgs);
			}
		}

		private String fSummary;

		public String Summary
		{
			get { return fSummary; }

			private set
			{
				fSummary = value;
				NotifyPropertyChanged(SummaryChangedEventArgs);
			}
		}

		private RelayCommand fActionCommand;

		public ICommand ActionCommand
		{
			get { return this.fActionCommand; }

			private set 
			{
				// The cast stores null for any ICommand that is not a RelayCommand, and HasAction
				// then reports no action. HasAction is notified too because it is derived from
				// this field.
				this.fActionCommand = value as RelayCommand;
				NotifyPropertyChanged(ActionCommandChangedEventArgs);
				NotifyPropertyChanged(HasActionChangedEventArgs);
			}
		}

		public Boolean HasAction
		{
			get { return (this.fActionCommand != null); }
		}

		private String fActionText;
		
		public String ActionText
		{
			get { return fActionText; }
			
			private set
			{
				fActionText = value;
				NotifyPropertyChanged(ActionTextChangedEventArgs);
			}
		}

		private Boolean fIsBusy;		
		public Boolean IsBusy
		{
			get
			{
				return (fIsBusy);
			}

			private set
			{
				// The flag and progress setters notify only on a real change, while the string
				// setters notify on every assignment.
				if (value != fIsBusy)
				{
					fIsBusy = value;
					NotifyPropertyChanged(IsBusyChangedEventArgs);
				}
			}
		}

		private Boolean fProgressIndeterminate;

		public Boolean ProgressIndeterminate
		{
			get
			{
				return (fProgressIndeterminate);
			}

			private set
			{
				if (value != fProgressIndeterminate)
				{
					fProgressIndeterminate = value;
					NotifyPropertyChanged(ProgressIndeterminateChangedEventArgs);
				}
			}
		}

		private float fProgress;

		public float ProgressValue
		{
			get
			{
				return fProgress;
			}

			private set
			{
				if (value != fProgress)
				{
					fProgress = value;
					NotifyPropertyChanged(ProgressValueChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Returns false without touching state unless exactly one item is selected and it is an
		/// MNavTreeItem in the optical drive or removable disk category. A reload happens only when
		/// the folder differs or bReload is set.
		/// </summary>
		public Boolean SetCategory(ArrayList categories)
		{
			try
			{
				if (categories == null || categories.Count != 1)
				{
					return false;
				}

				MNavTreeItem mnti = categories[0] as MNavTreeItem;
				if (mnti == null || (!mnti.IsOpticalDriveCategory && !mnti.IsRemovableDiskCategory))
				{
					return false;
				}

				if (!mnti.FolderPath.Equals(fSrcLibraryFolder) || bReload)
				{
					fSrcLibraryFolder = mnti.FolderPath;
					this.VolumeLabel = mnti.Title;
					LoadData();
				}
			}
			catch (Exception)
			{
				// The error text names the folder that failed. Clearing the folder and label
				// afterwards makes the next call with the same folder load again.
				Message = String.Format(UIAssets.GetString("LoadDiscError"), Brand.Instance.BrandName, fSrcLibraryFolder);
				fSrcLibraryFolder = String.Empty;
				VolumeLabel = String.Empty;
				return false;
			}
			return true;
		}

		void OnDefaultFolderChanged(Object sender, System.EventArgs e)
		{
			Cancel();
			LoadData();
		}


		void OnMediaRemoved(Object sender, DeviceEventArgs dea)
		{
			if (fSrcLibraryFolder.StartsWith(dea.Drive))
			{
				// Cancel stops only the fetch and resets the panel; it does not touch
				// CopyFileController.
				Cancel();
			}
		}


		void OnLibraryDataAvailiable(Object sender, EventArgs e)
		{
			// A success event that arrives after the fetch was dropped is ignored.
			if (fFetchData == null)
			{
				return;
			}

			Message = fFetchData.LibraryInfoText;
			Summary = fFetchData.LocalDiskText;
			this.IsBusy = false;
			ProgressIndeterminate = false;

			// Free space must strictly exceed the total size. For example, 500 bytes free against
			// 500 needed falls to the else branch, which shows CopyStatus3 and offers no action.
			if (fFetchData.FreeBytesAvailiable > fFetchData.TotalFileSize && fFetchData.CopyList.Count > 0)
			{
				ActionText = UIAssets.GetString("InstallContent");
				ActionCommand = fCopyCommand;
			}
			else
			{
				ActionCommand = null;
				Message = UIAssets.GetString("CopyStatus3");
				Summary = String.Empty;
			}
		}

		void OnCopyFileProgress(Object sender, CopyFileProgressEventArgs cfpea)
		{
			// When Max is not positive, the current file is counted as zero progress.
			if (cfpea.Max > 0)
			{
				UpdateCopyStatus(cfpea.Progress);
			}
			else
			{
				UpdateCopyStatus(0.0f);
			}
		}

		void OnCopyFileDone(Object sender, CopyFileEventArgs cfea)
		{
			UpdateCopyStatus(0.0f);
		}

		/// <summary>
		/// Does nothing without a source folder. Any previous fetch is detached and cancelled
		/// first, so its success event cannot overwrite the new results. The panel shows an
		/// indeterminate busy state until OnLibraryDataAvailiable runs.
		/// </summary>
		void LoadData()
		{
			if (fSrcLibraryFolder.Equals(String.Empty))
			{
				return;
			}

			bReload = false;
			if (fFetchData != null)
			{
				fFetchData.AsyncTaskSuccess -= OnLibraryDataAvailiable;
				if (fFetchData.Busy)
				{
					fFetchData.CancelAsyncTask();
				}
				fFetchData = null;
			}
			Message = UIAssets.GetString("CheckingFiles");
			ProgressIndeterminate = true;
			IsBusy = true;

			fFetchData = new FetchLibraryCopyData(fSrcLibraryFolder);
			fFetchData.AsyncTaskSuccess += OnLibraryDataAvailiable;
			fFetchData.Start();
		}

		void Cancel()
		{
			// A running fetch is unsubscribed and cancelled, while a finished one is simply
			// dropped. Both paths end in Reset.
			if (fFetchData != null && fFetchData.Busy)
			{
				fFetchData.AsyncTaskSuccess -= OnLibraryDataAvailiable;
				fFetchData.CancelAsyncTask();
				fFetchData = null;
			}
			else if (fFetchData != null)
			{
				fFetchData = null;
			}
			Reset();
		}

		/// <summary>
		/// Leaves the cancel command as the action and sets bReload, so the next SetCategory
		/// reloads even the same folder.
		/// </summary>
		void Reset()
		{
			Message = String.Empty;
			Summary = String.Empty;
			IsBusy = false;
			ProgressIndeterminate = false;
			ActionText = UIAssets.GetString("Cancel");
			ActionCommand = fCancelCommand;
			bReload = true;
		}

		/// <summary>
		/// Overall progress is the number of finished files plus the current file's share, divided
		/// by the file count. For example, with 4 files, 2 remaining and inProgress 0.5, the result
		/// is (4 - 2 + 0.5) / 4 = 0.625. Progress is left as is when nothing remains, and that case
		/// also clears busy and removes the action.
		/// </summary>
		void UpdateCopyStatus(float inProgress)
		{
			int nRemaining = CopyFileController.Instance.Remaining;
			int nMax = CopyFileController.Instance.Count;

			if (nMax > 0 && nRemaining > 0)
			{
				float nCopied = nMax - nRemaining + inProgress;
				float nPercent = nCopied / nMax;
				ProgressValue = nPercent;
			}
			if (nRemaining == 1)
			{
				Message = UIAssets.GetString("CopyStatus1");
			}
			else if (nRemaining > 0)
			{
				Message = String.Format(UIAssets.GetString("CopyStatus2"), nRemaining);
			}
			else
			{
				Message = UIAssets.GetString("CopyStatus3");
			}
			if (nRemaining == 0)
			{
				this.IsBusy = false;
				ActionCommand = null;
				Summary = String.Empty;
			}
		}

		/// <summary>
		/// While a fetch is running, only the fetch is cancelled. Otherwise all copies are
		/// cancelled, and the check restarts on the same folder.
		/// </summary>
		void CancelExecute()
		{
			if (fFetchData != null && fFetchData.Busy)
			{
				Cancel();
			}
			else
			{
				CopyFileController.Instance.CancelAll();
				Reset();
				LoadData();
			}
		}

		/// <summary>
		/// Does nothing before a fetch exists. Otherwise it switches to determinate progress
		/// starting at 0 and makes the action a cancel again.
		/// </summary>
		void CopyExecute()
		{
			if (fFetchData != null)
			{
				ProgressIndeterminate = false;
				ProgressValue = 0.0f;
				IsBusy = true;
				CopyFileController.Instance.CopyFiles(fFetchData.CopyList);
				Message = UIAssets.GetString("InstallingFiles");
				ActionText = UIAssets.GetString("Cancel");
				ActionCommand = fCancelCommand;
			}
		}

		/// <summary>
		/// Returns true while a fetch is running or while the copy controller reports busy.
		/// </summary>
		Boolean CanCancel()
		{
			Boolean bEnabled = false;
			if (fFetchData != null && fFetchData.Busy)
			{
				bEnabled = true;
			}
			if (CopyFileController.Instance.Busy)
			{
				bEnabled = true;
			}
			return bEnabled;
		}

		/// <summary>
		/// Each argument object is built once for the type and reused for every notification of
		/// that property.
		/// </summary>
		static PropertyChangedEventArgs VolumeLabelChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.VolumeLabel);
		static PropertyChangedEventArgs MessageChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.Message);
		static PropertyChangedEventArgs SummaryChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.Summary);
		static PropertyChangedEventArgs ActionCommandChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.ActionCommand);
		static PropertyChangedEventArgs HasActionChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.HasAction); 
		static PropertyChangedEventArgs ActionTextChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.ActionText);
		static PropertyChangedEventArgs IsBusyChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.IsBusy);
		static PropertyChangedEventArgs ProgressIndeterminateChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.ProgressIndeterminate);
		static PropertyChangedEventArgs ProgressValueChangedEventArgs = ObservableHelper.CreateArgs<CopyInfoViewModel>(x => x.ProgressValue);

		/// <summary>
		/// A running fetch is detached and then waited on for up to AsyncTask.TIMEOUT, so a late
		/// result cannot update a closed view.
		/// </summary>
		protected override void OnViewClosed()
		{
			if (fFetchData != null && fFetchData.Busy)
			{
				fFetchData.AsyncTaskSuccess -= OnLibraryDataAvailiable;
				try
				{
					fFetchData.EndTask(AsyncTask.TIMEOUT);
				}
				catch(Exception)
				{
					// We're closing the view. Don't bother to handle the exception.
				}
			}
		}
	}
}
