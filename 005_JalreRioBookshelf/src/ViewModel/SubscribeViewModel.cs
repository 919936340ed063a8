/*
 * Drives an email subscription form. SubscribeCommand trims the entered address, hands it to the
 * marker database singleton and marks the form Busy. That database's success and failure events,
 * hooked in the constructor, clear Busy and record the outcome in fSuccess. A failure shows its
 * message and keeps the form open, while a success or a cancel raises SubscribeDone so the host
 * can close it.
 */
using System;
using System.Windows.Input;

using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	internal class SubscribeViewModel : ViewModelBase
	{
		public SubscribeViewModel() : base()
		{
			// Both handlers are wrapped by EventHandlerUtils.MakeWeak, each with a callback that
			// detaches the wrapper from the singleton's event.
			MMarkerDatabase.Instance.SubscribeFailed += EventHandlerUtils.MakeWeak<WebServiceFailedEventArgs>(
				OnSubscribeFailed,
				eh => MMarkerDatabase.Instance.SubscribeFailed -= eh);
			MMarkerDatabase.Instance.SubscribeSuccess += EventHandlerUtils.MakeWeak<EventArgs>(
				OnSubscribeSuccess,
				eh => MMarkerDatabase.Instance.SubscribeSuccess -= eh);

			// populate properties; notifyPropertyChanged not required during construction.
			fEmail = String.Empty;
			fMessage = String.Empty;
			// Null means no outcome yet; true and false record a success and a failure or cancel.
			fSuccess = null;
		}

		public event EventHandler SubscribeDone;

		#region Public Properties

		public bool Busy
		{
			get { return fBusy; }
			private set
			{
				if (fBusy != value)
				{
					fBusy = value;
					NotifyPropertyChanged(sfBusyChangedEventArgs);
				}
			}
		}

		public bool? SubscribeSuccess { get { return fSuccess; } }

		public String Message
		{
			get { return fMessage; }
			private set
			{
				if (value != null)
				{
					// fMessage starts as String.Empty, so it is never null here; a null value is
					// ignored rather than stored.
					if (!fMessage.Equals(value))
					{
						fMessage = value;
						NotifyPropertyChanged(sfMessageChangedEventArgs);
					}
				}
			}
		}

		public String Email
		{
			get { return fEmail; }
			set
			{
				if (value != null)
				{
					// Email raises no change notification; CanSubscribe reads fEmail directly
					// whenever the command is queried.
					if (!fEmail.Equals(value))
					{
						fEmail = value;
					}
				}
			}
		}

		public bool ShowMessage
		{
			get { return fShowMessage; }
			private set
			{
				if (fShowMessage != value)
				{
					fShowMessage = value;
					NotifyPropertyChanged(sfShowMessageChangedEventArgs);
				}
			}
		}

		#endregion

		#region Subscribe

		public ICommand SubscribeCommand
		{
			get
			{
				if (fSubscribeCommand == null)
				{
					fSubscribeCommand = new RelayCommand(
						param => this.Subscribe(),
						param => CanSubscribe());
				}
				return fSubscribeCommand;
			}
		}

		/// <summary>
		/// Determines if the Subscribe button is enabled.
		/// To be Subscribeable (command is enabled), you must enter an EMAIL
		/// AND we are not busy with a request.
		/// </summary>
		/// <returns>True if the Subscribe method will process the request.</returns>
		bool CanSubscribe()
		{
			String trimmed = String.Empty;
			if (fEmail != null)
			{
				trimmed = fEmail.Trim();
			}
			// Whitespace-only input such as "  " trims to length 0 and disables the command, as
			// does a request still in flight.
			return (trimmed.Length > 0) && (!Busy);
		}

		void Subscribe()
		{
			// Any earlier failure message is cleared before the new request starts.
			Message = String.Empty;
			ShowMessage = false;
			Busy = true;
			MMarkerDatabase.Instance.SubscribeWithEmail(fEmail.Trim());
		}
		#endregion

		#region CancelSubscribe

		public ICommand CancelSubscribeCommand
		{
			get
			{
				if (fCancelSubscribeCommand == null)
				{
					fCancelSubscribeCommand = new RelayCommand(
						param => this.SubscribeCancel());
				}
				return fCancelSubscribeCommand;
			}
		}

		/// <summary>
		/// Called when the user cancels their subscribe request; actually, should be
		/// called when the user hits the Close button to close the dialog or window displaying this ViewModel's View.
		/// </summary>
		void SubscribeCancel()
		{
			Busy = false;
			// A cancel counts as unsuccessful; the request itself is not stopped here.
			fSuccess = false;
			if (SubscribeDone != null)
			{
				SubscribeDone(this, EventArgs.Empty);
			}
		}
		#endregion
		
		#region Event Handlers

		void OnSubscribeSuccess(object sender, EventArgs e)
		{
			Busy = false;
			fSuccess = true;
			// While a failure message is showing, a later success does not raise SubscribeDone;
			// ShowMessage is reset only by a new Subscribe.
			if (!ShowMessage && SubscribeDone != null)
			{
				SubscribeDone(this, EventArgs.Empty);
			}
		}
		
		void OnSubscribeFailed(object sender, WebServiceFailedEventArgs ea)
		{
			// A failure does not raise SubscribeDone, so the form stays open with the service's
			// message and can be retried.
			Message = ea.Message;
			ShowMessage = true;
			Busy = false;
			fSuccess = false;
		}
		
		#endregion

		#region Data

		private String fEmail;
		private String fMessage;
		private bool fShowMessage;
		private bool fBusy;
		private bool? fSuccess;

		RelayCommand fSubscribeCommand;

		static readonly System.ComponentModel.PropertyChangedEventArgs sfBusyChangedEventArgs = ObservableHelper.CreateArgs<SubscribeViewModel>(x => x.Busy);
		static readonly System.ComponentModel.PropertyChangedEventArgs sfMessageChangedEventArgs = ObservableHelper.CreateArgs<SubscribeViewModel>(x => x.Message);
		static readonly System.ComponentModel.PropertyChangedEventArgs sfShowMessageChangedEventArgs = ObservableHelper.CreateArgs<SubscribeViewModel>(x => x.ShowMessage);

		RelayCommand fCancelSubscribeCommand;

		#endregion

	}
}
