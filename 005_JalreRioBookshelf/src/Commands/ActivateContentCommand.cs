/*
 * Raises ActivateContent only after the network check passes and a user is signed in, signing in
 * first if needed. A lazily built SignInViewModel either signs in with stored credentials,
 * answered through OnSignInComplete, or is shown as a dialog. On success, or after the dialog is
 * refused, the view model is dropped so the next run builds a fresh one.
 */
using System;
using System.Windows.Input;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.Commands {
	public class ActivateContentCommand : ICommand {
		public event EventHandler<EventArgs> ActivateContent;

		public ActivateContentCommand() {
			}

		public SignInViewModel SignInVM {
			get {
				if (fSignInVM == null) {
					fSignInVM = new SignInViewModel();
					fSignInVM.SignInComplete += OnSignInComplete;
					}
				return fSignInVM;
				}
			}

		public bool CanExecute(object parameter) {
			// Disabled when nothing listens to ActivateContent or the product is not licensed; WPF
			// asks again on RequerySuggested.
			return( ActivateContent != null && (LicenseService.Instance.Licensed));
			}

		public event EventHandler CanExecuteChanged {
			add {
				CommandManager.RequerySuggested += value;
				}
			remove {
				CommandManager.RequerySuggested -= value;
				}
			}

		public void Execute(object parameter) {
			if (((App)System.Windows.Application.Current).CheckNetwork(false))
				if (LicenseService.Instance.SignedIn)
					DoActivateContent();
				else
					SignIn();
			}

		private void DoActivateContent() {
			fSignInVM = null;
			if (ActivateContent != null)
				ActivateContent(this, EventArgs.Empty);
			}

		void OnSignInComplete(object sender, EventArgs e) {
			// Unsubscribed first because the same view model, reached again through SignInVM for
			// the dialog, must not call back a second time.
			fSignInVM.SignInComplete -= OnSignInComplete;
			if (LicenseService.Instance.SignedIn)
				DoActivateContent();
			else {
				bool? result = ViewManager.ShowSignIn(SignInVM);
				if (result == true)
					DoActivateContent();
				else
					fSignInVM = null;
				}
			}

		private void SignIn() {
			if (SignInVM.HasCredentials) {
				SignInVM.SignInUserCommand.Execute(null);
				// process the success/failure of sign-in in the OnSignInComplete method
				}
			else {
				fSignInVM.SignInComplete -= OnSignInComplete;
				bool? result = ViewManager.ShowSignIn(SignInVM);
				if (result == true)
					DoActivateContent();
				else
					fSignInVM = null;
				}
			}

		private SignInViewModel			fSignInVM;
		}
	}
