/// <summary>
/// RegistrationViewModel.cs
/// Class that represents the data from the Registration View (for a new user) )to the application. Also does some data validation
///   when the user provides data.
/// </summary>

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Xml;
using JalreRio.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Diagnostics;
using JalreRio.Bookshelf.Base;
using System.Net;

namespace JalreRio.Bookshelf.ViewModel
{
    /// <summary>
    /// Holds the state of the new-user registration form and validates each field as it is set. It
    /// keeps every field's current error in one dictionary keyed by field name, posts the form as
    /// XML to the registration service, and reads the reply. Replies can add server-side errors for
    /// fields, or save credentials and queue library downloads.
    /// </summary>
    public class RegistrationViewModel : ViewModelBase
    {
        #region fields

        /// <summary>
        /// Both commands are created lazily by their property getters and then reused for the life
        /// of the view model.
        /// </summary>
        private ICommand fCancelRegisterCommand;
        private ICommand fRegisterUserCommand;

        /// <summary>
        /// Built once, on first read of SecurityQuestions, by CreateSecurityQuestions.
        /// </summary>
        private ReadOnlyCollection<OptionViewModel<int>> fSecurityQuestions;
        private OptionViewModel<int> fSecurityQuestion;

        /// <summary>
        /// The key is a field name such as "FirstName", and the value is that field's message. A
        /// key being present is what makes the matching IsValid property false. Client-side
        /// validators and ProcessRegistrationResponse both write here through SetErrorForField.
        /// </summary>
        private Dictionary<string, string> fErrorDictionary;
        /// <summary>
        /// The request currently or last in flight. It is null until the first submit and is
        /// replaced by a new instance on each submit. Its Busy flag is what blocks a second submit
        /// and decides whether cancel has anything to abort.
        /// </summary>
        private HttpServiceCall fWebPost;

        private bool fIsBusy;

        #endregion

        #region CTOR

        /// <summary>
        /// The order of steps matters here: the error dictionary must exist before any validating
        /// setter or ValidateAll runs, because SetErrorForField reads it.
        /// </summary>
        public RegistrationViewModel()
        {
            // Reading SecurityQuestions here triggers the lazy build, so the form starts with the
            // option whose value is 1.
            this.SecurityQuestion = this.SecurityQuestions[0];

            // Set IsBundle.  IsBundle will be true any time the BundleName is non-empty       
            string bundleName = MAssetManager.Instance.BundleName;
            // A null or empty bundle name gives false. A name made only of spaces still counts as
            // a bundle here, because it is not trimmed.
            if (bundleName != null && !bundleName.Equals(String.Empty))
                this.IsBundle = true;
            else
                this.IsBundle = false;

            // Any call to SetErrorForField before this line would dereference a null dictionary.
            fErrorDictionary = new Dictionary<string, string>();
            // These two flags end up in the post data as "1" or "0", so the form starts opted in
            // to both.
            this.PromotionsOffer = true;
            this.SurveyOffer = true;

            // The form starts blank, so this records an error for each of the six validated fields
            // (Organization is not one of them). Submitting immediately would therefore list six
            // entries in RegistrationErrors and send nothing.
            ValidateAll();
        }

        #endregion

        #region properties

        /// <summary>
        /// Raised both after a successful registration and when the user cancels. Both cases pass
        /// EventArgs.Empty, so listeners cannot tell them apart from the arguments.
        /// </summary>
        public event EventHandler RegisterDone;

