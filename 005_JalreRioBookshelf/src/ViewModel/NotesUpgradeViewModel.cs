/*
 * Starts a notes upgrade as soon as the view model is constructed and exposes its progress, status
 * message and busy flag for binding. The constructor hooks the upgrade's progress and end events,
 * marks itself busy and starts the task. Progress events update Message and Progress, and the end
 * event clears IsBusy and raises Done. CancelCommand asks a running upgrade to cancel, and
 * completion is still reported through the end event.
 */
using System;
using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Wrapper for NotesUpgrade
	/// </summary>
	internal class NotesUpgradeViewModel : ViewModelBase
	{
		#region Fields
		private NotesUpgrade fNotesUpgrade;
		private RelayCommand fCancelCommand;

		public event EventHandler Done;

		#region Observable properties

		private static System.ComponentModel.PropertyChangedEventArgs sfProgressChangedEventArgs = ObservableHelper.CreateArgs<NotesUpgradeViewModel>(x => x.Progress);
		private double fProgress;

		private static System.ComponentModel.PropertyChangedEventArgs sfMessageChangedEventArgs = ObservableHelper.CreateArgs<NotesUpgradeViewModel>(x => x.Message);
		private string fMessage;

		private static System.ComponentModel.PropertyChangedEventArgs sfIsBusyChangedEventArgs = ObservableHelper.CreateArgs<NotesUpgradeViewModel>(x => x.IsBusy);
		private bool fIsBusy;
		#endregion
		#endregion

		#region Constructor
		public NotesUpgradeViewModel()
		{
			fNotesUpgrade = new NotesUpgrade();
			// Handlers are attached before Start so that no early progress or end event is missed.
			fNotesUpgrade.AsyncTaskProgress += OnNotesUpgradeProgress;
			fNotesUpgrade.AsyncTaskEnd += OnNotesUpgradeEnd;

			fCancelCommand = new RelayCommand(param => { this.CancelExecute(); });
			// Set before Start so the view already shows busy when the first progress event
			// arrives.
			this.IsBusy = true;

			fNotesUpgrade.Start();
		}

		#endregion

		#region Properties
		public double Progress
		{
			get { return fProgress; }
			set
			{
				// Notifies on every assignment, even when the value is unchanged; the Message
				// setter behaves the same way.
				fProgress = value;
				NotifyPropertyChanged(sfProgressChangedEventArgs);
			}
		}

		public string Message
		{
			get { return fMessage; }
			set
			{
				fMessage = value;
				NotifyPropertyChanged(sfMessageChangedEventArgs);
			}
		}

		public bool IsBusy
		{
			get { return fIsBusy; }
			private set
			{
				if (fIsBusy != value)
				{
					fIsBusy = value;
					NotifyPropertyChanged(sfIsBusyChangedEventArgs);
				}
			}
		}

		public System.Windows.Input.ICommand CancelCommand
		{
			get { return fCancelCommand; }
		}

		#endregion

		#region Event Handlers
		/// <summary>
		/// When the upgrade is done notify the page and stop the progress bar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNotesUpgradeEnd(object sender, EventArgs e)
		{
			// Cleared before Done is raised, so a Done handler already sees IsBusy as false.
			IsBusy = false;
			if (this.Done != null)
				this.Done(this, EventArgs.Empty);
		}

		/// <summary>
		/// Update the upgrader's progress bar
		/// </summary>
		private void OnNotesUpgradeProgress(object sender, AsyncTaskProgressEventArgs e)
		{
			// Events whose e.Progress is zero or less are dropped, and the displayed values come
			// from e.State rather than from e.Progress.
			if (e.Progress > 0)
			{
				Message = e.State.Message;
				Progress = e.State.Progress;
			}
		}
		#endregion

		#region Command Execute

		private void CancelExecute()
		{
			// When the task is not running, the command does nothing.
			if (fNotesUpgrade.Busy)
			{
				fNotesUpgrade.CancelAsyncTask();
				// the task will notify us when it is done
			}
		}

		#endregion


	}
}
