/*
 * Runs a subclass's ExecuteTask on a BackgroundWorker and reports its lifecycle to callers through
 * start, progress, success, error, cancel and end events. Start raises the start notification and
 * then launches the worker. The worker's completion callback picks one outcome, either cancel,
 * error or success, and then raises end. Status flags record the lifecycle and are all cleared
 * together in Reset. Once EndTask has run, those flags silence every event. Application shutdown
 * triggers EndTask, which cancels the task and waits briefly for the worker to stop.
 */
namespace JalreRio.Bookshelf
{
	using JalreRio.Bookshelf.Base;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Threading;
	using System.Windows.Threading;

	public abstract class AsyncTask
	{
		#region AsyncTask REgion

		public delegate void AsyncTaskErrorHandler(object sender, Exception ex);
		public delegate void AsyncTaskProgressHandler(object sender, AsyncTaskProgressEventArgs e);

		/// <summary>
		/// Handlers for all six events are skipped once EndTask has run.
		/// </summary>
		public event EventHandler AsyncTaskStart;
		public event EventHandler AsyncTaskEnd;
		public event EventHandler AsyncTaskSuccess;
		public event AsyncTaskErrorHandler AsyncTaskError;
		public event EventHandler AsyncTaskCanceled;
		public event AsyncTaskProgressHandler AsyncTaskProgress;

		protected Dispatcher fDispatcher;

		/// <summary>
		/// Set by EndTask and cleared only by Reset; while it is set, no event handler is invoked.
		/// </summary>
		protected bool fEndTask;
		protected bool fEnded;
		protected bool fStarted;
		protected bool fComplete;
		protected bool fCanceled;
		protected bool fFailed;
		protected bool fSuccess;
		protected object fTag;

		public static readonly int MAX_RETRY = 5;
		/// <summary>
		/// In milliseconds: shutdown waits up to this long, while Reset waits a tenth of it.
		/// </summary>
		public static readonly int TIMEOUT = 1000;

		private BackgroundWorker fWorker;

		/// <summary>
		/// Reads Application.Current, so it needs a running application; Reset then builds the
		/// first worker.
		/// </summary>
		protected AsyncTask()
		{
			fDispatcher = System.Windows.Application.Current.Dispatcher;
			fDispatcher.ShutdownStarted += new EventHandler(OnShutdownStarted);
			Reset();
		}

		private void OnShutdownStarted(object sender, EventArgs e)
		{
			EndTask(TIMEOUT);
		}

		public bool IsAsyncCallCanceled
		{
			get { return fCanceled; }
		}

		public object Tag
		{
			get { return fTag; }
			set { fTag = value; }
		}

		/// <summary>
		/// False with no worker, before Start, or after the end notification; otherwise it defers
		/// to the worker's own IsBusy.
		/// </summary>
		public bool Busy
		{
			get
			{
				if (fWorker == null)
				{
					return false;
				}
				if (!fStarted || fEnded)
				{
					return false;
				}

				return fWorker.IsBusy;
			}
		}

		/// <summary>
		/// OnNotifyStart sets fStarted before RunWorkerAsync; if the task is already canceled,
		/// fStarted stays unset but the worker still runs.
		/// </summary>
		public void Start()
		{
			OnNotifyStart();
			fWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Marks the task canceled and raises the cancel notification at once, without signalling
		/// the worker; a repeat call, or a call after end, does nothing.
		/// </summary>
		public void CancelAsyncTask()
		{
			if (!fCanceled && ! fEnded)
			{
				fCanceled = true;
				OnNotifyCanceled();
			}
		}

		/// <summary>
		/// Requests worker cancellation, then polls at most ten times, sleeping a tenth of the
		/// timeout each time, and blocks the calling thread meanwhile; with TIMEOUT that is up to
		/// ten 100 ms sleeps, stopping early once the worker is idle.
		/// </summary>
		public void WaitForCallComplete(int millisecondsTimeout)
		{
			if (fWorker != null && fWorker.IsBusy)
			{
				fWorker.CancelAsync();
				int mseconds = millisecondsTimeout / 10;
				for (int i = 0; i < 10 && fWorker.IsBusy; i++)
				{
					Thread.Sleep(mseconds);
				}
			}
		}

		protected abstract void ExecuteTask(object sender, DoWorkEventArgs e);

		/// <summary>
		/// Runs once; fEndTask is set first so later notifications are silenced, then the task is
		/// canceled and the worker gets up to the timeout to stop.
		/// </summary>
		public void EndTask(int millisecondsTimeout)
		{
			if (!fEndTask)
			{
				fEndTask = true;
				CancelAsyncTask();
				WaitForCallComplete(millisecondsTimeout);
			}
		}

		/// <summary>
		/// Each overload packs its arguments into an AsyncTaskProgressState and passes it through
		/// the worker, whose ProgressChanged event leads to OnNotifyProgress.
		/// </summary>
		public void ReportProgress(int pos, int max)
		{
			ReportProgress(new AsyncTaskProgressState(pos, max));
		}

		public void ReportProgress(int pos, int max, string msg)
		{
			ReportProgress(new AsyncTaskProgressState(pos, max, msg));
		}

		public void ReportProgress(float progress, string msg)
		{
			ReportProgress(new AsyncTaskProgressState(progress, msg));
		}

		/// <summary>
		/// A started but unfinished task is ended with a tenth of TIMEOUT (100 ms). The old
		/// worker's handlers are detached so it can no longer raise events here, and a fresh
		/// cancellable, progress-reporting worker replaces it before the flags are cleared.
		/// </summary>
		protected void Reset()
		{
			if (fStarted && !fComplete)
			{
				EndTask(TIMEOUT / 10);
			}

			if (fWorker != null)
			{
				fWorker.RunWorkerCompleted
					-= new RunWorkerCompletedEventHandler(OnTaskCompleted);
				fWorker.ProgressChanged
					-= new ProgressChangedEventHandler(OnProgressChanged);
			}

			fWorker = new BackgroundWorker();
			fWorker.WorkerSupportsCancellation = true;
			fWorker.WorkerReportsProgress = true;
			fWorker.DoWork += new DoWorkEventHandler(ExecuteTask);
			fWorker.RunWorkerCompleted
				+= new RunWorkerCompletedEventHandler(OnTaskCompleted);
			fWorker.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);

			fEndTask = false;
			fEnded = false;
			fStarted = false;
			fComplete = false;
			fCanceled = false;
			fFailed = false;
			fSuccess = false;
		}

