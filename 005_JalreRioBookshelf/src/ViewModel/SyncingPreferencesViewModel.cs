/*
 * View model for the syncing preferences page: it shows whether the licence is registered with an
 * auth token and holds the syncing on/off choice. SetSyncStatus reads the syncing flag from
 * MMarkerDatabase and the registration state from LicenseService. It runs on Load and again
 * whenever LicenseService raises CredentialsChanged. Save writes IsSyncingOn back to
 * MMarkerDatabase and, when it is on, clears the syncing prompt. UpdateLicenseCommand asks the App
 * to update the licence.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;
using JalreRio.Bookshelf.Base;

#endregion

namespace JalreRio.Bookshelf.ViewModel
{
    public class SyncingPreferencesViewModel : PreferencePageViewModel
    {
        /// <summary>
        /// Built once per type and reused for every notification, so no event args are allocated on
        /// each change.
        /// </summary>
        private static PropertyChangedEventArgs sfIsRegisteredChangedEventArgs = ObservableHelper.CreateArgs<SyncingPreferencesViewModel>(x => x.IsRegistered);
        private static PropertyChangedEventArgs sfRegisteredLabelChangedEventArgs = ObservableHelper.CreateArgs<SyncingPreferencesViewModel>(x=>x.RegisteredLabel);

        private string fRegisteredLabel;
        private bool fIsRegistered;

        #region Commands
        private RelayCommand fUpdateLicenseCommand;
        #endregion // Commands

        public SyncingPreferencesViewModel()
        {
            Image = ImageResource.Instance.Syncing32;
            Label = UIAssets.GetString("Syncing");

            // Subscribed through MakeWeak with a lambda that removes the handler, so credential
            // changes refresh the label while this page exists.
            LicenseService.Instance.CredentialsChanged += EventHandlerUtils.MakeWeak<EventArgs>(OnCredentialsChanged, eh => LicenseService.Instance.CredentialsChanged -= eh);
        }

        private void OnCredentialsChanged(object sender, EventArgs e)
        {
            SetSyncStatus();
        }

        /// <summary>
        /// Plain auto-property with no change notification. SetSyncStatus sets it and Save reads
        /// it.
        /// </summary>
        public bool IsSyncingOn
        {
            get;
            set;
        }

        public bool IsRegistered
        {
            get
            {
                return fIsRegistered;
            }
            set
            {
                // Raises PropertyChanged only when the value really changes.
                if (value != fIsRegistered)
                {
                    fIsRegistered = value;
                    NotifyPropertyChanged(sfIsRegisteredChangedEventArgs);
                }
            }
        }
        public string SyncNotesLabel
        {
            get { return Brand.Instance.SyncNotesLabel; }
        }

        public string RegisteredLabel
        {
            get
            {
                return fRegisteredLabel;
            }
            set
            {
                // Null is ignored and the old label is kept, and a label equal to the current one
                // raises nothing.
                if (value != null && !value.Equals(fRegisteredLabel))
                {
                    fRegisteredLabel = value;
                    NotifyPropertyChanged(sfRegisteredLabelChangedEventArgs);
                }
            }
        }

        public ICommand UpdateLicenseCommand
        {
            get 
            {
                // Created lazily on first read and reused afterwards.
                if (fUpdateLicenseCommand == null)
                    fUpdateLicenseCommand = new RelayCommand((param) => this.UpdateLicense());

                return fUpdateLicenseCommand;
            }
        }

        private void UpdateLicense()
        {
            ((App)(Application.Current)).UpdateLicense(false);
        }

        private void SetSyncStatus()
        {
            IsSyncingOn = MMarkerDatabase.Instance.SyncingOn;

            // When registered, the name is FirstName, a space and LastName, shown with the service
            // e-mail. For first name "X" and last name "Y" the name is "X Y".
            if (LicenseService.Instance.RegisteredWithAuthToken)
            {
                RegisteredLabel = String.Format(UIAssets.GetString("SyncStatusActive"),
                                                MAssetManager.Instance.FirstName + " " + MAssetManager.Instance.LastName,
                                                LicenseService.Instance.Email);
                IsRegistered = true;
            }
            else
            {
                RegisteredLabel = UIAssets.GetString("SyncStatusUpdateLicense");
                IsRegistered = false;
            }
        }

        protected override void Load()
        {
            base.Load();
            // Runs after base.Load, so the status shown is read fresh each time the page loads.
            SetSyncStatus(); 
        }

        public override void Save()
        {
            base.Save();
            // The prompt flag is only ever cleared here; turning syncing off leaves
            // ShowSyncingPrompt unchanged.
            MMarkerDatabase.Instance.SyncingOn = IsSyncingOn;
            if (IsSyncingOn)
                MMarkerDatabase.Instance.ShowSyncingPrompt = false;
        }
    }
}
