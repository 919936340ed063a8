/*
 * Checks whether a newer copy of one asset is available. It first asks a redirector service for
 * candidate header and download URLs, then queries the header URLs in turn until one answers with
 * a build stamp. RunCheck starts the chain, and each HttpServiceCall reports back through its
 * success, error or canceled handler. That handler either starts the next call or ends in
 * OnVersionCheckComplete. The outcome is exposed to a view through change-notifying properties,
 * and the Download and Cancel commands both raise Done when they finish. A successful check
 * records when the next background check may run, and CanBackgroundCheck reads that record.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Xml;

using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

#endregion

namespace JalreRio.Bookshelf.ViewModel
{
	internal class AssetVersionCheckViewModel : ViewModelBase
	{
		#region Constructors

		/// <summary>
		/// Only stores the two URLs and resets the state; no network call happens until RunCheck.
		/// </summary>
		public AssetVersionCheckViewModel(String inAssetURL, String inRedirectURL)
			: base()
		{
			fCheckSuccessful = false;
			fCheckComplete = false;
			fAssetURL = inAssetURL;
			fRedirectURL = inRedirectURL;
			fPosition = 0;
			fHeaderURLs = new List<String>();
			fDownloadURLs = new List<String>();
			fServerDateTime = string.Empty;
		}

		#endregion

		#region Properties

		public string AssetURL { get { return fAssetURL; } }

		public Boolean HasDisplayDetail { get { return !string.IsNullOrEmpty(fDisplayDetail); } }
		public String DisplayDetail
		{
			get { return fDisplayDetail; }
			private set
			{
				// Null and unchanged values are ignored. A real change also raises
				// HasDisplayDetail, because that property is derived from this one.
				if ((value != null) && (!value.Equals(fDisplayDetail)))
				{
					fDisplayDetail = value;
					NotifyPropertyChanged(sfDisplayDetailChangedEventArgs);
					NotifyPropertyChanged(sfHasDisplayDetailChangedEventArgs);
				}
			}
		}

		public String DisplayMessage
		{
			get { return fDisplayMessage; }
			private set
			{
				if ((value != null) && (!value.Equals(fDisplayMessage)))
				{
					fDisplayMessage = value;
					NotifyPropertyChanged(sfDisplayMessageChangedEventArgs);
				}
			}
		}

		public Boolean IsBusy
		{
			get { return fIsBusy; }
			private set
			{
				if (fIsBusy != value)
				{
					fIsBusy = value;
					NotifyPropertyChanged(sfIsBusyChangedEventArgs);
				}
			}
		}

		public Boolean HasError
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

		public Boolean HasNewVersion
		{
			get { return fHasNewVersion; }
			private set
			{
				if (fHasNewVersion != value)
				{
					fHasNewVersion = value;
					NotifyPropertyChanged(sfHasNewVersionChangedEventArgs);
				}
			}
		}

		public String CancelText
		{
			// An unset or empty text falls back to the UpdateLater resource string, so that
			// default is shown until a check finds the asset current and sets OK.
			get { return string.IsNullOrEmpty(fCancelText) ? UIAssets.GetString("UpdateLater") : fCancelText; }
			set
			{
				if ((value != null) && (!value.Equals(fCancelText)))
				{
					fCancelText = value;
					NotifyPropertyChanged(sfCancelTextChangedEventArgs);
				}
			}
		}

		#endregion

		#region Downdload Asset Command

		public ICommand DownloadCommand
		{
			// Created on first access and cached in the field, so every later access returns the
			// same command.
			get { return fDownloadCommand ?? (fDownloadCommand = new RelayCommand((param) => DownloadAssetExecute())); }
		}

		/// <summary>
		/// Hands the application the asset URL and the download URL at fPosition, which is the
		/// index of the header URL last tried, so the two lists are paired by position; it then
		/// raises Done. fDownloadURLs must hold an entry at fPosition, or the list indexer throws.
		/// </summary>
		private void DownloadAssetExecute()
		{
			((App)App.Current).DownloadAsset(fAssetURL, fDownloadURLs[fPosition]);
			var lHandler = this.Done;
			if (lHandler != null)
			{
				lHandler(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Cancel Command

		public ICommand CancelCommand
		{
			get { return fCancelCommand ?? (fCancelCommand = new RelayCommand((param) => CancelExecute())); }
		}

		/// <summary>
		/// Cancel runs OnVersionCheckComplete before Done is raised here, so listeners see
		/// CheckComplete first if it had not already fired.
		/// </summary>
		private void CancelExecute()
		{
			Cancel();
			var lHandler = this.Done;
			if (lHandler != null)
			{
				lHandler(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false without a network IP or an auth-token registration. Otherwise it returns
		/// true when no next-check stamp is stored, when the stamp is empty, or when the current
		/// time is past the stamp. A stamp that fails to parse is traced and yields false.
		/// </summary>
		public static Boolean CanBackgroundCheck(string inAssetURL)
		{
			if (!SystemProfile.HasNetworkIP || !LicenseService.Instance.RegisteredWithAuthToken) return false;
			try
			{
				String lStampKey = String.Format("{0}.nextversioncheck", inAssetURL);
				var lMViewerPrefs = MViewerPrefs.Instance;
				if (!lMViewerPrefs.ValueExists(lStampKey))
				{
					return true;
				}
				String lStampValue = lMViewerPrefs.GetStringValue(lStampKey, string.Empty);
				if (string.IsNullOrEmpty(lStampValue))
				{
					return true;
				}
				// OnVersionCheckComplete writes the stamp as a short date two days ahead, which
				// parses to midnight of that day. So a check finished on day D allows the next one
				// from the start of day D+2.
				DateTime lStamp = DateTime.Parse(lStampValue);
				if (DateTime.Now.CompareTo(lStamp) > 0)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
			}
			return false;
		}

		public event EventHandler Done;

		public event EventHandler CheckComplete;

		/// <summary>
		/// The fRunOnce guard means repeated calls start the redirector request only once; after
		/// that the call handlers drive the chain.
		/// </summary>
		public void RunCheck()
		{
			if (fRunOnce) 
				return;
			fRunOnce = true;
			StartRedirectorCall();
		}

		#endregion

		#region Private Methods

		#region Async Task Event Handlers
		/// <summary>
		/// Only clears IsBusy; on cancel, completion comes from Cancel calling
		/// OnVersionCheckComplete.
		/// </summary>
		private void RedirectCallCanceled(object sender, EventArgs e)
		{
			IsBusy = false;
		}

		/// <summary>
		/// A WebException is shown with the application's formatted message; any other error shows
		/// its own Message.
		/// </summary>
		private void RedirectCallError(object sender, Exception ex)
		{
			Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
			var lWebException = ex as WebException;
			if (lWebException != null)
			{
				String message = ((App)App.Current).FormatWebExceptionMessage(lWebException);
				NotifyError(message);
			}
			else
			{
				NotifyError(ex.Message);
			}
			//should continue as comparison to current file time is still possible even if the asset is not in the IC
			OnVersionCheckComplete();
		}

		/// <summary>
		/// Fills fHeaderURLs and fDownloadURLs from the redirector XML, then starts the header call
		/// at fPosition. If there is no header URL at all, the check ends with the no-info message
		/// instead.
		/// </summary>
		private void RedirectCallSuccess(object sender, EventArgs e)
		{
			DecodeRedirectorResponse(fRedirectorCall.HttpRequest.ResponseString);
			if (!StartVersionCheckCall())
			{
				string lTitle = MAssetManager.Instance.GetTitle(fAssetURL);
				this.DisplayMessage = String.Format(UIAssets.GetString("VersionCheckNoInfo"), lTitle);
				IsBusy = false;
				OnVersionCheckComplete();
			}
		}

		private void VersionCheckCallCanceled(object sender, EventArgs e)
		{
			IsBusy = false;
		}

		/// <summary>
		/// Moves fPosition to the next header URL and retries there. The last error is shown and
		/// the check completed only once the list is used up. Example: with three header URLs where
		/// the first two fail, fPosition ends at 2 and the third call is started.
		/// </summary>
		private void VersionCheckCallError(object sender, Exception ex)
		{
			Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
			fPosition++;
			if (!StartVersionCheckCall())
			{
				IsBusy = false;
				var lWebException = ex as WebException;
				if (lWebException != null)
				{
					String message = ((App)App.Current).FormatWebExceptionMessage(lWebException);
					NotifyError(message);
				}
				else
				{
					NotifyError(ex.Message);
				}
				//should continue as comparison to current file time is still possible even if the asset is not in the IC
				OnVersionCheckComplete();
			}
		}

		/// <summary>
		/// Reads the server build stamp and then decides. An asset missing locally is reported as
		/// new, with download text; otherwise IsNewerDate compares the local copy against the
		/// stamp. Only this path sets fCheckSuccessful, which is what makes OnVersionCheckComplete
		/// store the next-check stamp. Any exception, including a decode failure, shows an error
		/// and the check still completes.
		/// </summary>
		private void VersionCheckCallSuccess(object sender, EventArgs e)
		{
			try
			{
				IsBusy = false;
				DecodeCheckAssetResponse(fCheckAssetCall.HttpRequest.ResponseString);
				if (!MAssetManager.Instance.AssetExists(fAssetURL))
				{
					HasNewVersion = true;
					if (MAssetManager.Instance.IsLormeFen(fAssetURL))
					{
						DisplayMessage = UIAssets.GetString("DownloadBookLine1");
					}
					else
					{
						DisplayMessage = UIAssets.GetString("DownloadAssetLine1");
					}
					this.DisplayDetail = UIAssets.GetString("DownloadAssetLine2");
				}
				else
				{
					HasNewVersion = MAssetManager.Instance.IsNewerDate(fAssetURL, fServerDateTime);
					String lTitle = MAssetManager.Instance.GetTitle(fAssetURL);
					if (HasNewVersion)
					{
						this.DisplayMessage = String.Format(UIAssets.GetString("VersionCheckNewVersionAvailiable"), lTitle);
					}
					else
					{
						this.DisplayMessage = String.Format(UIAssets.GetString("VersionCheckCurrentText"), lTitle);
						// With no newer version, the cancel text becomes the OK string instead of
						// the UpdateLater default.
						this.CancelText = UIAssets.GetString("OK");
					}
				}
				if (HasNewVersion)
				{
					Trace.WriteLineIf(Constants.TSwitch.TraceInfo, String.Format("AssetVersionCheck: There is a newer version of {0}", this.AssetURL), Constants.Info);
				}
				else
				{
					Trace.WriteLineIf(Constants.TSwitch.TraceInfo, String.Format("AssetVersionCheck: {0} is up to date", this.AssetURL), Constants.Info);
				}
				fCheckSuccessful = true;
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
				NotifyError(ex.Message);
			}
			OnVersionCheckComplete();
		}
		#endregion

		#region Start AsyncTasks
		/// <summary>
		/// Builds the redirector URL. If the redirect URL ends in isbn/, that segment is replaced
		/// by url, and a slash is added only when the asset URL does not start with one. Example:
		/// base svc/isbn/ with asset /a/b gives svc/url/a/b, and with asset a/b it gives the same
		/// svc/url/a/b. Any other base just has the asset URL appended.
		/// </summary>
		private void StartRedirectorCall()
		{
			IsBusy = true;
			String lURL = String.Empty;
			if (fRedirectURL.EndsWith("isbn/"))
			{
				if (fAssetURL.StartsWith("/"))
				{
					lURL = fRedirectURL.Replace("isbn/", "url") + fAssetURL;
				}
				else
				{
					lURL = fRedirectURL.Replace("isbn/", "url/") + fAssetURL;
				}
			}
			else
			{
				lURL = fRedirectURL + fAssetURL;
			}
			fRedirectorCall = new HttpServiceCall(lURL);
			fRedirectorCall.AsyncTaskError += this.RedirectCallError;
			fRedirectorCall.AsyncTaskSuccess += this.RedirectCallSuccess;
			fRedirectorCall.AsyncTaskCanceled += this.RedirectCallCanceled;
			fRedirectorCall.Exec();
		}

		/// <summary>
		/// Starts a header request for fHeaderURLs[fPosition] and returns true when that index
		/// exists. It returns false without starting anything once fPosition has run past the list,
		/// which includes an empty list.
		/// </summary>
		private Boolean StartVersionCheckCall()
		{
			Boolean lResult = false;
			if (fHeaderURLs.Count > fPosition)
			{
				fCheckAssetCall = new HttpServiceCall(this.fHeaderURLs[fPosition]);
				fCheckAssetCall.AsyncTaskError += this.VersionCheckCallError;
				fCheckAssetCall.AsyncTaskSuccess += this.VersionCheckCallSuccess;
				fCheckAssetCall.AsyncTaskCanceled += this.VersionCheckCallCanceled;
				fCheckAssetCall.Exec();
				lResult = true;
			}
			return lResult;
		}
		#endregion

		/// <summary>
		/// Also clears IsBusy, so the callers do not have to do that themselves.
		/// </summary>
		private void NotifyError(String msg)
		{
			this.HasError = true;
			this.IsBusy = false;
			DisplayMessage = msg;
		}

		/// <summary>
		/// Cancels whichever call is still busy, then completes the check. fCheckSuccessful is
		/// false unless a header call succeeded, so a check canceled before that stores no
		/// next-check stamp.
		/// </summary>
		private void Cancel()
		{
			if ((fRedirectorCall != null) && (fRedirectorCall.Busy))
			{
				fRedirectorCall.CancelAsyncTask();
			}
			if ((fCheckAssetCall != null) && (fCheckAssetCall.Busy))
			{
				fCheckAssetCall.CancelAsyncTask();
			}
			OnVersionCheckComplete();
		}

		#region Decoding
		/// <summary>
		/// Walks the children of the document's first node and appends the text of each header or
		/// download element in document order, so list indexes follow that order; other element
		/// names are ignored. Any failure is traced and rethrown as a generic exception naming the
		/// brand.
		/// </summary>
		private void DecodeRedirectorResponse(String inXML)
		{
			try
			{
				var lDoc = new XmlDocument();
				lDoc.XmlResolver = null;
				lDoc.LoadXml(inXML);
				foreach (XmlNode lNode in lDoc.FirstChild.ChildNodes)
				{
					foreach (XmlNode lChildNode in lNode.ChildNodes)
					{
						if (lChildNode.Name.Equals("header"))
						{
							fHeaderURLs.Add(lChildNode.InnerText);
						}
						else if (lChildNode.Name.Equals("download"))
						{
							fDownloadURLs.Add(lChildNode.InnerText);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
				throw new Exception(Brand.Instance.BrandName + " was unable to proces the data sent by the server.");
			}
		}

		/// <summary>
		/// Clears fServerDateTime first, then takes the built attribute of the document's first
		/// node as the server stamp. A missing attribute fails inside the try and is rethrown as a
		/// generic exception.
		/// </summary>
		private void DecodeCheckAssetResponse(String inXML)
		{
			this.fServerDateTime = string.Empty;
			try
			{
				var lDoc = new XmlDocument();
				lDoc.XmlResolver = null;
				lDoc.LoadXml(inXML);
				var lNode = lDoc.FirstChild;
				var lBuildAttribute = lNode.Attributes["built"];
				this.fServerDateTime = lBuildAttribute.Value;
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
				throw new Exception(Brand.Instance.BrandName + " was unable to proces the asset information data sent by the server.");
			}
		}

		#endregion

		/// <summary>
		/// The fCheckComplete flag makes this run at most once per instance, even though the error,
		/// cancel and success paths can all reach it. After a successful check it stores the next
		/// allowed check date, two days ahead, under the asset URL plus .nextversioncheck, then
		/// raises CheckComplete.
		/// </summary>
		private void OnVersionCheckComplete()
		{
			if (fCheckComplete) return;
			fCheckComplete = true;
			if (fCheckSuccessful)
			{
				String lStampKey = String.Format("{0}.nextversioncheck", this.AssetURL);
				var lMViewerPrefs = MViewerPrefs.Instance;
				var dt = DateTime.Now.AddDays(2);
				lMViewerPrefs.SetValue(lStampKey, dt.ToShortDateString());
			}
			var lHandler = this.CheckComplete;
			if (lHandler != null)
			{
				lHandler(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Detaches the handlers from both calls before canceling them, so callbacks from the
		/// cancellation no longer reach this view model. Cancel still completes the check and
		/// raises CheckComplete.
		/// </summary>
		protected override void OnViewClosed()
		{
			if (fRedirectorCall != null)
			{
				fRedirectorCall.AsyncTaskError -= this.RedirectCallError;
				fRedirectorCall.AsyncTaskSuccess -= this.RedirectCallSuccess;
				fRedirectorCall.AsyncTaskCanceled -= this.RedirectCallCanceled;
			}
			if (fCheckAssetCall != null)
			{
				fCheckAssetCall.AsyncTaskError -= this.VersionCheckCallError;
				fCheckAssetCall.AsyncTaskSuccess -= this.VersionCheckCallSuccess;
				fCheckAssetCall.AsyncTaskCanceled -= this.VersionCheckCallCanceled;
			}
			Cancel();
		}

		#endregion

		#region Fields
		private HttpServiceCall fRedirectorCall;
		private HttpServiceCall fCheckAssetCall;
		private String fAssetURL;
		private String fRedirectURL;
		/// <summary>
		/// The built attribute from the last header response, passed to IsNewerDate; it is empty
		/// until a response is decoded.
		/// </summary>
		private String fServerDateTime;
		private String fDisplayDetail;
		private String fDisplayMessage;
		private Boolean fIsBusy;
		private Boolean fHasNewVersion;
		private Boolean fHasError;
		private Boolean fCheckSuccessful;
		private Boolean fCheckComplete;
		private List<String> fHeaderURLs;
		private List<String> fDownloadURLs;
		/// <summary>
		/// Indexes fHeaderURLs for the current header call and fDownloadURLs for a download; it
		/// only moves forward, in VersionCheckCallError.
		/// </summary>
		private Int32 fPosition;
		private String fCancelText;
		#endregion

		#region Commands

		private RelayCommand fDownloadCommand;
		private RelayCommand fCancelCommand;

		#endregion

		#region PropertyChangedEventArgs

		/// <summary>
		/// Each args object is created once for the type and reused for every notification of its
		/// property.
		/// </summary>
		private static PropertyChangedEventArgs sfHasDisplayDetailChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.HasDisplayDetail);
		private static PropertyChangedEventArgs sfDisplayDetailChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.DisplayDetail);
		private static PropertyChangedEventArgs sfDisplayMessageChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.DisplayMessage);
		private static PropertyChangedEventArgs sfIsBusyChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.IsBusy);
		private static PropertyChangedEventArgs sfHasErrorChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.HasError);
		private static PropertyChangedEventArgs sfHasNewVersionChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.HasNewVersion);
		private static PropertyChangedEventArgs sfCancelTextChangedEventArgs = ObservableHelper.CreateArgs<AssetVersionCheckViewModel>(x => x.CancelText);
		#endregion
		/// <summary>
		/// Set by RunCheck so that a second call cannot start the chain again.
		/// </summary>
		bool fRunOnce;
	}
}
