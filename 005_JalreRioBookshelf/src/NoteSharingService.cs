//
//  NoteSharingService - maintenance service for user's notes (sharing, conflicts and resolution)
//

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// NoteSharingService - maintenance service for user's notes (sharing, conflicts and resolution)
    /// Implements a singleton pattern
    /// </summary>
    public sealed class NoteSharingService : IDisposable
    {
        #region Static Fields

        /// <summary>
        /// The instance of <c>NoteSharingService</c> for the current process
        /// </summary>
        static readonly NoteSharingService fInstance = new NoteSharingService();

        #endregion // Static Fields

        #region Instance Fields

        DispatcherTimer fSharingTimer;

        Boolean fInitialized;

        Boolean fDisposed;

        #endregion // Instance Fields

        #region Constructors

        /// <summary>
        /// non-sharable ctor
        /// </summary>
        NoteSharingService()
        {
            fInitialized = false;

            // web service conflict
            MMarkerDatabase.Instance.WebServiceConflict += EventHandlerUtils.MakeWeak<MNoteSharingConflicts>(
                new EventHandler<MNoteSharingConflicts>(OnSharingConflict),
                new UnregisterCallback<MNoteSharingConflicts>(eh => 
								{ MMarkerDatabase.Instance.WebServiceConflict -= eh; } ));

            // run sharing tasks
            MMarkerDatabase.Instance.WebServiceRunTasks += EventHandlerUtils.MakeWeak<EventArgs>(
                new EventHandler<EventArgs>(OnRunSharingTasks),
                new UnregisterCallback<EventArgs>(eh => 
								{ MMarkerDatabase.Instance.WebServiceRunTasks -= eh; } ));
           
            fSharingTimer = new DispatcherTimer();
            // The first tick comes after one second and takes the initialization branch.
            fSharingTimer.Interval = TimeSpan.FromMilliseconds(1000);
            fSharingTimer.Tick += new EventHandler( RunSharingTasksTimerTick );
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The instance of <c>NoteSharingService</c>
        /// </summary>
        public static NoteSharingService Instance
        {
            get { return fInstance; }
        }

        #endregion // Properties


        #region Instance Methods

        public void CheckSharingTimer()
        {
            try {
                Boolean runSharing = true;

                // Find out if local user is enabled for sharing via app config setting 
                String sharingEnabledStatus = null;
                if (System.Configuration.ConfigurationManager.AppSettings.Count > 0) {
                    sharingEnabledStatus = System.Configuration.ConfigurationManager.AppSettings["Sharing"];
                }
                // Only the exact, case-sensitive value "Disabled" turns sharing off. A missing key
                // or any other value leaves it on.
                if (sharingEnabledStatus != null && sharingEnabledStatus.Equals( "Disabled" )) {
                    runSharing = false;
                    Trace.WriteLineIf( Constants.TSwitch.TraceInfo, "Run sharing tasks disabled via app config.", Constants.Info );
                }

                // Determine if sharing timer should be set based in part on if local user is registered
                if (!LicenseService.Instance.RegisteredWithAuthToken) {
                    // An unregistered user disables sharing even when the config allows it.
                    runSharing = false;
                }

                DORREZOServices.NotesBaseHREF.Equals( string.Empty );

                // Start or stop the timer based upon sharable status ( and connectivity status ) 
                if (fSharingTimer.IsEnabled && !runSharing) {
                    fSharingTimer.Stop();
                }
                else if (!fSharingTimer.IsEnabled && runSharing) {
                    fSharingTimer.Start();
                }
            } 
            catch (Exception e) {
                Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

       /// <summary>
        /// processes a sharing timer "Tick"
        /// </summary>
        /// <param name="sender">The object initiating the event</param>
        /// <param name="e">event details</param>
        void RunSharingTasksTimerTick( object sender, EventArgs e )
        {
            try {
                // Stopping first means the next tick is timed from the end of this one, at
                // whatever interval is chosen below. If anything below throws, the catch never
                // reaches the restart, so the timer stays stopped until CheckSharingTimer or a run
                // request starts it again.
                fSharingTimer.Stop();
                if (SystemProfile.HasNetworkIP) {
                    // fInitialized is set only on a tick with a network address, so offline ticks
                    // never count as initialization.
                    if (fInitialized) 
                    {
                        MMarkerDatabase.Instance.RunSharingTasks();
                        // After each run the database picks the next interval from its own task
                        // state.
                        fSharingTimer.Interval = TimeSpan.FromMilliseconds( MMarkerDatabase.Instance.BestTaskInterval );
                        Trace.WriteLineIf( Constants.TSwitch.TraceInfo, "Run sharing tasks. Next interval set to: " + fSharingTimer.Interval, Constants.Info );
                    }
                    else {
                        // Give user 5 seconds to finish authenticating ( maybe personalized license modification), then start
                        // sharing tasks. We run once then set the interval based on the result. ( interval change occurs above ).
                        MMarkerDatabase.Instance.InitSharingTasks();
                        // The first tick that sees a network only initializes. The first real run
                        // follows 5 s later, and from then on the database sets the pace.
                        fSharingTimer.Interval = TimeSpan.FromMilliseconds( 5000 );
                        fInitialized = true;
                        Trace.WriteLineIf( Constants.TSwitch.TraceInfo, "Run sharing tasks initialized. Next interval set to: " + fSharingTimer.Interval, Constants.Info );
                    }
                }
                // Sharing not active or no network IP
                else {
                    // the following turns off the trace message for subsequent tics
                    if (fSharingTimer.Interval.TotalMilliseconds < 15000) {
                        Trace.WriteLineIf( Constants.TSwitch.TraceInfo, "Run sharing tasks. No Network IP or no personalized license.", Constants.Info );
                    }
                    fSharingTimer.Interval = TimeSpan.FromMilliseconds( 15000 );
                }
                fSharingTimer.Start();
            }
            catch (Exception exc) {
                Trace.WriteLineIf( Constants.TSwitch.TraceError, exc.ToString() + "\n" + exc.StackTrace, Constants.Exceptions );
            }
        }

        /// <summary>
        /// processes a sharing request
        /// </summary>
        /// <param name="sender">The object initiating the event</param>
        /// <param name="e">event details</param>
        void OnRunSharingTasks( object sender, EventArgs e )
        {
            fSharingTimer.Stop();
            // A run request replaces any pending interval with half a second. If initialization
            // has not happened yet, that tick initializes instead of running the tasks.
            fSharingTimer.Interval = TimeSpan.FromMilliseconds( 500 );
            Trace.WriteLineIf( Constants.TSwitch.TraceInfo, "Run sharing tasks request. Next interval adjusted to: " + fSharingTimer.Interval, Constants.Info );
            fSharingTimer.Start();
        }  

        /// <summary>
        /// processes a web service note sharing conflict
        /// </summary>
        /// <param name="sender">The object initiating the event</param>
        /// <param name="mwsc">event details</param>
        void OnSharingConflict( object sender, MNoteSharingConflicts mwsc )
        {   
            // display the resolution UI
            ViewManager.ShowSharingConflicts( mwsc );
        }

        #endregion // Instance Methods

        #region IDispose Members

        /// <summary>
        /// /// Destructor - a <a href="http://msdn2.microsoft.com/en-us/library/abx35fkw(vs.80).aspx">finalizer</a>
        /// </summary>        
        ~NoteSharingService()
        {
            Dispose( false );
        }

        /// <summary>
        /// see <c>IDisposable.Dispose</c>
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Dispose
        /// </summary>        
        void Dispose( Boolean isDisposing )
        {
            if (fDisposed == false) {
                // The flag is set first, so a later Dispose call or the finalizer does nothing.
                fDisposed = true;

                if (fSharingTimer.IsEnabled) {
                    fSharingTimer.Stop();
                }
                fSharingTimer = null;
            }
        }

        #endregion IDisposable Members
    }
}
