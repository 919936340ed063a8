/*
 * Fetches the service locations from the web when created and hands them to the app's shared
 * settings. The constructor starts a WebGetLocations fetch and subscribes to network-availability
 * changes, so a fetch that left no landing URL is retried when the network returns. OnViewClosed
 * removes that subscription. When a fetch finishes, OnLocationsInitialized copies each non-empty
 * URL into Brand, DORREZOServices, MBookshelfServices or LandingUri, then checks for a pending
 * crash report.
 */
using System;
using System.Windows;

using static JalreRio.Bookshelf.Base.Constants;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    internal class LocationsViewModel : ViewModelBase
    {
        /// <summary>
        /// The fetch in flight; LoadWebLocations replaces it on each call, and with a network IP
        /// its Busy flag keeps a second fetch from starting.
        /// </summary>
        WebGetLocations fWebInitLoc = null;

        /// <summary>
        /// The constructor sets this to about:blank, so the setter's Equals call has a non-null
        /// target.
        /// </summary>
        string fLandingUri = null;

        public LocationsViewModel() : base() {
            fWebInitLoc = new WebGetLocations();
            fLandingUri = "about:blank";
            this.LoadWebLocations();
            // Subscribed after the first load is started; because the event is static, it holds
            // this view model until OnViewClosed removes the handler.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(this.OnNetworkAvailabilityChanged);
        }

        void OnNetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e) {
            // Reloads only while LandingUri is null, empty or still the about:blank set in the
            // constructor. A successful load sets a landing URL and stops further reloads.
            if( (string.IsNullOrEmpty(LandingUri) || LandingUri == "about:blank") && SystemProfile.HasNetworkIP ) {
                this.LoadWebLocations();
            }
        }

        public string LandingUri {
            get {
                return fLandingUri;
            }
            set {
                // An unchanged value returns early, so bindings see PropertyChanged only when the
                // landing URL actually changes.
                if (fLandingUri.Equals(value))
                {
                    return;
                }
                fLandingUri = value;
                OnPropertyChanged("LandingUri");
            }
        }

        #region private methods
        /// <summary>
        ///  We should go out on the Web the first time/launch and set services locations, default or otherwise
        /// </summary>
        private void LoadWebLocations() {
            // The handler is moved from the old instance to the new one, so a late completion of
            // the old fetch no longer reaches OnLocationsInitialized.
            if( SystemProfile.HasNetworkIP ) {
                if( fWebInitLoc.Busy ) {
                    return;
                }
                fWebInitLoc.LocationsLoaded -= new EventHandler( OnLocationsInitialized );
                fWebInitLoc = new WebGetLocations();
                fWebInitLoc.LocationsLoaded += new EventHandler( OnLocationsInitialized );
                fWebInitLoc.AsyncGetLocations( DORREZOServices.LocationsHREF );
            } else {
                // Without a network IP a fetch is still started on a fresh instance, with no Busy
                // check and no handler removed from the old one.
                fWebInitLoc = new WebGetLocations();
                fWebInitLoc.LocationsLoaded += new EventHandler( OnLocationsInitialized );
                fWebInitLoc.AsyncGetLocations( DORREZOServices.LocationsHREF );
            }
        }


        private void OnLocationsInitialized( object sender, EventArgs e ) {
            WebGetLocations webLocationsVM = sender as WebGetLocations;

            System.Diagnostics.Trace.WriteLineIf(TSwitch.TraceVerbose, "Locations Initialized:", Constants.Verbose);

            // Each location is applied only when non-empty, so an answer that carries only HelpURL
            // changes Brand.Instance.HelpHREF and keeps every other location as it was.
            if( !String.IsNullOrEmpty( webLocationsVM.LandingURL) ) {
                // Setting the property raises PropertyChanged, and a real URL here stops
                // OnNetworkAvailabilityChanged from loading again.
                this.LandingUri = webLocationsVM.LandingURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.HelpURL) ) {
                Brand.Instance.HelpHREF = webLocationsVM.HelpURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.OnlineURL) ) {
                MBookshelfServices.Instance.SetOnlineBaseURL( webLocationsVM.OnlineURL);
            }
            if( !String.IsNullOrEmpty( webLocationsVM.NotesURL) ) {
                DORREZOServices.NotesBaseHREF = webLocationsVM.NotesURL;
                //to make sure sharing is sent at startup after internet connection is restablished
                NoteSharingService.Instance.CheckSharingTimer();
            }
            if( !String.IsNullOrEmpty( webLocationsVM.StoreURL ) ) {
                DORREZOServices.StoreBaseHREF = webLocationsVM.StoreURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.CrashURL ) ) {
                Brand.Instance.CrashHREF = webLocationsVM.CrashURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.SupportURL ) ) {
                Brand.Instance.SupportHREF = webLocationsVM.SupportURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.UserURL ) ) {
                DORREZOServices.AccountHREF = webLocationsVM.UserURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.ForgotURL ) ) {
                DORREZOServices.ForgotHREF = webLocationsVM.ForgotURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.PrivacyURL ) ) {
                DORREZOServices.PrivacyPolicyHREF = webLocationsVM.PrivacyURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.FeedbackURL ) ) {
                DORREZOServices.FeedbackHREF = webLocationsVM.FeedbackURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.BuyBookURL ) ) {
                DORREZOServices.BuyBookHREF = webLocationsVM.BuyBookURL;
            }
            if( !String.IsNullOrEmpty( webLocationsVM.ActivationHelpURL ) ) {
                DORREZOServices.ActivationHelpHREF = webLocationsVM.ActivationHelpURL;
            }

            // if there's been an error, the user can attempt to send their report 
            // with the resolved crash URL (the app can't do this automatically
            // because we don't know if the service locations web call will succeed).
            CrashReportService.CheckForErrorReport();
        }
        #endregion


        protected override void OnViewClosed()
        {
            base.OnViewClosed();
            // A new delegate for the same method and target compares equal to the one added in the
            // constructor, so this removes that subscription.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(this.OnNetworkAvailabilityChanged);
        }





    }//End LocationsViewModel
}//ViewModel