		/// <summary>
		/// Off the UI thread the exception is rethrown inside a synchronous Dispatcher.Invoke, so
		/// it is thrown on the dispatcher thread; on the UI thread it is thrown directly.
		/// </summary>
		protected void SafeThrowException(Exception ex)
		{
			if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				System.Windows.Application.Current.Dispatcher.Invoke
					(DispatcherPriority.Normal, new Action<Exception>(WorkerThreadException), ex);
				return;
			}

			throw ex;
		}

		private static void WorkerThreadException(Exception ex)
		{
			throw ex;
		}

		private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			OnNotifyProgress(e);
		}

		/// <summary>
		/// Cancellation is checked before the error, and end follows whichever outcome was raised.
		/// </summary>
		private void OnTaskCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				OnNotifyCanceled();
			}
			else if (e.Error != null)
			{
				OnNotifyError(e.Error);
			}
			else
			{
				OnNotifySuccess();
			}

			OnNotifyEnd();
		}

		protected virtual void OnNotifyStart()
		{
			if (fCanceled)
			{
				return;
			}

			fStarted = true;
			if (AsyncTaskStart != null && !fEndTask)
			{
				AsyncTaskStart(this, EventArgs.Empty);
			}
		}

		protected virtual void OnNotifyEnd()
		{
			fEnded = true;
			if (AsyncTaskEnd != null && !fEndTask)
			{
				AsyncTaskEnd(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Once canceled, it returns without tracing or raising anything; otherwise it marks the
		/// task failed and complete and traces the exception first.
		/// </summary>
		protected virtual void OnNotifyError(Exception ex)
		{
			if (fCanceled)
			{
				return;
			}

			fFailed = true;
			fComplete = true;

			Trace.WriteLineIf(
				Constants.TSwitch.TraceError,
				ex.ToString() + "\n" + ex.StackTrace,
				Constants.Exceptions);
			if (AsyncTaskError != null && !fEndTask)
			{
				AsyncTaskError(this, ex);
			}
		}

		protected virtual void OnNotifySuccess()
		{
			if (fCanceled)
			{
				return;
			}

			fSuccess = true;
			fComplete = true;
			if (AsyncTaskSuccess != null && !fEndTask)
			{
				AsyncTaskSuccess(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Unlike the success and error paths, it has no canceled guard and sets both flags on
		/// every call.
		/// </summary>
		protected virtual void OnNotifyCanceled()
		{
			fCanceled = true;
			fComplete = true;
			if (AsyncTaskCanceled != null && !fEndTask)
			{
				AsyncTaskCanceled(this, EventArgs.Empty);
			}
		}

		protected virtual void OnNotifyProgress(AsyncTaskProgressEventArgs e)
		{
			if (AsyncTaskProgress != null && !fEndTask)
			{
				AsyncTaskProgress(this, e);
			}
		}

		/// <summary>
		/// The state's ProgressPercentage becomes the worker's percentage, and the state itself
		/// travels as UserState.
		/// </summary>
		private void ReportProgress(AsyncTaskProgressState state)
		{
			fWorker.ReportProgress(state.ProgressPercentage, state);
		}

		/// <summary>
		/// Drops progress arriving after EndTask or after the end notification; a UserState of
		/// another type becomes null through the as cast.
		/// </summary>
		private void OnNotifyProgress(ProgressChangedEventArgs e)
		{
			if (!fEndTask && !fEnded)
			{
				AsyncTaskProgressEventArgs args =
					new AsyncTaskProgressEventArgs(
						e.ProgressPercentage,
						e.UserState as AsyncTaskProgressState);
				OnNotifyProgress(args);
			}
		}

		#endregion
	}
}
