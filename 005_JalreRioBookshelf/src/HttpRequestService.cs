using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace JalreRio.Bookshelf
{
	public class HttpRequestService : IDisposable
	{
		#region Private Data Members
		private readonly object fLock = new object();
		private static readonly object padlock = new object();
		private static HttpRequestService fInstance;
		private Dictionary<int, HttpServiceCall> fHttpSCMap;
		private bool fDisposed;
		#endregion Private Data Members

		#region Public Static Methods
		public static void Start()
		{
			// Disposing any previous instance first keeps only one instance subscribed to the
			// observer, so a request is never run twice.
			Stop();
			lock (padlock)
			{
				if (fInstance == null)
				{
					fInstance = new HttpRequestService();
				}
			}
		}

		public static void Stop()
		{
			lock (padlock)
			{
				if (fInstance != null)
				{
					try
					{
						fInstance.Dispose();
					}
					catch (Exception e)
					{
						Trace.WriteLineIf(Base.Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Base.Constants.Exceptions);
					}
				}

				fInstance = null;
			}
		}
		#endregion Public Static Methods

		#region Constructor/Destructor
		private HttpRequestService()
		{
			fHttpSCMap = new Dictionary<int, HttpServiceCall>();
			Base.MHttpRequestObserver.Instance.ExecRequest += new EventHandler<Base.HttpRequestEventArgs>(OnHttpRequest);
		}

		~HttpRequestService()
		{
			// Do not make this method virtual.
			// A derived class should not be able to override this method.
			Dispose(false);
		}

		public void Dispose()
		{
			// Do not make this method virtual.
			// A derived class should not be able to override this method.
			Dispose(true);
			//
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			//
			GC.SuppressFinalize(this);
		}
		#endregion Constructor/Destructor

		#region Public Methods
		protected void Dispose(bool isDisposing)
		{
			if (!fDisposed)
			{
				// Unsubscribing before cancelling stops new requests from being added while the
				// map is emptied.
				Base.MHttpRequestObserver.Instance.ExecRequest -= new EventHandler<Base.HttpRequestEventArgs>(OnHttpRequest);

				int[] httpRequestKeys;
				HttpServiceCall aServiceCall;
				lock (fLock)
				{
					httpRequestKeys = new int[fHttpSCMap.Keys.Count];
					fHttpSCMap.Keys.CopyTo(httpRequestKeys, 0);
					foreach (int httpRequestKey in httpRequestKeys)
					{
						aServiceCall = fHttpSCMap[httpRequestKey];
						if (aServiceCall != null)
						{
							// Detached before cancelling so the end handler does not touch the map
							// while it is being cleared.
							aServiceCall.AsyncTaskEnd -= new EventHandler(OnHttpRequestEnded);
							aServiceCall.CancelAsyncTask();
						}
					}
					fHttpSCMap.Clear();
				}
			}
		}
		#endregion Public Methods

		#region Observer Event Handlers
		private void OnHttpRequest(object sender, Base.HttpRequestEventArgs srea)
		{
			HttpServiceCall aServiceCall = new HttpServiceCall(srea.RequestData);
			aServiceCall.AsyncTaskEnd += new EventHandler(OnHttpRequestEnded);

			// Stored before Exec runs, so a call that ends synchronously finds its own entry.
			lock (fLock)
			{
				// A request reusing a tracked ID replaces the entry; the earlier call keeps
				// running but is no longer cancelled on shutdown.
				if (fHttpSCMap.ContainsKey(srea.RequestData.ID))
				{
					fHttpSCMap[srea.RequestData.ID] = aServiceCall;
				}
				else
				{
					fHttpSCMap.Add(srea.RequestData.ID, aServiceCall);
				}
			}

			// initiate the http request. This will block if the http request is synchronous
			aServiceCall.Exec();
		}

		private void OnHttpRequestEnded(object sender, EventArgs e)
		{
			HttpServiceCall aServiceCall = sender as HttpServiceCall;
			if (aServiceCall != null)
			{
				aServiceCall.AsyncTaskEnd -= new EventHandler(OnHttpRequestEnded);

				HttpServiceCall hsr;
				lock (fLock)
				{
					fHttpSCMap.TryGetValue(aServiceCall.HttpRequest.ID, out hsr);
					// Only remove the entry if it still holds this call, so an earlier call with
					// the same ID ending does not drop its replacement.
					if (hsr != null && hsr.Equals(aServiceCall))
					{
						fHttpSCMap.Remove(aServiceCall.HttpRequest.ID);
					}
				}
			}
		}
		#endregion Observer Event Handlers
	}
}
