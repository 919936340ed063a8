using System;
using System.Windows.Threading;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;
using Xunit;

// The program's services are process-wide singletons (service addresses, credentials, engine state).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalreRio.Bookshelf.Tests
{
	// The shell services App starts. CrashReportService and HttpRequestService can't run
	// under Mono: ExitOnError and DoPostCrashReport use MessageBox/App, and HttpServiceCall's base takes
	// Application.Current's dispatcher; they are followed through the code instead.
	public class AppServicesTests
	{
		/// <summary>Runs this thread's dispatcher until done or the time is up.</summary>
		static void Pump(int ms, Func<bool> done = null)
		{
			var frame = new DispatcherFrame();
			DateTime until = DateTime.Now.AddMilliseconds(ms);
			var check = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
			check.Tick += (s, e) => frame.Continue = !(done != null && done() || DateTime.Now > until);
			check.Start();
			Dispatcher.PushFrame(frame);
			check.Stop();
		}

		[Fact]
		public void ShippedEULAIsOfferedOnTheFirstRunAndNotAgainOnceAccepted()
		{
			MViewerPrefs.Instance.SetValue("startup.eula_done", false);	// a run before this one may have accepted it
			EULAViewModel first = new EULAViewModel();	// App.CheckEULA shows the dialog when it exists and is not accepted
			Assert.True(first.EULAExists);
			Assert.False(first.EULAAccepted);
			first.AcceptEULA();
			Assert.True(new EULAViewModel().EULAAccepted);
		}

		[Fact]
		public void SharingTimerRunsTheNotesTasksOnTheEnginesRequestButNeverForAnUnregisteredUser()
		{
			NoteSharingService sharing = NoteSharingService.Instance;	// its timer ticks on this thread's dispatcher
			MMarkerDatabase db = MMarkerDatabase.Instance;
			int ready = 0, started = 0;
			EventHandler<EventArgs> onReady = (s, e) => ready++, onStarted = (s, e) => started++;
			db.WebServiceReady += onReady;
			db.WebServiceStarted += onStarted;
			try
			{
				Assert.False(LicenseService.Instance.RegisteredWithAuthToken);
				sharing.CheckSharingTimer();
				Pump(1200);
				Assert.Equal(0, ready);		// no licence: the timer stays off

				db.SyncingOn = true;		// each change of the setting makes the engine ask for a run (WebServiceRunTasks)
				db.SyncingOn = false;
				Pump(8000, () => started == 1);
				// The first tick initialises the tasks, the one 5 s later runs them.
				Assert.Equal(1, ready);
				Assert.Equal(1, started);
			}
			finally
			{
				db.WebServiceReady -= onReady;
				db.WebServiceStarted -= onStarted;
				db.Quit();
			}
		}
	}
}
