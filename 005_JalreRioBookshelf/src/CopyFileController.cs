using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;


using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

using JalreRio.Bookshelf;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// This class manages the copying of book files asynchronously to a destination of the Book Gallery.
	/// </summary>
	/// <remarks>
	/// To receive completion notifications of the AsyncCopyFile task use the CopyFileAsyncDone event.
	/// </remarks>
	public class CopyFileController
	{
		// Instance
		private static readonly CopyFileController fInstance = new CopyFileController();
		
		// Int
		private int fCount;
		private int fCopyFilePosition = 1; // Index used to track position in CopyFiles queue

		// Misc
		private Queue fCopyFileQueue;
		private Dictionary<string, CopyData> fCopyFileMap;
		private Dictionary<string, CopyData> fCopyFileCompletedMap;
		private bool fPaused = false;
		private AsyncCopyFile fCurrentTask = null;
		
		// Events
		private EventHandler<EventArgs> fBusyChanged;
		private EventHandler<EventArgs> fPausedEvent;
		private EventHandler<EventArgs> fResumedEvent;
		private EventHandler<CopyFileEventArgs> fCopyFileAdded;
		private EventHandler<CopyFileEventArgs> fCopyFileStarted;
		private EventHandler<CopyFileEventArgs> fCopyFileEnded;
		private EventHandler<CopyFileProgressEventArgs> fCopyFileProgress;
		private EventHandler<CopyFileEventArgs> fCopyFileSuccess;
		private EventHandler<CopyFileEventArgs> fCopyFileCanceled;
		private EventHandler<CopyFileEventArgs> fCopyFileFailed;
		private EventHandler<AssetInstallEventArgs> fAssetWillBeInstalled;
		private EventHandler<AssetInstallEventArgs> fAssetInstallFinished;
		
		/// <summary>
		/// Object that determines if the Copy File Queue is busy copying files.
		/// </summary>
		private bool fBusy = false;

		/// <summary>
		/// Notification of a change inthe fBusy state.
		/// </summary>
		/// <remarks>
		/// fBusy may report an active task even when the CopyFioleController is
		/// paued and thus not actually performing any copying. This is intended to
		/// differentiate between Paused, Resumed and Busy notifications so they
		/// can be acted upon independently.
		/// </remarks>
		public event EventHandler<EventArgs> BusyChanged
		{
		    add { this.fBusyChanged += value; }
			remove { this.fBusyChanged -= value; }
		}
		
		/// <summary>
		/// Opearation hasbeen paused.
		/// </summary>
		public event EventHandler<EventArgs> Paused
		{
		    add { this.fPausedEvent += value; }
			remove { this.fPausedEvent -= value; }
		}
		
		/// <summary>
		/// Operation has been resumed after peing paused.
		/// </summary>
		public event EventHandler<EventArgs> Resumed
		{
		    add { this.fResumedEvent += value; }
			remove { this.fResumedEvent -= value; }
		}

		/// <summary>
		/// A CopyFile request has been added to the CopyFileController.
		/// </summary>
		public event EventHandler<CopyFileEventArgs> CopyFileAdded
		{
		    add { this.fCopyFileAdded += value; }
			remove { this.fCopyFileAdded -= value; }
		}

		/// <summary>
		/// Copy Task has been Started.
		/// </summary>
		public event EventHandler<CopyFileEventArgs> CopyFileStarted
		{
		    add { this.fCopyFileStarted += value; }
			remove { this.fCopyFileStarted -= value; }
		}

		/// <summary>
		/// Current Copy task has been stopped either by error, cancelation, or copy completion.
		/// </summary>
		public event EventHandler<CopyFileEventArgs> CopyFileEnded
		{
		    add { this.fCopyFileEnded += value; }
			remove { this.fCopyFileEnded -= value; }
		}

		/// <summary>
		/// Progress has been made in the current CopyFile task.
		/// </summary>
		public event EventHandler<CopyFileProgressEventArgs> CopyFileProgress
		{
		    add { this.fCopyFileProgress += value; }
			remove { this.fCopyFileProgress -= value; }
		}

		/// <summary>
		/// The current CopyFile task has completedsuccessfully.
		/// </summary>
		public event EventHandler<CopyFileEventArgs> CopyFileSuccess
		{
		    add { this.fCopyFileSuccess += value; }
			remove { this.fCopyFileSuccess -= value; }
		}

		/// <summary>
		/// The current CopyFile task has been canceled.
		/// </summary>
		public event EventHandler<CopyFileEventArgs> CopyFileCanceled
		{
		    add { this.fCopyFileCanceled += value; }
			remove { this.fCopyFileCanceled -= value; }
		}

		/// <summary>
		/// The current CopyFile task has failed.
		/// </summary>
		public event EventHandler<CopyFileEventArgs> CopyFileFailed
		{
		    add { this.fCopyFileFailed += value; }
			remove { this.fCopyFileFailed -= value; }
		}

		/// <summary>
		/// Will be called prior to the asset file being installed in to the book cache
		/// </summary>
		public event EventHandler<AssetInstallEventArgs> AssetWillBeInstalled
		{
		    add { this.fAssetWillBeInstalled += value; }
			remove { this.fAssetWillBeInstalled -= value; }
		}

		/// <summary>
		/// Will be called after the asset file has been installed in to the book cache
		/// </summary>
		public event EventHandler<AssetInstallEventArgs> AssetInstallFinished
		{
		    add { this.fAssetInstallFinished += value; }
			remove { this.fAssetInstallFinished -= value; }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected CopyFileController()
		{
		    // The queue is a non-generic Queue holding CopyData. It starts with capacity 2500 and
		    // doubles when it grows.
		    this.fCopyFileQueue = new Queue(2500, 2.0f);
			this.fCopyFileMap = new Dictionary<string, CopyData>();
			this.fCopyFileCompletedMap = new Dictionary<string, CopyData>();

			// Weak subscriptions keep the device event sources from holding this controller alive.
			// Both media removal and removable-disk removal use the same handler.
			DeviceEvents.MediaRemoved += EventHandlerUtils.MakeWeak
				<DeviceEventArgs>(OnMediaRemoved, eh => DeviceEvents.MediaRemoved -= eh);

			DeviceEvents.RemovableDiskRemoved += EventHandlerUtils.MakeWeak
				<DeviceEventArgs>(OnMediaRemoved, eh => DeviceEvents.RemovableDiskRemoved -= eh);
		}

		/// <summary>
		/// Shared CopyFileController instance.
		/// </summary>
		public static  CopyFileController Instance
		{
			get { return fInstance; }
		}
		
		/// <summary>
		/// Determines if the Qbject is running an asynchronous task.
		/// </summary>
		public bool Busy
		{
			get
			{
				return fBusy;
			}
			
			private set
			{
				if(fBusy != value)
				{
					fBusy = value;
					if(fBusyChanged != null)
					{
						fBusyChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		
		/// <summary>
		/// The count of all requested asynchronous Copy events.
		/// </summary>
		public int Count
		{
			get { return fCount; }
		}
		
		/// <summary>
		/// The count of remaining Copy events.
		/// </summary>
		public int Remaining
		{
			get { return fCopyFileMap.Count; }
		}

		/// <summary>
		/// Returns true if the inFilder is the destination of the current Copy File requests.
		/// </summary>
		/// <param name="inFolder"></param>
		/// <returns></returns>
		public bool IsBusy(string inFolder)
		{
			// assume not busy
			bool busy = false;
			
			// Only the head of the queue is compared, by source path prefix rather than
			// destination.
			if(fCopyFileQueue.Count > 0)
			{
				// the top object on the queue
				CopyData cd = (CopyData)fCopyFileQueue.Peek();
				
				if(cd.SrcFile.StartsWith(inFolder))
				{
					busy = true;
				}
			}
			
			return busy;
		}

		/// <summary>
		/// Copies a list of files to the specified destination directory.
		/// </summary>
		/// <param name="inFileList"></param>
		public void CopyFiles(ArrayList inFileList)
		{
			bool pendingCopy = false;
			bool fileOkToCopy;

			foreach(CopyData cd in inFileList)
			{
				fileOkToCopy = true;

				// assets only in the queue once.
				if(fCopyFileMap.ContainsKey(cd.AssetURL))
				{
					fileOkToCopy = false;
				}
				
				if(fileOkToCopy)
				{
					pendingCopy = true;
					
					// Queue the file copy
					cd.QueuePosition = fCopyFilePosition;
					
					fCopyFileQueue.Enqueue(cd);
					fCopyFileMap.Add(cd.AssetURL, cd);
					fCopyFileCompletedMap.Remove(cd.AssetURL);
					fCopyFilePosition++;
					fCount++;
					
					if(fCopyFileAdded != null)
					{
						fCopyFileAdded(this, new CopyFileEventArgs(cd.AssetURL));
					}
				}
			}

			if (pendingCopy)
			{
				// Start file copy
				CheckPendingCopyFiles();
			}
		}
		
		/// <summary>
		/// Copies a file from one directory to another directory
		/// </summary>
		/// <param name="inAssetURL"></param>
		/// <param name="inSrc"></param>
		/// <param name="inDest"></param>
		public void CopyFile(string inAssetURL, string inSrc, string inDest)
		{
			bool fileOkToCopy = true;

			// assets only exist in the queue once. 
			if (fCopyFileMap.ContainsKey(inAssetURL))
			{
				fileOkToCopy = false;
			}
			
			if(fileOkToCopy)
			{
				// Queue the file copy
				CopyData cd;
				
				cd = new CopyData();
				cd.AssetURL = inAssetURL;
				cd.SrcFile = inSrc;
				cd.DestFile = inDest;
				cd.QueuePosition = fCopyFilePosition;

				fCopyFileQueue.Enqueue(cd);
				fCopyFileMap.Add(inAssetURL, cd);
				fCopyFileCompletedMap.Remove(inAssetURL);
				fCopyFilePosition++;
				fCount++;
				
				// Start file copy
				CheckPendingCopyFiles();
				
				if(fCopyFileAdded != null)
				{
					fCopyFileAdded(this, new CopyFileEventArgs(cd.AssetURL));
				}
			}
		}

		/// <summary>
		/// Returns true if the given asset is queued but neither active nor completed.
		/// </summary>
		/// <param name="inURL"></param>
		/// <returns></returns>
		public bool IsPending(string inURL)
		{
			// if the item is completed, or the active item, it cannot be pending.
			if(IsCompleted(inURL) || IsActive(inURL))
			{
				return false;
			}
			// fCopyFileMap holds both pending and active items, so the completed and active checks
			// above are what separate them.
			return fCopyFileMap.ContainsKey(inURL);
		}

		/// <summary>
		/// Returns true if the given asset is either pending or active.
		/// </summary>
		/// <param name="inURL"></param>
		/// <returns></returns>
		public bool IsPendingOrActive(string inURL)
		{
			// if the item is completed it cannot be pending.
			if(IsCompleted(inURL))
			{
				return false;
			}
			return fCopyFileMap.ContainsKey(inURL);
		}
		
		/// <summary>
		/// Returns true if the given inURL is in the completed copy file list.
		/// </summary>
		/// <param name="inURL"></param>
		/// <returns></returns>
		public bool IsCompleted(string inURL)
		{
			return fCopyFileCompletedMap.ContainsKey(inURL);
		}
		
		/// <summary>
		/// Returns true if the given inURL is the current copy operation.
		/// </summary>
		/// <param name="inURL"></param>
		/// <returns></returns>
		public bool IsActive(string inURL)
		{
			if(fCurrentTask == null)
			{
				return false;
			}
			
			// check the Async task
			if(fCurrentTask.CopyData.AssetURL.Equals(inURL))
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Returns the queue position.
		/// </summary>
		/// <param name="inURL"></param>
		/// <returns></returns>
		public int QueuePosition(string inURL)
		{
			if(fCopyFileMap.ContainsKey(inURL))
			{
				CopyData cd = fCopyFileMap[inURL];
				return cd.QueuePosition;
			}
			
			// -1 means the asset is not pending or active.
			return -1;
		}

		/// <summary>
		/// Pauses the processing of Async File Copys.
		/// </summary>
		public void Pause()
		{
			fPaused = true;
			if(fPausedEvent != null)
			{
				fPausedEvent(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Resumes processing of the AsyncFileCopyQueue
		/// </summary>
		public void Resume()
		{
			// Resume always restarts processing, even if Pause was never called. If a copy is
			// already running, CheckPendingCopyFiles leaves it alone.
			fPaused = false;
			CheckPendingCopyFiles();
			
			if(fResumedEvent != null)
			{
				fResumedEvent(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Cancels all pending Asynchronous copies.
		/// </summary>
		public void CancelAll()
		{
			CancelAll(false);
		}

		/// <summary>
		/// Cancels the copy passed in on inURL.
		/// </summary>
		/// <param name="inURL"></param>
		public void Cancel(string inURL)
		{
			if(fCopyFileQueue.Count > 0)
			{
				// Check if the current copy file task is the asset, kill it
				if(fCurrentTask != null && fCurrentTask.Busy == true)
				{
					if(fCurrentTask.CopyData.AssetURL.Equals(inURL))
					{
						// Return without popping. The task's end notification runs OnCopyFileDone,
						// which pops the item and starts the next one.
						fCurrentTask.CancelAsyncTask();
						// cancel done will pop the current copy off the queue.
						
						// Return from cancel, next asset will be started if needed.
						return;
					}
				}				
				{
					if (fCopyFileMap.ContainsKey(inURL))
					{
						fCopyFileMap.Remove(inURL);
					}
				}
			}
		}

		public void OnShutdown()
		{
			CancelAll(true);
		}

		/// <summary>
		/// Processes the fCopyFile, starting an AsyncCopyFile if there are pending requests.
		/// </summary>
		private void CheckPendingCopyFiles()
		{
			// Paused, take no action.
			if(fPaused)
			{
				// A running task is not stopped. Pausing only prevents the next copy from
				// starting.
				return;
			}
 
			if(fCopyFileQueue.Count > 0)
			{
				CopyData cd = (CopyData)fCopyFileQueue.Peek();
				if(cd != null)
				{
					// Make sure asset is either pending or active otherwise pop.
					if(IsPendingOrActive(cd.AssetURL))
					{
						// While a copy runs, fCopyFileStarted can fire twice for the same asset:
						// once here and once from OnCopyFileStart.
						if(IsPending(cd.AssetURL))
						{
							// Start the copy
							StartCopyFile(cd);
							
							if(fCopyFileStarted != null)
							{
								fCopyFileStarted(this, new CopyFileEventArgs(cd.AssetURL));
							}
						}
						else
						{
							return;
						}
					}
					else
					{
						Pop();
						CheckPendingCopyFiles();
					}
				}
			}
			else
			{
				// fCount resets only when the queue is empty, so Count totals every request added
				// since the queue was last emptied.
				fCount = 0;
			}
			
			// Check if the task is busy.
			Busy = fCount > 0;
		}
		
		/// <summary>
		/// Pops an item off the pending/active queues and into the completed lists.
		/// </summary>
		private void Pop()
		{
			if(fCopyFileQueue.Count > 0)
			{
				CopyData cd = (CopyData)fCopyFileQueue.Dequeue();

				// remove the item from the pending list, place it in the completed list.
				if(fCopyFileMap.ContainsKey(cd.AssetURL))
				{
					fCopyFileMap.Remove(cd.AssetURL);
				}
				
				// Update the completed files status.
				if (fCopyFileCompletedMap.ContainsKey(cd.AssetURL))
				{
					fCopyFileCompletedMap[cd.AssetURL] = cd;
				}
				else
				{
					fCopyFileCompletedMap.Add(cd.AssetURL, cd);
				}
			}  // queue count is 0 so do nothing
		}

		/// <summary>
		/// Starts an Async CopyFile task.
		/// </summary>
		/// <param name="cd"></param>
		private void StartCopyFile(CopyData cd)
		{
		    // The ".tmp" suffix is appended to the stored CopyData, so DestFile keeps it from here
		    // on. The copy writes to a temporary name, and OnCopyFileSuccess strips the last four
		    // characters to get the final path. Example: "book.epub" is copied as "book.epub.tmp"
		    // and then moved back to "book.epub".
		    cd.DestFile += ".tmp";
			fCurrentTask = new AsyncCopyFile(cd);
			
			try
			{
				// Make sure the asset manager instance exists before the copy starts
				MAssetManager assetManager = MAssetManager.Instance;
			}
			catch (Exception)
			{ }

			fCurrentTask.AsyncTaskStart += this.OnCopyFileStart;
			fCurrentTask.AsyncTaskProgress += this.OnCopyFileProgress;
			fCurrentTask.AsyncTaskCanceled += this.OnCopyFileCanceled;
			fCurrentTask.AsyncTaskError += this.OnCopyFileError;
			fCurrentTask.AsyncTaskSuccess += this.OnCopyFileSuccess;
			fCurrentTask.AsyncTaskEnd += this.OnCopyFileDone;

			fCurrentTask.Start();
		}
		
		/// <summary>
		/// The asynchronous copy task has started.
		/// </summary>
		private void OnCopyFileStart(object sender, EventArgs e)
		{
			AsyncCopyFile cf = (sender as AsyncCopyFile);
			
			if(cf != null && fCopyFileStarted != null)
			{
				fCopyFileStarted(this, new CopyFileEventArgs(cf.CopyData.AssetURL));
			}
		}
		
		private void OnCopyFileProgress(object sender, AsyncTaskProgressEventArgs e)
		{
			AsyncCopyFile cf = (sender as AsyncCopyFile);
			
			if(cf != null && fCopyFileProgress != null)
			{
				fCopyFileProgress(this, new CopyFileProgressEventArgs(cf.CopyData.AssetURL, e.State.Max, e.State.Pos));
			}
		}
		
		private void OnCopyFileCanceled(object sender, EventArgs e)
		{
			AsyncCopyFile cf = (sender as AsyncCopyFile);
			
			if(cf != null && fCopyFileCanceled != null)
			{
				fCopyFileCanceled(this, new CopyFileEventArgs(cf.CopyData.AssetURL));
			}
		}
		private void OnCopyFileError(object sender, Exception ex)
		{
			AsyncCopyFile cf = (sender as AsyncCopyFile);
			
			if(cf != null)
			{
				if (File.Exists(cf.CopyData.DestFile))
				{
					try
					{
						File.Delete(cf.CopyData.DestFile);
					}
					catch (Exception e)
					{
						Trace.WriteLineIf(Constants.TSwitch.TraceError, "Unable to remove temp file '" + cf.CopyData.DestFile + "'\n   " + e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
					}
				}
				if(fCopyFileFailed!=null)
				{
					// Unable to copy the file so kill book.
					fCopyFileFailed(this, new CopyFileEventArgs(cf.CopyData.AssetURL, ex.Message));
				}
			}
		}
		
		private void OnCopyFileSuccess(object sender, EventArgs e)
		{
			AsyncCopyFile cf = (sender as AsyncCopyFile);
			
			if(cf == null)
			{
				return;
			}
			// File Successfully Copied
			string assetURL = cf.CopyData.AssetURL;
			string destFile = cf.CopyData.DestFile;
			// This relies on StartCopyFile having added the four-character ".tmp" suffix. Any
			// change to that suffix must change this length too.
			string actualpath = destFile.Substring(0,destFile.Length-4);
			MOFileRef fileRef = new MOFileRef(actualpath);
			
			try
			{
				if(fAssetWillBeInstalled!=null)
				{
					fAssetWillBeInstalled(this, new AssetInstallEventArgs(assetURL, fileRef));
				}
				if(File.Exists(actualpath))
				{
					// FileAttributes.Normal is only valid when it is the file's sole attribute. So
					// any file carrying another flag, such as ReadOnly or Archive, is reset to
					// Normal before it is deleted.
					if ((File.GetAttributes(actualpath) & FileAttributes.Normal) != FileAttributes.Normal)
					{
						// remove ReadOnly attribute so file can be overwritten
						File.SetAttributes(actualpath, FileAttributes.Normal);
					}
				    File.Delete(actualpath);
				}
				// The target is deleted first because File.Move throws if the destination already
				// exists. If the delete or the move throws, the catch reports failure and the
				// ".tmp" file stays where it is.
				File.Move(destFile, actualpath);
				if (fAssetInstallFinished!=null)
				{
					fAssetInstallFinished(this, new AssetInstallEventArgs(assetURL, fileRef));
				}
				if (fCopyFileSuccess != null)
				{
					fCopyFileSuccess(this, new CopyFileEventArgs(assetURL));
				
				}
			}
			catch (Exception ex)
			{
				if (fCopyFileFailed != null)
				{
					// The copied file could not be installed so Copy Fail Error
					fCopyFileFailed(this, new CopyFileEventArgs(cf.CopyData.AssetURL, ex.Message));
				}
			}
			
			
		}

		/// <summary>
		/// Pop must come before CheckPendingCopyFiles. Otherwise the finished item is still at the
		/// head of the queue, IsActive still matches it, and CheckPendingCopyFiles returns without
		/// starting the next copy.
		/// </summary>
		private void OnCopyFileDone(object sender, EventArgs e)
		{
			// Remove the item from the queue and add it to the completed list
			Pop();
			
			AsyncCopyFile cf = (sender as AsyncCopyFile);
			
			if(cf != null && fCopyFileEnded != null)
			{
				fCopyFileEnded(this, new CopyFileEventArgs(cf.CopyData.AssetURL));
			}

			// The ended task no longer counts as active, so the same asset can be copied again.
			fCurrentTask = null;
			// Process the next item, if any in the queue
			CheckPendingCopyFiles();
		}


		/// <summary>
		/// Cancels all pending asynchronous copys.
		/// </summary>
		private void CancelAll(bool waitForCallComplete)
		{
			// On an empty queue nothing happens: no cancel, no wait, no event.
			if(fCopyFileQueue.Count > 0)
			{
				// clear the list
				fCopyFileQueue.Clear();
				fCopyFileMap.Clear();
				// Clearing the completed map makes IsCompleted false for every earlier asset.
				fCopyFileCompletedMap.Clear();
				fCount = 0;
				
				// kill the task, this prevents the current copy file from completing.
				if(fCurrentTask != null)
				{
					fCurrentTask.CancelAsyncTask();
				}
				
				// wait for the thread to die otherwise the cancelation can shut down the app before the app gets to react to it
				if (waitForCallComplete && fCurrentTask != null)
				{
					// Waiting is used only on shutdown, bounded to 2000, so the cancellation is
					// handled before the application exits.
					fCurrentTask.WaitForCallComplete(2000);
				}

				if(fCopyFileCanceled != null)
				{
					// An empty AssetURL marks a cancellation of the whole queue rather than of one
					// asset.
					fCopyFileCanceled(this, new CopyFileEventArgs(String.Empty));
				}
			}
		}
		
		/// <summary>
		/// A Removable Disk has been removed, if there are pending items from that device cancel them all.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="dea"></param>
		private void OnMediaRemoved(object sender, DeviceEventArgs dea)
		{
			if(fCopyFileQueue.Count > 0)
			{
				// the top object on the queue tells us what device is the active task
				CopyData cd = (CopyData)fCopyFileQueue.Peek();
				
				if(cd.SrcFile.StartsWith(dea.Drive))
				{
					// this will totally cancel the active task
					CancelAll();
					return;
				}
				
				// Check all the other queued items for the removed device
				bool cancelAll = false;

				// Any queued item from the removed drive cancels everything, not just the items
				// from that drive.
				foreach (CopyData queued in fCopyFileQueue)
				{
					if (queued.SrcFile.StartsWith(dea.Drive))
					{
						cancelAll = true;
					}
				}
				
				// if there are items from the removed device, cancel all then
				if(cancelAll)
				{
					CancelAll();
				}
			}
		}
	}  // class CopyFileController

	public class AsyncTaskProgressState
	{
		private double	fProgress;
		private int		fMax;
		private int		fPos;
		private string	fMsg;
		
		public AsyncTaskProgressState(int pos, int max)
		{
			fMax = max;
			fPos = pos;
			
			if(fMax > 0)
			{
				// Progress is a fraction, not a percentage. Example: pos 50 of max 200 gives 0.25.
				fProgress = ((double)fPos / fMax);
			}
			else
			{
				// A max of zero or less marks the progress as indeterminate.
				fProgress = -1.0;
			}
			
			fMsg = String.Empty;
		}
		
		public AsyncTaskProgressState(int pos, int max, string msg) : this(pos, max)
		{
			fMsg = msg;
		}
		
		public AsyncTaskProgressState(double progress, string msg)
		{
			fMax = -1;
			fPos = 0;
			fProgress = progress;
			fMsg = msg;
		}

		public int Max
		{
			get { return fMax; }
		}
		
		public int Pos
		{
			get { return fPos; }
		}
		
		public int ProgressPercentage
		{
			get
			{
				// Example: a Progress of 0.25 gives 25. An indeterminate state of -1.0 gives -100.
				int percent = (int)(100 * Progress);
				return percent;
			}
		}

		public string Message
		{
			get { return fMsg; }
		}
		
		public double Progress
		{
			get { return fProgress; }
		}
		
		public bool Indeterminate
		{
			get
			{
				return (fProgress < 0.0) ? true : false;
			}
		}

	}  // class AsyncTaskProgressState

	public class AsyncTaskProgressEventArgs
	{
		private int fProgress;
		private AsyncTaskProgressState	fState;
		
		public AsyncTaskProgressEventArgs(int progress, AsyncTaskProgressState state)
		{
			fProgress = progress;
			fState = state;
			if(fState == null)
			{
				// A null state becomes an indeterminate state (pos -1, max 0), so State is never
				// null.
				fState = new AsyncTaskProgressState(-1, 0);
			}
		}

		/// <summary>
		/// Percent done.
		/// </summary>
		public int Progress
		{
			get { return fProgress; }
		}
		
		public AsyncTaskProgressState State
		{
			get { return fState; }
		}
	} // class AsyncTaskProgressEventArgs
}   // namespace