        public string FirstName
        {
            // Readers always get a non-null value with surrounding spaces removed. For example,
            // stored " Ann " reads as "Ann", and that trimmed form is what validation and the post
            // data see.
            get
            {
                if (fFirstName == null)
                    return String.Empty;
                return fFirstName.Trim();
            }
            set
            {
                // The change test compares against the raw stored text, so " Ann" and "Ann" count
                // as different and both run validation. A null assignment is ignored, so the field
                // can never be reset to null once set.
                if (value != null && !value.Equals(fFirstName))
                {
                    fFirstName = value;
                    // Validation runs before the value's own notification. The Message and IsValid
                    // notifications raised inside SetErrorForField therefore go out first.
                    ValidateFirstName();
                    NotifyPropertyChanged(fFirstNameChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the field has no error. The private setter exists so
        /// validators and server replies can route through SetErrorForField.
        /// </summary>
        public string FirstNameMessage
        {
            get { return GetErrorForField("FirstName"); }
            private set { SetErrorForField("FirstName", value); }
        }

        public bool FirstNameIsValid
        {
            get { return FieldIsValid("FirstName"); }
        }

        public string LastName
        {
            get
            {
                if (fLastName == null)
                    return String.Empty;
                return fLastName.Trim();
            }
            set
            {
                if (value != null && !value.Equals(fLastName))
                {
                    fLastName = value;
                    ValidateLastName();
                    NotifyPropertyChanged(fLastNameChangedEventArgs);
                }
            }
        }

        public string LastNameMessage
        {
            get { return GetErrorForField("LastName"); }
            private set { SetErrorForField("LastName", value); }
        }

        public bool LastNameIsValid
        {
            get { return FieldIsValid("LastName"); }
        }

        public string Email
        {
            get
            {
                if (fEmail == null)
                    return String.Empty;
                return fEmail.Trim();
            }
            set
            {
                // Client-side checking covers emptiness only. Any format or uniqueness problem can
                // arrive only from the server reply, which writes EmailMessage directly.
                if (value != null && !value.Equals(fEmail))
                {
                    fEmail = value;
                    ValidateEmail();
                    NotifyPropertyChanged(fEmailChangedEventArgs);
                }
            }
        }

        public string EmailMessage
        {
            get { return GetErrorForField("Email"); }
            private set { SetErrorForField("Email", value); }
        }

        public bool EmailIsValid
        {
            get { return FieldIsValid("Email"); }
        }

        public string Password
        {
            get
            {
                // Surrounding spaces are dropped from the password before it is compared, posted
                // or saved. For example, "pass " is sent as "pass".
                if (fPassword == null)
                    return String.Empty;
                return fPassword.Trim();
            }
            set
            {
                if (value != null && !value.Equals(fPassword))
                {
                    fPassword = value;
                    // Both checks must run on a password change. Otherwise a previously matching
                    // confirmation would keep its valid state after the password changed
                    // underneath it.
                    ValidatePassword();
                    ValidatePasswordConfirm(); // the passwordConfirm field depends on the value of this field
                    NotifyPropertyChanged(fPasswordChangedEventArgs);
                }
            }
        }

        public string PasswordMessage
        {
            get { return GetErrorForField("Password"); }
            private set { SetErrorForField("Password", value); }
        }

        public bool PasswordIsValid
        {
            get { return FieldIsValid("Password"); }
        }

        public string PasswordConfirm
        {
            get
            {
                if (fPasswordConfirm == null)
                    return String.Empty;
                return fPasswordConfirm.Trim();
            }
            set
            {
                if (value != null && !value.Equals(fPasswordConfirm))
                {
                    fPasswordConfirm = value;
                    // Only the confirmation is revalidated here. The password's own state does not
                    // depend on the confirmation.
                    ValidatePasswordConfirm();
                    NotifyPropertyChanged(fPasswordConfirmChangedEventArgs);
                }
            }
        }

        public string PasswordConfirmMessage
        {
            get { return GetErrorForField("PasswordConfirm"); }
            private set { SetErrorForField("PasswordConfirm", value); }
        }

        public bool PasswordConfirmIsValid
        {
            get { return FieldIsValid("PasswordConfirm"); }
        }

        /// <summary>
        /// The setter runs no validation, so OrganizationMessage is set only from a server reply
        /// and is cleared when the value changes.
        /// </summary>
        public string Organization
        {
            get
            {
                if (fOrganization == null)
                    return String.Empty;
                return fOrganization.Trim();
            }
            set
            {
                if (value != null && !value.Equals(fOrganization))
                {
                    fOrganization = value;
                    OrganizationMessage = null;
                    NotifyPropertyChanged(fOrganizationChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// With no client-side rule, this stays empty and OrganizationIsValid stays true unless a
        /// server reply reported an "affiliate" error.
        /// </summary>
        public string OrganizationMessage
        {
            get { return GetErrorForField("Organization"); }
            private set { SetErrorForField("Organization", value); }
        }

        public bool OrganizationIsValid
        {
            get { return FieldIsValid("Organization"); }
        }

        public string SecurityAnswer
        {
            get
            {
                if (fSecurityAnswer == null)
                    return String.Empty;
                return fSecurityAnswer.Trim();
            }
            set
            {
                if (value != null && !value.Equals(fSecurityAnswer))
                {
                    fSecurityAnswer = value;
                    ValidateSecurityAnswer();
                    NotifyPropertyChanged(fSecurityAnswerChangedEventArgs);
                }
            }
        }

        public string SecurityAnswerMessage
        {
            get { return GetErrorForField("SecurityAnswer"); }
            private set { SetErrorForField("SecurityAnswer", value); }
        }

        public bool SecurityAnswerIsValid
        {
            get { return FieldIsValid("SecurityAnswer"); }
        }

        /// <summary>
        /// Not validated. When it is empty, CreatePostData leaves the redemption-code element out
        /// entirely.
        /// </summary>
        public string RedemptionCode
        {
            get
            {
                if (fRedemptionCode == null)
                    return String.Empty;
                return fRedemptionCode.Trim();
            }
            set
            {
                if (value != null && !value.Equals(fRedemptionCode))
                {
                    fRedemptionCode = value;
                    NotifyPropertyChanged(fRedemptionCodeChangedEventArgs);
                }
            }
        }


        /// <summary>
        /// These auto-properties raise no change notification. They are only read when the post
        /// data is built.
        /// </summary>
        public bool PromotionsOffer { get; set; }

        public bool SurveyOffer { get; set; }

        /// <summary>
        /// Set once in the constructor from the asset manager's bundle name, and not refreshed
        /// afterwards.
        /// </summary>
        public bool IsBundle { get; set; }

        /// <summary>
        /// Set true just before a request is sent, and set back to false by each of the three
        /// completion callbacks (success, error and cancel).
        /// </summary>
        public bool IsBusy
        {
            get { return fIsBusy; }
            private set
            {
                if (value != fIsBusy)
                {
                    fIsBusy = value;
                    NotifyPropertyChanged(fIsBusyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Null is rejected, so after the constructor there is always a selection. CreatePostData
        /// relies on this when it reads the selected question's value.
        /// </summary>
        public OptionViewModel<int> SecurityQuestion
        {
            get { return fSecurityQuestion; }
            set
            {
                if (value != null && value != fSecurityQuestion)
                {
                    fSecurityQuestion = value;
                    NotifyPropertyChanged(fSecurityQuestionChangedEventArgs);
                }
            }
        }

        public ReadOnlyCollection<OptionViewModel<int>> SecurityQuestions
        {
            get
            {
                if (fSecurityQuestions == null)
                    CreateSecurityQuestions();

                return fSecurityQuestions;
            }
        }

        /// <summary>
        /// A snapshot of the error dictionary, rebuilt only by RefreshRegistrationErrors on submit
        /// or after a failed reply. It does not follow later field edits.
        /// </summary>
        private ObservableCollection<OptionViewModel<string>> fRegistrationErrors;
        public ObservableCollection<OptionViewModel<string>> RegistrationErrors
        {
            get
            {
                if (fRegistrationErrors == null)
                    fRegistrationErrors = new ObservableCollection<OptionViewModel<string>>();

                return fRegistrationErrors;
            }

        }

        private bool fHasRegistrationErrors;

        /// <summary>
        /// Tracks whether the last refresh of RegistrationErrors found any entries. It notifies
        /// only when the value actually changes.
        /// </summary>
        public bool HasRegistrationErrors
        {
            get { return fHasRegistrationErrors; }
            private set
            {
                if (fHasRegistrationErrors != value)
                {
                    fHasRegistrationErrors = value;
                    NotifyPropertyChanged(fHasRegistrationErrorsChangedEventArgs);
                }
            }
        }

        public ICommand CancelRegisterCommand
        {
            get
            {
                if (fCancelRegisterCommand == null)
                    fCancelRegisterCommand = new RelayCommand((param) => this.RegisterCancelCommandExecute());

                return fCancelRegisterCommand;
            }
        }

        private void RegisterCancelCommandExecute()
        {
            // Aborts an in-flight request but keeps the reference. The cancel callback then clears
            // IsBusy, and the listener still receives RegisterDone right away.
            if (fWebPost != null && fWebPost.Busy) 
            {
                //abort the web call
                fWebPost.CancelAsyncTask();
            }

            if (RegisterDone != null)
                RegisterDone(this, EventArgs.Empty);
        }

        /// <summary>
        /// The second lambda is the command's can-execute check, so bound controls can disable
        /// submit while a request is busy.
        /// </summary>
        public ICommand RegisterUserCommand
        {
            get
            {
                if (fRegisterUserCommand == null)
                    fRegisterUserCommand = new RelayCommand((param) => this.RegisterUserExecute(), (param) => this.CanRegisterUser());

                return fRegisterUserCommand;
            }
        }

        /// <summary>
        /// allow the user to submit registration as long as there isn't already one in process
        /// </summary>
        /// <returns>true if there is no process already connecting to a web service, else false</returns>
        private bool CanRegisterUser()
        {
            // A busy request makes the command unavailable. Without a request, or after one
            // finishes, submitting is allowed again.
            if (fWebPost != null && fWebPost.Busy)
            {
                return false;
            }

            return true;
        }



        #endregion

        #region Methods

        private void RegisterUserExecute()
        {
            // Repeats the busy check inside execute, so a call that bypasses the can-execute state
            // still cannot start a second request.
            if (fWebPost != null && fWebPost.Busy)
            {
                // wait for it to finish
                return;
            }

            // before we make the call, do some additional validation on the inputs.
            // This is more specific than the per-field validation that takes place on input
            bool userInfoisOk = !RefreshRegistrationErrors();

            //if the user info isn't formatted correctly, then they need to edit the form and try again
            if (!userInfoisOk)
                return;

            //the user info is ok, so let's make the network call to the licensing server
            //let the App class check for web connectivity and notify the user if they are not connected
            if (((App)App.Current).CheckNetwork(false) == true)
            {
                // This is reached only when there are no recorded errors and the network check
                // passed. If the check fails, IsBusy stays false and nothing is sent.
                IsBusy = true;

                // create a web request
                string postDataStr = CreatePostData();
                // Only the email address is written to the trace, and only when the verbose switch
                // is on.
                System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceVerbose,
                    "Register user: " + this.Email, JalreRio.Bookshelf.Base.Constants.Verbose);
                // A fresh call object per submission means each set of handlers is attached only
                // to its own request. Earlier instances keep their old handlers.
                fWebPost = new HttpServiceCall(DORREZOServices.RegisterHREF);

                // assign the callbacks for the async operation
                fWebPost.AsyncTaskSuccess += this.OnAsyncCallSuccess;
                // Errors come back as an Exception, so the handler can tell web failures apart
                // from other failures.
                fWebPost.AsyncTaskError += this.OnAsyncCallError;
                fWebPost.AsyncTaskCanceled += this.OnAsyncCallCanceled;

                // set the post data
                fWebPost.HttpRequest.SetPostData(postDataStr);

                // start the async wait
                fWebPost.Exec();
            }

        }

        /// <summary>
        /// Handles the call canceled event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAsyncCallCanceled(object sender, EventArgs e)
        {
            // Cancelling only clears the busy state. Field errors and messages are left as they
            // were.
            IsBusy = false;
        }

        /// <summary>
        /// Handles the call error event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ex"></param>
        private void OnAsyncCallError(object sender, Exception ex)
        {
            // The busy state is cleared before the message is shown, so the form is usable again
            // once the dialog is dismissed.
            IsBusy = false;

            // The caption is a resource format string filled with the brand name.
            string caption = String.Format(JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationSubmitError"),
                JalreRio.Bookshelf.Base.Brand.Instance.BrandName);

            // Web exceptions are formatted by the application. Any other exception shows its own
            // message.
            WebException wex = ex as WebException;
            if (wex != null)
            {
                string msg = ((App)App.Current).FormatWebExceptionMessage(wex);
                this.NotifyError(msg, caption);
            }
            else
            {
                this.NotifyError(ex.Message, caption);
            }
        }

        /// <summary>
        /// Handles the call success event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAsyncCallSuccess(object sender, EventArgs e)
        {
            // Cleared first, so the busy state ends even if parsing the reply fails. The parse
            // result then decides whether to finish or to show errors. On failure, the refresh
            // shows whatever the reply left in the error dictionary.
            IsBusy = false;

            // process the server's response XML to determine whether registration succeeded
            if (this.ProcessRegistrationResponse(((HttpServiceCall)fWebPost).HttpRequest.ResponseString))
            {
                // if registration succeeded, then the register userprofile is valid so save the credentials
                ((App)App.Current).UpdateLicense(true);

                // notify the listners that the registration is complete
                if (RegisterDone != null)
                    RegisterDone(this, EventArgs.Empty);
            }
            else
            {
                //  if we had an error on registering, we need to display them in the UI
                RefreshRegistrationErrors();
            }
        }

        /// <summary>
        /// Builds the five question options, with values 1 to 5 and texts taken from the UI string
        /// resources. The selected value is what gets posted as question-id.
        /// </summary>
        private void CreateSecurityQuestions()
        {
            List<OptionViewModel<int>> options = new List<OptionViewModel<int>>();

            options.Add(new OptionViewModel<int>(JalreRio.Bookshelf.Base.UIAssets.GetString("SecurityQuestion1"), 1));
            options.Add(new OptionViewModel<int>(JalreRio.Bookshelf.Base.UIAssets.GetString("SecurityQuestion2"), 2));
            options.Add(new OptionViewModel<int>(JalreRio.Bookshelf.Base.UIAssets.GetString("SecurityQuestion3"), 3));
            options.Add(new OptionViewModel<int>(JalreRio.Bookshelf.Base.UIAssets.GetString("SecurityQuestion4"), 4));
            options.Add(new OptionViewModel<int>(JalreRio.Bookshelf.Base.UIAssets.GetString("SecurityQuestion5"), 5));

            this.fSecurityQuestions = new ReadOnlyCollection<OptionViewModel<int>>(options);
        }

        /// <summary>
        /// Returns true when errors exist, which is the opposite sense from "ok". For example, an
        /// empty dictionary gives Count 0, so it returns false and RegisterUserExecute goes on to
        /// send.
        /// </summary>
        private bool RefreshRegistrationErrors()
        {
            this.RegistrationErrors.Clear();
            foreach (string fieldName in fErrorDictionary.Keys)
            {
                // Each entry pairs a field's message with its dictionary key. The list order
                // follows the dictionary's enumeration, not the order of the form.
                this.RegistrationErrors.Add(new OptionViewModel<string>(fErrorDictionary[fieldName], fieldName));

            }

            // Setting this property raises a notification only when the error state flips.
            HasRegistrationErrors = this.RegistrationErrors.Count > 0; ;
            return HasRegistrationErrors;
        }

        /// <summary>
        /// Null, empty and whitespace-only input all count as empty. For example, "   " trims to an
        /// empty string and returns true.
        /// </summary>
        private bool FieldIsEmpty(string value)
        {
            if (String.IsNullOrEmpty(value))
                return true;
            if (String.Empty.Equals(value.Trim()))
                return true;

            return false;
        }

        /// <summary>
        /// Shows a warning dialog whose title is the caption and whose instruction text is the
        /// message. All server and network failures in this class are reported through here.
        /// </summary>
        private void NotifyError(string msg, string caption)
        {
            ViewManager.Show(new MessageViewModel()
            {
                Title = caption,
                CancelText = String.Empty,
                Description = String.Empty,
                Instruction = msg,
                Image = ImageResource.Instance.WarningIcon32,
                ImageAltText = JalreRio.Bookshelf.Base.UIAssets.GetString("WarningIcon")
            });
        }

        /// <summary>
        /// Runs the six client-side rules without touching any values. Organization and
        /// RedemptionCode have no rule.
        /// </summary>
        private void ValidateAll()
        {
            ValidateFirstName();
            ValidateLastName();
            ValidateEmail();
            ValidatePassword();
            ValidatePasswordConfirm();
            ValidateSecurityAnswer();
        }

        /// <summary>
        /// Each validator passes null when its field is fine, and that null removes the field's
        /// entry from the dictionary.
        /// </summary>
        private void ValidateFirstName()
        {
            string errorMessage = null;

            if (FieldIsEmpty(FirstName))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationFirstName");

            FirstNameMessage = errorMessage;
        }

        private void ValidateLastName()
        {
            string errorMessage = null;


            if (FieldIsEmpty(LastName))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationLastName");

            LastNameMessage = errorMessage;
        }

        private void ValidateEmail()
        {
            string errorMessage = null;

            if (FieldIsEmpty(Email))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationEmail");

            EmailMessage = errorMessage;
        }

        private void ValidatePassword()
        {
            string errorMessage = null;

            if (FieldIsEmpty(Password))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationPassword");

            PasswordMessage = errorMessage;
        }

        /// <summary>
        /// The empty check takes precedence over the match check. Comparison uses the trimmed
        /// values and is case-sensitive: "abc " and "abc" match, but "abc" and "ABC" give the
        /// mismatch message.
        /// </summary>
        private void ValidatePasswordConfirm()
        {
            string errorMessage = null;

            if (FieldIsEmpty(PasswordConfirm))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationPassConfirm");
            else if (!PasswordConfirm.Equals(Password))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationPassMismatch");

            PasswordConfirmMessage = errorMessage;
        }

        private void ValidateSecurityAnswer()
        {
            string errorMessage = null;

            if (FieldIsEmpty(SecurityAnswer))
                errorMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationValidationSecurityQuestion");

            SecurityAnswerMessage = errorMessage;
        }

        /// <summary>
        /// Removing before adding avoids the exception that Dictionary.Add throws on a duplicate
        /// key. A null message simply clears the entry, while any other message, even an empty one,
        /// is stored.
        /// </summary>
        private void SetErrorForField(String field, String msg)
        {
            // check and see if we have a meg already, and remove if we do.
            if (fErrorDictionary.ContainsKey(field))
                fErrorDictionary.Remove(field);

            // if there was a meg sent in, add it to the dictonary
            if (msg != null)
                fErrorDictionary.Add(field, msg);

            //let anyone binding know that the propert values have changed
            OnPropertyChanged(field + "Message");
            // The notified names are built by suffixing the field name, so "FirstName" yields
            // "FirstNameMessage" and "FirstNameIsValid". Renaming those properties without
            // changing the keys would silently stop the bindings from updating.
            OnPropertyChanged(field + "IsValid");
        }

        /// <summary>
        /// A missing key gives an empty string rather than null, so callers can call Equals on the
        /// result.
        /// </summary>
        private string GetErrorForField(String field)
        {
            if (fErrorDictionary.ContainsKey(field))
                return fErrorDictionary[field];
            else
                return string.Empty;
        }

        /// <summary>
        /// Validity means the stored text is empty. A stored empty message therefore counts as
        /// valid, even though it would still appear in RegistrationErrors.
        /// </summary>
        private bool FieldIsValid(String field)
        {
            String errorMsg = GetErrorForField(field);

            // if there's no message, then that field is valid
            if (errorMsg.Equals(string.Empty))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Builds the request body as an XML document with a single root element named user and one
        /// child element per form value. The getters are used, so every value is trimmed and never
        /// null.
        /// </summary>
        private string CreatePostData()
        {
            // create an xml document to hold the xml post data

            XmlDocument XmlDoc = new XmlDocument();

            //Create the xml declaration and add it to the document
            XmlDeclaration Xdecl = XmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            // The declaration is created first and then placed at the front of the document.
            XmlElement UserNode = XmlDoc.CreateElement("user");
            // The document has no element yet, so the reference node is null and the declaration
            // is inserted as the first child. The user element is appended after it.
            XmlDoc.InsertBefore(Xdecl, XmlDoc.DocumentElement);//add the declaration before the documents outer element.
            XmlDoc.AppendChild(UserNode);//add the outer element to the document

            //add the nodes to the document
            XmlElement EmailNode = XmlDoc.CreateElement("email");
            // Text nodes escape markup characters when the document is saved, so user input cannot
            // alter the element structure.
            EmailNode.AppendChild(XmlDoc.CreateTextNode(this.Email));
            UserNode.AppendChild(EmailNode);

            XmlElement PasswordNode = XmlDoc.CreateElement("password");
            PasswordNode.AppendChild(XmlDoc.CreateTextNode(this.Password));
            UserNode.AppendChild(PasswordNode);

            XmlElement FirstNameNode = XmlDoc.CreateElement("first-name");
            FirstNameNode.AppendChild(XmlDoc.CreateTextNode(this.FirstName));
            UserNode.AppendChild(FirstNameNode);

            XmlElement LastNameNode = XmlDoc.CreateElement("last-name");
            LastNameNode.AppendChild(XmlDoc.CreateTextNode(this.LastName));
            UserNode.AppendChild(LastNameNode);

            XmlElement SecurQuestionNode = XmlDoc.CreateElement("question-id");
            // The selected option's integer value is sent as text, for example "1" for the default
            // question.
            SecurQuestionNode.AppendChild(XmlDoc.CreateTextNode(this.SecurityQuestion.GetValue().ToString()));
            UserNode.AppendChild(SecurQuestionNode);

            XmlElement SecurAnswerNode = XmlDoc.CreateElement("question-response");
            SecurAnswerNode.AppendChild(XmlDoc.CreateTextNode(this.SecurityAnswer));
            UserNode.AppendChild(SecurAnswerNode);

            XmlElement PromotionsOfferNode = XmlDoc.CreateElement("promote-option");
            // Booleans are encoded as "1" for true and "0" for false.
            PromotionsOfferNode.AppendChild(XmlDoc.CreateTextNode((this.PromotionsOffer ? "1" : "0")));
            UserNode.AppendChild(PromotionsOfferNode);

            XmlElement SurveyOfferNode = XmlDoc.CreateElement("survey-option");
            SurveyOfferNode.AppendChild(XmlDoc.CreateTextNode((this.SurveyOffer ? "1" : "0")));
            UserNode.AppendChild(SurveyOfferNode);

            //add the redemption code if one was entered
            string redeemCode = this.RedemptionCode;
            // The RedemptionCode getter never returns null, so Equals is safe here. An empty code
            // leaves the element out.
            if (!redeemCode.Equals(string.Empty))
            {
                XmlElement RedeemCodeNode = XmlDoc.CreateElement("redemption-code");
                RedeemCodeNode.AppendChild(XmlDoc.CreateTextNode(redeemCode));
                UserNode.AppendChild(RedeemCodeNode);
            }

            //add the bundle name if we have one
            string bundleName = MAssetManager.Instance.BundleName;
            // This uses the same non-empty test as the constructor's IsBundle check, and reads the
            // bundle name again at submit time.
            if (bundleName != null && !bundleName.Equals(String.Empty))
            {
                XmlElement BundleCodeNode = XmlDoc.CreateElement("bundle");
                BundleCodeNode.AppendChild(XmlDoc.CreateTextNode(bundleName));
                UserNode.AppendChild(BundleCodeNode);
            }

            // Unlike the redemption code, this element is always sent, and it is empty when no
            // organization was entered.
            XmlElement AffiliateNode = XmlDoc.CreateElement("affiliate");
            AffiliateNode.AppendChild(XmlDoc.CreateTextNode(this.Organization));
            UserNode.AppendChild(AffiliateNode);

            //Build the outgoing string
            //create a temporary memory stream to save the xml so we can read it back out in a  formatted way
            MemoryStream mStreamObj = new MemoryStream();
            //Create an XmlTextWriter object using the memory stream object
            XmlTextWriter MyXTWObj = new XmlTextWriter(mStreamObj, Encoding.UTF8);
            //optionally set the indentation properties
            MyXTWObj.Formatting = Formatting.Indented;
            //save the xml document to the string
            XmlDoc.Save(MyXTWObj);
            // Writing leaves the stream positioned at its end. Rewinding lets the reader return
            // the whole document.
            mStreamObj.Position = 0;

            // Create as a string stream reader, so that we can return the contents of the xml document as a string
            StreamReader myStream = new StreamReader(mStreamObj);

            // get the formatted string
            string postDataString = myStream.ReadToEnd();
            // Trimming removes any whitespace around the indented output before it becomes the
            // post body.
            return postDataString.Trim();
        }


        /// <summary>
        /// Returns true only when the reply parsed and its root is not an error-response. Error
        /// replies and any exception return false, after their errors have been recorded or shown.
        /// </summary>
        private bool ProcessRegistrationResponse(string inXML)
        {
            // Starts as success and is turned false only by an error root or an exception.
            bool registered = true;

            try
            {
                System.Diagnostics.Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceInfo,
                    "Register response:\n\n" + inXML, JalreRio.Bookshelf.Base.Constants.Info);

                // All client-side errors are dropped before parsing. After a failed reply, the
                // dictionary holds only what the server reported, until fields are edited again.
                // This clear raises no property notifications.
                fErrorDictionary.Clear();

                XmlDocument webResultDoc = new XmlDocument();
                // With no resolver, loading the reply does not fetch any external resource that
                // the XML refers to.
                webResultDoc.XmlResolver = null;
                webResultDoc.LoadXml(inXML);

                XmlNode rootElement = webResultDoc.DocumentElement;
                // A reply that loads but has no root element is turned into an exception, so the
                // catch below reports it as a failure.
                if (rootElement == null)
                    throw new Exception("No XML response from the server.");


                // first, check to make sure there weren't any errors in registering

                if (rootElement.Name.Equals("error-response"))
                {
                    // Any error root means failure, whichever branch below handles the details.
                    registered = false;

                    // we could have some errors, so print those out
                    XmlNodeList errorCodeNodes = webResultDoc.GetElementsByTagName("error-code");
                    // Only the first error-code element is used. If there is none, the indexer
                    // yields null and the property access throws, which the catch turns into a
                    // failed registration.
                    XmlNode errorCodeNode = errorCodeNodes[0];

                    if (errorCodeNode.InnerText.Equals("465")) // invalid registration
                    {
                        string genericMessage = null;

                        // Field names and messages are matched by position, so the i-th field uses
                        // the i-th message. The loop is bounded by the field count only.
                        XmlNodeList fields = rootElement.SelectNodes("error/field");
                        XmlNodeList messages = rootElement.SelectNodes("error/message");

                        for (int i = 0; i < fields.Count; ++i)
                        {
                            // The keys here are the server's element names from CreatePostData,
                            // mapped back to the view model's field properties. Each known field
                            // gets its message in the error dictionary.
                            switch (fields[i].InnerText)
                            {
                                case "first-name":
                                    this.FirstNameMessage = messages[i].InnerText;
                                    break;
                                case "last-name":
                                    this.LastNameMessage = messages[i].InnerText;
                                    break;
                                case "email":
                                    this.EmailMessage = messages[i].InnerText;
                                    break;
                                case "password":
                                    this.PasswordMessage = messages[i].InnerText;
                                    break;
                                case "question-response":
                                    this.SecurityAnswerMessage = messages[i].InnerText;
                                    break;
                                case "affiliate":
                                    this.OrganizationMessage = messages[i].InnerText;
                                    break;
                                // A field name not in the list is traced and kept as a general
                                // message. When several are unknown, the last one overwrites the
                                // earlier ones.
                                default:
                                    Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceError,
                                        "Registration failed with reason:\n" + messages[i].InnerText, 
                                        JalreRio.Bookshelf.Base.Constants.Exceptions);
                                    genericMessage = messages[i].InnerText;
                                    break;
                            }
                        }

                        // Only unknown-field messages produce a dialog. Known fields show their
                        // errors next to the form.
                        if (genericMessage != null)
                            this.NotifyError(genericMessage, JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationErrorCaption"));
                    }
                    else if (errorCodeNode.InnerText.Equals("464")) // email must be unique
                    {
                        // Replaces any message already recorded for the email field with the
                        // resource text.
                        this.EmailMessage = JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationDuplicateEmail");
                    }
                    else
                    {
                        // The text for other error codes comes from the first error-text element,
                        // falling back to the first error-msg element.
                        XmlNodeList errorTextNodes = webResultDoc.GetElementsByTagName("error-text");
                        XmlNode contextErrorNode = errorTextNodes[0];

                        if (contextErrorNode == null) //if we couldn't find an error text node, try the normal one
                        {
                            errorTextNodes = webResultDoc.GetElementsByTagName("error-msg");
                            contextErrorNode = errorTextNodes[0];
                        }

                        // If neither element exists, contextErrorNode is null here. The resulting
                        // exception is caught and its message is shown instead.
                        this.NotifyError(contextErrorNode.InnerText, JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationErrorCaption"));
                    }
                }
                else // the response must have been valid
                {
                    // save the licensing credentials
                    JalreRio.Bookshelf.Base.LicenseService.Instance.SaveCredentials(this.Email, this.Password);

                    // Credentials are saved just before this line, for any non-error reply. The
                    // library data is then taken from the root itself when it is named library,
                    // otherwise from each direct child named library.
                    if (rootElement.Name.Equals("library"))
                    {
                        MAssetDownload.Instance.AddDownloadsFromXML(rootElement.OuterXml);
                    }
                    else if (rootElement.HasChildNodes)
                    {
                        // now check for purchased books or subscriptions to process
                        foreach (XmlNode node in rootElement.ChildNodes)
                        {
                            if (node.Name.Equals("library"))
                                MAssetDownload.Instance.AddDownloadsFromXML(node.OuterXml);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A malformed reply, a missing element or a failure to save or queue downloads all
                // end here as a failed registration, and the exception message is shown.
                registered = false;
                Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceError,
                        ex.ToString() + "\n" + ex.StackTrace, JalreRio.Bookshelf.Base.Constants.Exceptions);
                this.NotifyError(ex.Message, JalreRio.Bookshelf.Base.UIAssets.GetString("RegistrationErrorCaption"));
            }

            // False tells OnAsyncCallSuccess to refresh RegistrationErrors instead of raising
            // RegisterDone.
            return registered;
        }

        /// <summary>
        /// Closing the view aborts an in-flight request and drops the reference. Later busy checks
        /// then see no request.
        /// </summary>
        protected override void OnViewClosed()
        {
            if (fWebPost != null && fWebPost.Busy)
            {
                //abort the web call
                fWebPost.CancelAsyncTask();
                // Cleared only in this path. After the cancel command, the reference stays and its
                // Busy flag decides later checks.
                fWebPost = null;
            }
        }

        #endregion

        #region PropertyChangedEventArgs members

        /// <summary>
        /// Each change-args instance is static, so it is created once per type and shared by every
        /// instance. The setters pass these prebuilt arguments instead of building new ones.
        /// </summary>
        private static PropertyChangedEventArgs fFirstNameChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.FirstName);
        private string fFirstName;

        private static PropertyChangedEventArgs fLastNameChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.LastName);
        private string fLastName;

        private static PropertyChangedEventArgs fEmailChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.Email);
        private string fEmail;

        private static PropertyChangedEventArgs fPasswordChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.Password);
        private string fPassword;

        private static PropertyChangedEventArgs fPasswordConfirmChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.PasswordConfirm);
        private string fPasswordConfirm;

        private static PropertyChangedEventArgs fOrganizationChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.Organization);
        private string fOrganization;

        private static PropertyChangedEventArgs fSecurityAnswerChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.SecurityAnswer);
        private string fSecurityAnswer;

        private static PropertyChangedEventArgs fRedemptionCodeChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.RedemptionCode);
        private string fRedemptionCode;

        /// <summary>
        /// IsBusy, SecurityQuestion and HasRegistrationErrors use the same shared arguments but
        /// keep their backing fields elsewhere in the class.
        /// </summary>
        private static PropertyChangedEventArgs fIsBusyChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.IsBusy);

        private static PropertyChangedEventArgs fSecurityQuestionChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.SecurityQuestion);

        private static PropertyChangedEventArgs fHasRegistrationErrorsChangedEventArgs = ObservableHelper.CreateArgs<RegistrationViewModel>(x => x.HasRegistrationErrors);


        #endregion
    }
}
