/*
 * Runs a sign-in dialog. It checks the entered email and password, sends an asynchronous
 * authentication request through WebGetLocations, and reports the outcome through two events.
 * SignInUser trims and validates the fields, builds the request, and subscribes OnLocationsLoaded.
 * That handler treats an empty LicenseURL as failure: it shows the error and parses an error code
 * that later chooses where HelpLinkExecute goes. Otherwise it saves the credentials and marks
 * success. Cancel, the register command and closing the view during a request all stop it, and the
 * constructor calls Reset to load stored defaults.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using JalreRio.Bookshelf.Commands;

namespace JalreRio.Bookshelf.ViewModel
{
   public class SignInViewModel : ViewModelBase
   {
      /// <summary>
      /// SignInComplete is raised after every finished attempt, failed ones included, and on
      /// cancel; SignInDone is raised on success, cancel and register, but not on failure.
      /// </summary>
      public event EventHandler<EventArgs> SignInComplete;
      public event EventHandler<EventArgs> SignInDone;

      /// <summary>
      /// Holds the request currently in flight, with a new one for each attempt; its Busy flag
      /// gates signing in, cancelling and closing.
      /// </summary>
      private WebGetLocations fWebGetLoc = null;

      private bool fCanEditEmail = false;
      private bool fIsBusy = false;
      private bool fHasError = false;
      private string fErrorMessage = string.Empty;
      private string fHelpText = string.Empty;
      /// <summary>
      /// Error code of the last failed attempt; Reset puts it back to 466 so the help link starts
      /// out pointing at forgotten-password help.
      /// </summary>
      private int fErrCode = 466;
      /// <summary>
      /// Stays null until an attempt ends; true after success, false after cancel, and left
      /// unchanged by a failed attempt.
      /// </summary>
      private bool? fSuccess = null;

      /// <summary>
      /// Argument objects are built once per type so each notification reuses them.
      /// </summary>
      static private PropertyChangedEventArgs sfCanEditEmailChangedEventArgs = ObservableHelper.CreateArgs<SignInViewModel>(x => x.CanEditEmail);
      static private PropertyChangedEventArgs sfIsBusyChangedEventArgs = ObservableHelper.CreateArgs<SignInViewModel>(x => x.IsBusy);
      static private PropertyChangedEventArgs sfHasErrorChangedEventArgs = ObservableHelper.CreateArgs<SignInViewModel>(x => x.HasError);
      static private PropertyChangedEventArgs sfErrorMessageChangedEventArgs = ObservableHelper.CreateArgs<SignInViewModel>(x => x.ErrorMessage);
      static private PropertyChangedEventArgs sfHelpTextChangedEventArgs = ObservableHelper.CreateArgs<SignInViewModel>(x => x.HelpText);


      #region Ctor
      public SignInViewModel()
      {
         Image = ImageResource.Instance.AppIcon48;
         ImageAltText = Base.Brand.Instance.BrandName;
         Title = Base.Brand.Instance.BrandName;

         Reset();

         // The handler is wrapped together with a callback that can remove it from Register again.
         AppCommand.Register.Register += EventHandlerUtils.MakeWeak<EventArgs>(OnRegister, 
            eh => AppCommand.Register.Register -= eh);
      }
      #endregion

      #region Properties
      public bool IsNotRegistered
      {
         get
         {
            // True when no license exists or the existing one is a demo.
            return !Base.LicenseService.Instance.LicenseExists || Base.LicenseService.Instance.IsDemo;
         }
      }

      public bool? SignInSuccess
      {
         get { return fSuccess; }
      }

      public bool HasCredentials
      {
         get
         {
            // Checks the raw properties, so whitespace-only values count as present here even
            // though SignInUser rejects them after trimming.
            return !String.IsNullOrEmpty(Email) && !String.IsNullOrEmpty(Password);
         }
      }

      public ImageSource Image { get; set; }
      public string ImageAltText { get; set; }
      public string Title { get; set; }
      public string Label { get; set; }


      public string Email { get; set; }
      public string Password { get; set; }
      public bool RememberPassword { get; set; }

      public bool ShowCancel { get; set; }
      /// <summary>
      /// With Cancel shown, only demo users see registration, because a missing license alone is
      /// not enough; without Cancel, any unlicensed or demo user sees it.
      /// </summary>
      public bool ShowRegistration
      {
         get
         {
            if (ShowCancel)
               return IsNotRegistered && Base.LicenseService.Instance.IsDemo;
            else
               return IsNotRegistered;
         }
      }

      public bool CanEditEmail
      {
         // Depends on busy state as well, which is why the IsBusy setter also raises a change for
         // CanEditEmail.
         get { return fCanEditEmail && !fIsBusy; }
         private set
         {
            if (fCanEditEmail != value)
            {
               fCanEditEmail = value;

               NotifyPropertyChanged(sfCanEditEmailChangedEventArgs);
            }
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
               NotifyPropertyChanged(sfCanEditEmailChangedEventArgs);
            }
         }
      }

      public bool HasError
      {
         get { return fHasError; }
         private set
         {
            if (fHasError != value)
            {
               fHasError = value;

               NotifyPropertyChanged(sfHasErrorChangedEventArgs);
            }
         }
      }

      public string ErrorMessage
      {
         get { return fErrorMessage; }
         private set
         {
            // A null value is ignored, so this setter can never clear the message to null.
            if (value != null && (!value.Equals(fErrorMessage)))
            {
               fErrorMessage = value;

               NotifyPropertyChanged(sfErrorMessageChangedEventArgs);
            }
         }
      }

      public string HelpText
      {
         get { return fHelpText; }
         private set
         {
            if (value != null && (!value.Equals(fHelpText)))
            {
               fHelpText = value;

               NotifyPropertyChanged(sfHelpTextChangedEventArgs);
            }
         }
      }
      #endregion

      #region Commands
      //SignInUserCommand
      ICommand fSignInUserCommand = null;

      public ICommand SignInUserCommand
      {
         get
         {
            if (fSignInUserCommand == null)
               fSignInUserCommand = new RelayCommand((param) => SignInUser(), param => CanSignInUser());

            return fSignInUserCommand;
         }
      }

      private bool CanSignInUser()
      {
         // Disables the command while a request runs, so a second click cannot start an
         // overlapping request.
         if (fWebGetLoc != null && fWebGetLoc.Busy)
            return false;

         return true;
      }

      void SignInUser()
      {
         if (fWebGetLoc != null && fWebGetLoc.Busy)
            return;

         // These locals shadow the properties and are only used for validation; later lines read
         // this.Email and this.Password again.
         string Email = (this.Email ?? string.Empty).Trim();
         string Password = (this.Password ?? string.Empty).Trim();

         if (Email.Equals(string.Empty))
         {
            ErrorMessage = Base.UIAssets.GetString("RegistrationValidationEmail");
            HasError = true;
            return;
         }
         if (Password.Equals(string.Empty))
         {
            ErrorMessage = Base.UIAssets.GetString("RegistrationValidationPassword");
            HasError = true;
            return;
         }

         // If the network check fails, nothing else happens: no error is set and the view does not
         // become busy.
         if (((App)Application.Current).CheckNetwork(false))
         {
            IsBusy = true;

            string cmd = Base.DORREZOServices.AuthenticateHREF + Base.LicenseService.Instance.GetCredentials(this.Email.Trim(), this.Password.Trim());

            Base.MViewerPrefs.Instance.RememberMe = RememberPassword;

            // The stored password is cleared before the request when the user chose not to be
            // remembered.
            if (!RememberPassword)
               Base.LicenseService.Instance.ClearPassword();

            // A fresh request object is used for each attempt, and OnLocationsLoaded removes this
            // subscription when it runs.
            fWebGetLoc = new WebGetLocations();
            fWebGetLoc.LocationsLoaded += new System.EventHandler(OnLocationsLoaded);
            fWebGetLoc.AsyncGetLocations(cmd.ToString());
         }
      }
      #endregion

      #region CancelSignInCommand
      //CancelSignInCommand
      ICommand fCancelSignInCommand = null;

      public ICommand CancelSignInCommand
      {
         get
         {
            if (fCancelSignInCommand == null)
               fCancelSignInCommand = new RelayCommand((param) => SignInCancel());

            return fCancelSignInCommand;
         }
      }

      void SignInCancel()
      {
         // Only a busy request is cancelled, but the result is set to false and both events fire
         // either way.
         if (fWebGetLoc != null && fWebGetLoc.Busy)
            fWebGetLoc.Cancel();
         IsBusy = false;
         fSuccess = false;

         if (SignInDone != null)
            SignInDone(this, EventArgs.Empty);
         if (SignInComplete != null)
            SignInComplete(this, EventArgs.Empty);
      }
      #endregion

      #region HelpLinkCommand
      //HelpLinkCommand
      ICommand fHelpLinkCommand = null;

      public ICommand HelpLinkCommand
      {
         get
         {
            if (fHelpLinkCommand == null)
               fHelpLinkCommand = new RelayCommand((param) => HelpLinkExecute());

            return fHelpLinkCommand;
         }
      }

      void HelpLinkExecute()
      {
         if (fErrCode == 471)    // already activated in progressive registration
            ViewManager.ShowActivationHelp();
         else if (fErrCode == 466) // password invalid
            ViewManager.ShowForgotPassword();
         else
            ViewManager.ShowSupport();
      }
      #endregion

      #region Methods
      /// <summary>
      /// The error fields are written directly, so resetting them raises no change notification;
      /// Label, Email, Password and RememberPassword raise none either. Email can be edited only
      /// when no stored email exists.
      /// </summary>
      public void Reset()
      {
         fErrCode = 466;
         fHasError = false;
         fErrorMessage = string.Empty;

         Label = Base.Brand.Instance.SignInLabel;
         RememberPassword = Base.MViewerPrefs.Instance.RememberMe;
         Email = Base.LicenseService.Instance.Email;
         Password = Base.LicenseService.Instance.Password;
         ShowCancel = true;
         HelpText = Base.UIAssets.GetString("ForgotPassword");
         CanEditEmail = string.IsNullOrEmpty(Email);
         fSuccess = null;
      }

      void OnLocationsLoaded(object sender, EventArgs e)
      {
         // Detaches first so this handler runs only once for this request.
         fWebGetLoc.LocationsLoaded -= OnLocationsLoaded;

         // An empty LicenseURL is taken as failure, and the message and code come from the
         // request's Error.
         if (fWebGetLoc.LicenseURL.Equals(string.Empty))
         {
            HasError = true;
            IsBusy = false;
            ErrorMessage = fWebGetLoc.Error.Message;
            string errCode = fWebGetLoc.Error.Data["error-code"] as string;

            // If no error-code is present, fErrCode and HelpText keep their previous values.
            if (!String.IsNullOrEmpty(errCode))
            {
               // TryParse writes fErrCode directly. For example, "471" yields 471 with the general
               // help text, so the link later opens activation help. A code that does not parse,
               // such as "abc", ends up as -1.
               if (int.TryParse(errCode, out fErrCode))
               {
                  if (fErrCode != 466)
                     HelpText = Base.UIAssets.GetString("ErrorHelpText");
                  else
                     HelpText = Base.UIAssets.GetString("ForgotPassword");
               }
               else
               {
                  HelpText = Base.UIAssets.GetString("ErrorHelpText");
                  fErrCode = -1;
               }
            }
         }
         else
         {
            // The trimmed credentials are saved only after the server accepted them.
            Base.LicenseService.Instance.SaveCredentials(Email.Trim(), Password.Trim());
            fSuccess = true;
            IsBusy = false;

            if (SignInDone != null)
               SignInDone(this, EventArgs.Empty);
         }

         if (SignInComplete != null)
            SignInComplete(this, EventArgs.Empty);
      }

      /// <summary>
      /// Unlike cancel, registering leaves SignInSuccess unchanged and does not raise
      /// SignInComplete.
      /// </summary>
      void OnRegister(object sender, EventArgs e)
      {
         if (fWebGetLoc != null && fWebGetLoc.Busy)
            fWebGetLoc.Cancel();

         IsBusy = false;

         if (SignInDone != null)
            SignInDone(this, EventArgs.Empty);
      }

      protected override void OnViewClosed()
      {
         // Closing the view during a request behaves like cancel; closing while idle does nothing.
         if (fWebGetLoc != null && fWebGetLoc.Busy)
            SignInCancel();
      }
      #endregion
   }
}
