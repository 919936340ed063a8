/*
 * Drives one license update run and reflects it in bindable properties for a progress dialog.
 * GetLicense creates an MLicenseUpdate, subscribes the handlers below and starts it. Those
 * handlers turn its Started, Progress, Error, Canceled and Finished events into title, message,
 * progress and busy state, and raise this class's own events so the view can react. The error,
 * cancel and finish paths each unsubscribe and dispose the update through CleanupLicenseUpdate,
 * leaving fLicenseUpdate null so a new run can begin. The Cancel command either cancels a running
 * update or, when idle, asks the view to dismiss.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// A view model for a license update process that has progress steps, and can be cancelled.
	/// </summary>
	public class UpdateLicenseViewModel
		: ViewModelBase
	{
		public UpdateLicenseViewModel ( )
		{
		}

		#region Events

		public event EventHandler<EventArgs> LicenseUpdateStarted;
		/// <summary>
		/// The accessors are synchronized so that handlers added or removed from several threads
		/// are not lost. The private backing events are what the handlers below actually raise.
		/// </summary>
		public event EventHandler<EventArgs> LicenseUpdateFinished
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fLicenseUpdateSuccessfulHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { fLicenseUpdateSuccessfulHandler -= value; }
		}
		public event EventHandler<EventArgs> LicenseUpdateDone
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { LicenseUpdateDoneHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { LicenseUpdateDoneHandler -= value; }
		}
		public event EventHandler<EventArgs> LicenseUpdateDismiss
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { LicenseUpdateDismissHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { LicenseUpdateDismissHandler -= value; }
		}

		#endregion

		#region Command Properties

		private ICommand fCancelCommand;
		public ICommand CancelCommand
		{
			get
			{
				if (fCancelCommand == null)
				{
					fCancelCommand = new RelayCommand( param => Cancel() );
				}
				return fCancelCommand;
			}
		}

		#endregion

		#region License Update Methods

		/// <summary>
		/// Cancels a silent update if the user clicks Cancel, or dismisses the dialog if no update is 
		/// taking place and it's called.
		/// </summary>
		private void Cancel ( )
		{
			// While busy, this cancels the update, and its Canceled handler does the cleanup
			// later. When idle, it only raises LicenseUpdateDismiss, so the same button cancels
			// during a run and closes the dialog afterwards.
			if (fLicenseUpdate != null && IsBusy)
			{
				fLicenseUpdate.Cancel();
			}
			else if (LicenseUpdateDismissHandler != null)
			{
				LicenseUpdateDismissHandler ( this, EventArgs.Empty );
			}
		}
		#endregion

		#region View Model Properties

		//used to disable buttons
		private bool fIsBusy = false;
		public bool IsBusy {
			get { return fIsBusy; }
			private set { //only an update engine class (this) can set this value
								  if (value != fIsBusy) {
									  fIsBusy = value;
									  OnPropertyChanged ( "IsBusy" );
								  }
							  }
		}

		//used to set indeterminate progress
		private bool fProgressIndeterminate;
		public bool ProgressIndeterminate
		{
			get
			{
				return fProgressIndeterminate;
			}
			private set
			{
				if (value != fProgressIndeterminate)
				{
					fProgressIndeterminate = value;
					OnPropertyChanged ( "ProgressIndeterminate" );
				}
			}
		}

		private float fProgress = 0;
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
					OnPropertyChanged ( "ProgressValue" );
				}
			}
		}

		private string fTitle;
		public string Title
		{
			get
			{
				return fTitle;
			}
			private set
			{
				if (( value != null ) && ( !value.Equals ( fTitle ) ))
				{
					fTitle = value;
					OnPropertyChanged ( "Title" );
				}
			}
		}

		private string fMessage;
		public string Message
		{
			get
			{
				return fMessage;
			}
			private set
			{
				// Null is ignored, so a progress event with a null message keeps the previous text
				// rather than clearing it.
				if (( value != null ) && ( !value.Equals ( fMessage ) ))
				{
					fMessage = value;
					OnPropertyChanged ( "Message" );
				}
			}
		}

		private string fCancelText;
		public string CancelText
		{
			get
			{
				return fCancelText;
			}
			private set
			{
				if (( value != null ) && ( !value.Equals ( fCancelText ) ))
				{
					fCancelText = value;
					OnPropertyChanged ( "CancelText" );
				}
			}
		}
		#endregion

		#region License Update Event Handlers

		private void OnLicenseUpdateStarted ( object sender, EventArgs e )
		{
			ProgressIndeterminate = true;
			if (LicenseUpdateStarted != null)
			{
				LicenseUpdateStarted ( this, EventArgs.Empty );
			}
		}

		private void OnLicenseUpdateProgress ( LicenseUpdateProgressEventArgs pea )
		{
			Message = pea.Message;
			// A fraction from 0 to 1 is shown only when a positive maximum and a non-negative
			// position are reported; for example, Pos 3 and Max 12 give 0.25. A Max of 0 would
			// divide by zero, so that case falls back to indeterminate.
			if (( pea.Max > 0 ) && ( pea.Pos >= 0 ))
			{
				ProgressIndeterminate = false;
				ProgressValue = ( ( float ) pea.Pos ) / pea.Max;
			}
			else
			{
				ProgressIndeterminate = true;
			}
		}

		private void OnLicenseUpdateError ( LicenseUpdateErrorEventArgs eea )
		{
			// The finally block unsubscribes and disposes the update even if a LicenseUpdateDone
			// listener throws.
			try
			{
				ProgressIndeterminate = true;
				Title = UIAssets.GetString ( "NetworkErrorCaption" );
				Message = eea.Message;
				CancelText = UIAssets.GetString ( "OK" );
				IsBusy = false;
				System.Diagnostics.Trace.WriteLineIf ( Constants.TSwitch.TraceError, eea.Message, Constants.Exceptions );
				if (LicenseUpdateDoneHandler != null)
				{
					LicenseUpdateDoneHandler ( this, EventArgs.Empty );
				}
			}
			finally
			{
				// release
				CleanupLicenseUpdate ( );
			}
		}

		private void OnLicenseUpdateCanceled ( object sender, EventArgs e )
		{
			try
			{
				ProgressIndeterminate = true;
				Message = UIAssets.GetString ( "LicenseDownloadAborted" );
				IsBusy = false;
				if (LicenseUpdateDoneHandler != null)
				{
					LicenseUpdateDoneHandler ( this, EventArgs.Empty );
				}
			}
			finally
			{
				// release
				CleanupLicenseUpdate ( );
			}
		}

		private void OnLicenseUpdateFinished ( object sender, EventArgs e )
		{
			IsBusy = false;
			try
			{
				// LicenseService is reset before any listener runs. ShowDownloadPromptIfNeeded
				// must stay inside the try, before CleanupLicenseUpdate sets fLicenseUpdate to
				// null, because it reads NewAssetCount from that object.
				Message = UIAssets.GetString ( "LicenseDownloadSuccess" );
				LicenseService.Instance.Reset ( );
				if (fLicenseUpdateSuccessfulHandler != null)
				{
					fLicenseUpdateSuccessfulHandler ( this, EventArgs.Empty );
				}

				if (LicenseUpdateDoneHandler != null)
				{
					LicenseUpdateDoneHandler ( this, EventArgs.Empty );
				}

				ShowDownloadPromptIfNeeded ( );
			}
			finally
			{
				// release
				CleanupLicenseUpdate ( );
			}

			// This check runs after cleanup, when fLicenseUpdate is null and IsBusy is false.
			// Accepting the dialog can therefore start a fresh run through GetLicense, which is
			// skipped while busy.
			if (MAssetManager.Instance.MachineValidForLicense)
			{
				(Application.Current as App).VersionCheck ( true );
			}
			else
			{
				var message = new MessageViewModel ( );
				message.Title = Brand.Instance.BrandName;
				message.AcceptText = UIAssets.GetString ( "UpdateLicense" );
				message.CancelText = UIAssets.GetString ( "Cancel" );
				message.Instruction = string.Format ( UIAssets.GetString ( "LicenseNotRegistered" ), Brand.Instance.BrandName );
				message.Image = ImageResource.Instance.SystemIconsWarning;
				message.ImageAltText = UIAssets.GetString ( "WarningIcon" );
				var dialogResult = ViewManager.Show ( message );
				if (dialogResult == true)
				{
					GetLicense ( );
				}
			}
		}

		#endregion

		#region Extra Methods

		/// <summary>
		/// Starts a license update if none is running
		/// </summary>
		public void GetLicense ( )
		{
			// The IsBusy guard turns repeat calls during a run into no-ops. The flag stays set
			// until the error, cancel or finish handler clears it.
			if (!IsBusy)
			{
				IsBusy = true;
				Title = UIAssets.GetString ( "UpdateBookListTitle" );
				Message = string.Empty;
				CancelText = UIAssets.GetString ( "Cancel" );

				// The handlers are attached before Start, so events raised once the run begins
				// reach them.
				fLicenseUpdate = new MLicenseUpdate ( LicenseService.Instance.Credentials );
				fLicenseUpdate.Started += OnLicenseUpdateStarted;
				fLicenseUpdate.Progress += OnLicenseUpdateProgress;
				fLicenseUpdate.Error += OnLicenseUpdateError;
				fLicenseUpdate.Finished += OnLicenseUpdateFinished;
				fLicenseUpdate.Canceled += OnLicenseUpdateCanceled;
				// NeedFullMetadataImport is read only here, so it must be set before GetLicense is
				// called.
				fLicenseUpdate.SetFullMetadataImport ( NeedFullMetadataImport );

				fLicenseUpdate.Start ( DORREZOServices.LocationsHREF, DORREZOServices.MetadataBaseHREF );
			}
		}

		private void ShowDownloadPromptIfNeeded ( )
		{
			int newTitlesCount = fLicenseUpdate.NewAssetCount;
			if (newTitlesCount > 0)
			{
				var message = new MessageViewModel ( );
				// A single new title uses the singular strings. Larger counts go into the plural
				// formats, so 3 new titles produce a title and instruction formatted with 3.
				if ( newTitlesCount == 1)
				{
					message.Title = UIAssets.GetString ( "LicenseUpdateDownloadPromptTitle1" );
					message.Instruction = UIAssets.GetString ( "LicenseUpdateDownloadPromptMessage1" );
				}
				else
				{
					message.Title = string.Format ( UIAssets.GetString ( "LicenseUpdateDownloadPromptTitle2" ), newTitlesCount );
					message.Instruction = string.Format ( UIAssets.GetString ( "LicenseUpdateDownloadPromptMessage2" ), newTitlesCount );
				}

				message.AcceptText = UIAssets.GetString ( "Download" );
				message.CancelText = UIAssets.GetString ( "DownloadLater" );

				var dialogResult = ViewManager.Show ( message );
				if (dialogResult == true)
				{
					fLicenseUpdate.AddNewAssetsToDownloadQueue ( );
				}
			}
		}

		private void CleanupLicenseUpdate ( )
		{
			// Expects fLicenseUpdate to be non-null; each handler that ends a run calls this.
			fLicenseUpdate.Started -= OnLicenseUpdateStarted;
			fLicenseUpdate.Progress -= OnLicenseUpdateProgress;
			fLicenseUpdate.Error -= OnLicenseUpdateError;
			fLicenseUpdate.Finished -= OnLicenseUpdateFinished;
			fLicenseUpdate.Canceled -= OnLicenseUpdateCanceled;

			// dispose
			fLicenseUpdate.Dispose ( );

			// release
			fLicenseUpdate = null;
		}

		/// <summary>
		/// Read by GetLicense each time it configures a new update.
		/// </summary>
		public bool NeedFullMetadataImport=false;

		private event EventHandler<EventArgs> fLicenseUpdateSuccessfulHandler = null;
		private event EventHandler<EventArgs> LicenseUpdateDoneHandler = null;
		private event EventHandler<EventArgs> LicenseUpdateDismissHandler = null;

		private MLicenseUpdate fLicenseUpdate;

		#endregion
	}
}
