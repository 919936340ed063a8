using System;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.Commands
{
	/// <summary>
	/// Checks for pick list (if network available) and then updates licenses
	/// </summary>
	public class UpdateLicenseCommand : System.Windows.Input.ICommand
	{
		/// <summary>
		/// The stage is kept between Execute calls, so a later call resumes where the flow stopped.
		/// </summary>
		enum Stage : uint
		{
			CheckLogin = 0,
			CheckPickList = 1,
			GetLicense = 2
		}

		Stage fState;
		PickListViewModel fPickListVM;
		UpdateLicenseViewModel fUpdateLicenseVM;
		SignInViewModel	fSignInVM;

		public UpdateLicenseCommand()
		{
			fState = Stage.CheckLogin;
		}

		/// <summary>
		/// Created on demand with one subscription. CheckPickList nulls the field, so the next
		/// sign-in gets a fresh view model and handler.
		/// </summary>
		public SignInViewModel SignInVM
		{
			get
			{
				if ( fSignInVM == null )
				{
					fSignInVM = new SignInViewModel();
					fSignInVM.SignInComplete += OnSignInComplete;
				}
				return fSignInVM;
			}
		}

		public PickListViewModel PickListVM
		{
			get 
			{
				if ( fPickListVM == null )
				{
					fPickListVM = new PickListViewModel();
					fPickListVM.PickListLoaded += OnPickListLoaded;
					fPickListVM.PickListDone += OnPickListDone;
				}
				return fPickListVM;
			}
		}

		public UpdateLicenseViewModel UpdateLicenseVM
		{
			get
			{
				if ( fUpdateLicenseVM == null )
				{
					fUpdateLicenseVM = new UpdateLicenseViewModel();
					// Every licence update from this command asks for a full metadata import.
					fUpdateLicenseVM.NeedFullMetadataImport = true;
				}
				return fUpdateLicenseVM;
			}
		}

		#region ICommand

		public bool CanExecute( object parameter )
		{
			return true;
		}

		public
		event EventHandler CanExecuteChanged
		{
			add { System.Windows.Input.CommandManager.RequerySuggested += value; }
			remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Without network nothing happens and the stage stays unchanged, so the next call retries
		/// the same step.
		/// </summary>
		public void Execute( object parameter )
		{
			bool bNet = ((App)App.Current).CheckNetwork(false);
			if ( bNet)
			{
				switch ( fState )
				{
					case Stage.CheckLogin:
						if ( LicenseService.Instance.SignedIn )
							CheckPickList();
						else
							SignIn();
						break;

					case Stage.CheckPickList:
						CheckPickList();
						break;

					default:
						GetLicense();
						break;
				}
			}
		}
		#endregion ICommand

		/// <summary>
		/// A loaded pick list is shown to the user; submitting or canceling it ends in OnPickListDone.
		/// </summary>
		void OnPickListLoaded( object sender, EventArgs e )
		{
			if ( fPickListVM.HasPickList )
				ViewManager.ShowPickList( fPickListVM );
		}

		private
		void OnPickListDone( object sender, EventArgs e )
		{
			GetLicense();
		}

		void OnSignInComplete( object sender, EventArgs e )
		{
			// Unsubscribed first so this handler runs only once per sign-in view model.
			fSignInVM.SignInComplete -= OnSignInComplete;

			if ( LicenseService.Instance.SignedIn )
			{
				CheckPickList();
			}
			else
			{
                // Automatic sign-in failed, so the dialog is the fallback. The flow continues only
                // on a true result.
                bool? bResult = ViewManager.ShowSignIn(SignInVM);
				if ( bResult == true )
					CheckPickList();
				else
					fSignInVM = null;
			}
		}

		private
		void SignIn()
		{
			SignInVM.Reset();

			if ( SignInVM.HasCredentials )
			{
				SignInVM.SignInUserCommand.Execute(null);
			}
			else
			{
				// The dialog result drives the flow here, so the completion event must not call
				// CheckPickList a second time.
				fSignInVM.SignInComplete -= OnSignInComplete;
                bool? bResult = ViewManager.ShowSignIn(SignInVM);
				if ( bResult == true )
					CheckPickList();
				else
					fSignInVM = null;
			}
		}

		private
		void CheckPickList()
		{
			fSignInVM = null;
			fState = Stage.CheckPickList;

			// if command has been invoked previously and is still running, just wait for it to finish
			if ( PickListVM.IsBusy )
			{
				return;
			}
			else if ( PickListVM.HasPickList)
			{
				GetLicense();
			}
			else
			{
				PickListVM.LoadPickList();
			}
		}

		private
		void GetLicense()
		{
			fState = Stage.GetLicense;	// shouldn't be needed, but just to be perfectly safe

			// if command has been invoked previously and is still running, just wait for it to finish
			if ( UpdateLicenseVM.IsBusy )
				return;

			UpdateLicenseVM.GetLicense();
		}
	}
}
