/*
 * Runs one HTTP GET or POST on a background task and sends the response body either to a file
 * through a BinaryWriter or into a string that is handed over on success. Exec picks or receives
 * the writer, marks the request active and starts the task. ExecuteTask builds the HttpWebRequest,
 * adds If-Range and a byte range to resume a partial download, then copies the body through
 * ProcessStream or ProcessTextStream while reporting progress. A 401 or 407 reply makes
 * AuthenticationChallenge prompt for credentials on the dispatcher thread, and valid answers cause
 * a retry. The OnNotify overrides copy outcome, error text and progress back onto the
 * MHttpRequest.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Net;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

using System.IO;
using System.Xml;

using Kerr;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf {
	public class HttpServiceCall : AsyncTask {

		/// <summary>
		/// Built once in the static constructor from version, OS, culture and browser details, then
		/// sent with every request.
		/// </summary>
		public static readonly string USER_AGENT;
		/// <summary>
		/// Used both as the size of the buffered file and response streams and as the length of the
		/// read buffers.
		/// </summary>
		public static readonly int BUF_SIZE;
		
		/// <summary>
		/// Static, so credentials entered for one call apply to later requests of every instance;
		/// both start as the default network credentials.
		/// </summary>
		protected static NetworkCredential fProxyCredentials;
		protected static NetworkCredential fNetworkCredentials;

		/// <summary>
		/// Header names read from 401 and 407 replies; SetCredentials also compares against
		/// WWW_AUTHENTICATE to tell a server challenge from a proxy challenge.
		/// </summary>
		protected static readonly string WWW_AUTHENTICATE;
		protected static readonly string PROXY_AUTHENTICATE;
		
		static HttpServiceCall() {
			USER_AGENT		= "JalreRio-Bookshelf/" + Constants.VersionText + " ("
							+ SystemProfile.OperatingSystemName
							+ "/"
							+ SystemProfile.OperatingSystemInfo
							+ "; "
							+ Thread.CurrentThread.CurrentCulture.ToString()
							+ "; MSIE/"
							+ SystemProfile.InternetExplorerVersion
							+ "; "
							+ MOSVersion.Platform
							+ ", "
							+ MOSVersion.Build
							+ ") "
							+ Brand.Instance.ProductName;
			
			// 3072 bytes per buffer and per read.
			BUF_SIZE		= 3072;
			
			fProxyCredentials		= CredentialCache.DefaultNetworkCredentials;
			fNetworkCredentials		= CredentialCache.DefaultNetworkCredentials;
			
			WWW_AUTHENTICATE		= "WWW-Authenticate";
			PROXY_AUTHENTICATE		= "Proxy-Authenticate";
		}
		
		protected MHttpRequest	fReq;		
		/// <summary>
		/// Holds the challenge parsed for the current attempt; cleared at each new challenge and
		/// again after any response arrives.
		/// </summary>
		protected HttpAuthorization fHttpAuth	= new HttpAuthorization();
		/// <summary>
		/// Kept across retries so a second prompt reuses the same dialog; ConfirmCredentials
		/// disposes it and sets it back to null.
		/// </summary>
		protected PromptForCredential fCredDlg;

		/// <summary>
		/// Filled by ProcessTextStream on the worker and moved to fReq.ResponseString in
		/// OnNotifySuccess.
		/// </summary>
		protected string		fResponseString = String.Empty;
	
		/// <summary>
		/// Set by GetWriter when the output file cannot be opened; ExecuteTask throws it at the
		/// start of an attempt so it reaches the normal error path.
		/// </summary>
		protected Exception		fError;
		/// <summary>
		/// Null means the body is read into fResponseString instead of a file.
		/// </summary>
		protected BinaryWriter	fWriter;
		
		public HttpServiceCall(MHttpRequest req)
		:
			base() {
			fReq 		= req;
		}

		public HttpServiceCall(string url)
		:
			base() {
				fReq 		= new MHttpRequest(url);
		}
		
		public MHttpRequest HttpRequest {
			get { return fReq; }
		}
		
		public void Exec() {
			// Passing true lets an existing file with a known ETag be appended to, so the download
			// resumes.
			Exec(GetWriter(true));
		}
		
		/// <summary>
		/// The writer becomes owned by this object and is closed by CloseStream; the state is set
		/// before Start so observers see Active at once.
		/// </summary>
		public void Exec(BinaryWriter writer) {
			fWriter						= writer;
			Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Run http request for " + fReq.URL , Constants.Verbose);
			fReq.RequestState			= MHttpRequestState.Active;
			Start();
		}

		/// <summary>
		/// Returns null for replies that go to a string (ResponseLocation Memory) and also when
		/// opening the file fails. In that case the error is kept in fError for ExecuteTask to
		/// throw.
		/// </summary>
		protected BinaryWriter GetWriter(bool bCanAppend) {
			BinaryWriter	writer 	= null;
			if (fReq.ResponseLocation == MHttpResponseLocation.Memory) {
				return writer;
			}
			try {
				if (fReq.ResponseLocation == MHttpResponseLocation.File) {
					try {
						// Appending needs all three: the file exists, appending is allowed and an
						// ETag from an earlier partial download is known; otherwise the file is
						// recreated empty.
						if (File.Exists(fReq.DownloadLocation) && bCanAppend != false && fReq.ETag.Length > 0) {
							Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Append to existing file: " + fReq.DownloadLocation, Constants.Verbose);
							FileStream fs				= new FileStream(fReq.DownloadLocation, FileMode.Append, FileAccess.Write);
							BufferedStream	bufStream	= new BufferedStream(fs, BUF_SIZE);
							writer						= new BinaryWriter(bufStream);
						}
						else {
							Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Create new file: " + fReq.DownloadLocation, Constants.Verbose);
							FileStream fs				= File.Create(fReq.DownloadLocation);
							BufferedStream	bufStream	= new BufferedStream(fs, BUF_SIZE);
							writer						= new BinaryWriter(bufStream);
						}
					}
					catch (Exception we) {
						// When DownloadLocation cannot be opened, output moves to a new temp file
						// and the ETag is cleared, because that file holds no partial content to
						// resume.
						fReq.DownloadLocation			= Path.GetTempFileName();
						fReq.ETag						= String.Empty;
						Trace.WriteLineIf(Constants.TSwitch.TraceWarning, "HttpServiceCall - GetWriter error: " + we.ToString(), Constants.Warnings); 
						Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Autorecovery - Create temp file: " + fReq.DownloadLocation, Constants.Verbose);
						FileStream fs				= File.Create(fReq.DownloadLocation);
						BufferedStream	bufStream	= new BufferedStream(fs, BUF_SIZE);
						writer						= new BinaryWriter(bufStream);
					}
				}
				// TempFile always gets a fresh temp path, so it never resumes.
				if (fReq.ResponseLocation == MHttpResponseLocation.TempFile) {
					fReq.DownloadLocation 			= Path.GetTempFileName();
					Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Create temp file: " + fReq.DownloadLocation, Constants.Verbose);
					FileStream fs					= File.Create(fReq.DownloadLocation);
					BufferedStream	bufStream		= new BufferedStream(fs, BUF_SIZE);
					writer							= new BinaryWriter(bufStream);
				}
			}
			catch (Exception ex) {
				// Failures in the fallback or the temp-file branch end here, and ExecuteTask
				// throws the stored error.
				fError			= ex;
				writer			= null;
			}
			return writer;
		}
		
		/// <summary>
		/// Returns true only when the exception carries an HTTP response with a 401 or 407
		/// challenge of a known kind and the prompt left valid credentials; ExecuteTask retries on
		/// true and rethrows on false.
		/// </summary>
		protected bool AuthenticationChallenge(Exception ex) {
			WebException	webException 	= ex as WebException;
			if (webException == null) {
				return false;
			}
			HttpWebResponse response		= webException.Response as HttpWebResponse;
			if (response == null) {
				return false;
			}				
			// Clearing first keeps a challenge from an earlier attempt from being answered again.
			fHttpAuth.Clear();
			if (response.StatusCode == HttpStatusCode.Unauthorized) {
				fHttpAuth.ChallengeHeader	= WWW_AUTHENTICATE;
				fHttpAuth.ChallengeValue	= response.GetResponseHeader(fHttpAuth.ChallengeHeader);
			}
			else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
				fHttpAuth.ChallengeHeader	= PROXY_AUTHENTICATE;
				fHttpAuth.ChallengeValue	= response.GetResponseHeader(fHttpAuth.ChallengeHeader);
			}
			// Without a challenge value there is nothing to answer, so the original exception
			// propagates.
			if (fHttpAuth.ChallengeValue.Equals(String.Empty)) {
				return false;
			}
			if (fHttpAuth.Kind.Equals(String.Empty) == false) {
				// The response URI is stored before prompting, since the dialog and the credential
				// lookup use the target name of fHttpAuth.
				fHttpAuth.Uri					= response.ResponseUri;
				if (fHttpAuth.IsBasic()) {
					Trace.WriteLineIf(Constants.TSwitch.TraceWarning, "HttpServiceCall - Basic challenge: " + fHttpAuth.ChallengeValue, Constants.Info); 
					CredentialsPrompt();
					return fHttpAuth.Valid();
				}
				else if (fHttpAuth.IsDigest()) {
					Trace.WriteLineIf(Constants.TSwitch.TraceWarning, "HttpServiceCall - Digest challenge: " + fHttpAuth.ChallengeValue, Constants.Info); 
					CredentialsPrompt();
					return fHttpAuth.Valid();
				}
				else if (fHttpAuth.IsNTLM() || fHttpAuth.IsKerberos()) {
					Trace.WriteLineIf(Constants.TSwitch.TraceWarning, "HttpServiceCall - " + fHttpAuth.Kind + " authorization requested but not handled.", Constants.Warnings); 
					CredentialsPrompt();
					return fHttpAuth.Valid();
				}
				else {
					// Any other scheme returns false without prompting, so the error propagates.
					Trace.WriteLineIf(Constants.TSwitch.TraceWarning, "HttpServiceCall - Unexpected authorization challenge: " + fHttpAuth.ChallengeValue, Constants.Warnings); 
					return false;
				}
			}
			return false;
		}
		
		/// <summary>
		/// ExecuteTask runs on a background worker, so the dialog is shown through
		/// fDispatcher.Invoke, which blocks the worker until the dialog closes and the credentials
		/// are set.
		/// </summary>
		protected void CredentialsPrompt() {		
			fDispatcher.Invoke(	DispatcherPriority.Normal,
								new DispatcherOperationCallback( delegate {
									SystemCredentialsPrompt();
									return null;
								} ),
								null );
		}

		/// <summary>
		/// The first prompt builds the dialog, with a realm-specific message when a realm is known.
		/// A later prompt means the earlier credentials were refused, so the first stored
		/// credential whose target name matches is deleted before the dialog shows again.
		/// </summary>
		protected void SystemCredentialsPrompt() {
			if (fCredDlg == null) {
				fCredDlg 					= new PromptForCredential();
				fCredDlg.Title				= UIAssets.GetString("CredentialsPromptTitle");
				if (fHttpAuth.Realm.Equals(String.Empty)) {
					fCredDlg.Message			= UIAssets.GetString("CredentialsDialogLine2a");
				}
				else {
					fCredDlg.Message			= String.Format(UIAssets.GetString("CredentialsDialogLine2b"), fHttpAuth.Realm);
				}
				fCredDlg.TargetName				= fHttpAuth.TargetName;
				fCredDlg.GenericCredentials		= true;
				fCredDlg.ExpectConfirmation		= true;
				fCredDlg.DoNotPersist			= false;
				fCredDlg.ShowSaveCheckBox		= false;
				fCredDlg.ExcludeCertificates	= true;
				fCredDlg.RequireCertificate		= false;
				fCredDlg.RequireSmartCard		= false;
			}
			else {
				using (CredentialSet credSet = new CredentialSet()) {
					foreach (Credential cred in credSet) {
						if (cred.TargetName.Equals(fHttpAuth.TargetName)) {
							Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Clearing cached credential: " + cred.TargetName, Constants.Info); 
							cred.Delete();
							break;
						}
					}
				}
			}
			// Only OK copies the user name and password; on cancel fHttpAuth keeps no new
			// credentials and Valid decides whether a retry happens.
			if (System.Windows.Forms.DialogResult.OK == fCredDlg.ShowDialog()) {
				fHttpAuth.UserName			= fCredDlg.UserName;
				fHttpAuth.Password			= fCredDlg.Password;
				SetCredentials();
			}
		}

		/// <summary>
		/// Stores the entered credentials in the static field that matches the challenge: a server
		/// challenge sets network credentials, a proxy challenge sets proxy credentials. A domain
		/// is passed only when one is known.
		/// </summary>
		protected void SetCredentials() {
			if (fHttpAuth.Valid()) {	
				if (fHttpAuth.ChallengeHeader.Equals(WWW_AUTHENTICATE)) {
					Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Setting network credentials " + fHttpAuth.Domain, Constants.Info); 
					if (fHttpAuth.Domain.Equals(String.Empty)) {
						fNetworkCredentials = new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword);
					}
					else {
						fNetworkCredentials = new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword, fHttpAuth.Domain);
					}
				}
				else {
					Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Setting proxy credentials " + fHttpAuth.Domain, Constants.Info); 
					if (fHttpAuth.Domain.Equals(String.Empty)) {
						fProxyCredentials = new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword);
					}
					else {
						fProxyCredentials = new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword, fHttpAuth.Domain);
					}
				}
			}
			else {
				Trace.WriteLineIf(Constants.TSwitch.TraceWarning, "HttpAuthorizaton is not valid.", Constants.Warnings); 
			}
		}

		/// <summary>
		/// Called once a response arrives, which means any credentials sent were accepted. On OS
		/// info starting with "5.0" or a major version below 5, the challenge is only cleared;
		/// otherwise the credentials are confirmed first.
		/// </summary>
		protected void SaveAuthorization() {
			if (SystemProfile.OperatingSystemInfo.StartsWith("5.0")
			|| (Environment.OSVersion.Version.Major < 5)) {
				fHttpAuth.Clear();
			}
			else {
				ConfirmCredentials();
				fHttpAuth.Clear();
			}
		}
		
		/// <summary>
		/// Confirms only when the credentials are valid and the save box was checked, then disposes
		/// the dialog so the next challenge builds a new one.
		/// </summary>
		private void ConfirmCredentials() {
			if (fCredDlg != null) {
				if (fHttpAuth.Valid() && fCredDlg.SaveChecked) {
					fCredDlg.ConfirmCredentials();
				}
				fCredDlg.Dispose();
				fCredDlg		= null;
			}
		}

		protected override void ExecuteTask(object sender, System.ComponentModel.DoWorkEventArgs e) {
			// Stays true when the loop leaves by break on cancel or when a stream copy returns
			// false, so the final block closes the writer; set to false after a normal or error
			// close.
			bool	bCloseStream	= true;
			// Each pass is one attempt; only an answered authentication challenge leads to another
			// pass, everything else ends in break or throw.
			for (int i = 0; i < MAX_RETRY; i++) {
				try {
					Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Exec request: " + fReq.URL , Constants.Info);
					if (fReq == null) {
						break;
					}
					if (fError != null && IsCanceled() == false) {
						// Rethrowing the GetWriter failure here sends it through the catch below,
						// which closes the stream and passes the error on.
						throw fError;
					}
					else if (IsCanceled()) {
						break;
					}
					HttpWebRequest httpReq			= (HttpWebRequest)WebRequest.Create(fReq.URL);
					httpReq.AllowAutoRedirect		= true;
					httpReq.KeepAlive				= true;
					httpReq.UserAgent				= USER_AGENT;
					httpReq.AutomaticDecompression	= DecompressionMethods.GZip | DecompressionMethods.Deflate;
					try {
						// The preference is in minutes: the default 5 gives 300000 ms. If reading
						// it throws, the timeout is 120000 ms, which is two minutes.
						int timeout					= MViewerPrefs.Instance.GetIntValue("DownloadTimeoutMinutes", 5);
						httpReq.Timeout				= timeout * 60 * 1000;
					}
					catch (Exception) {
						httpReq.Timeout				= 120000;  
					}
					WebHeaderCollection headers			= fReq.Headers;
					if (headers.Count > 0) {
						httpReq.Headers				= headers;
						
						StringBuilder hstr			= new StringBuilder();
						foreach(string key in httpReq.Headers.AllKeys) {
							hstr.Append(key);
							hstr.Append(": ");
							hstr.Append(httpReq.Headers[key]);				
							hstr.Append("\n");
						}
						
						Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Headers (Request): \n" + hstr.ToString(), Constants.Info);
					}
					
					// Byte offset where writing resumes; it stays 0 unless a partial download is
					// continued.
					int writerpos			= 0;

					if (fWriter != null) {
						Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Request is a download" , Constants.Info);
						//resume support
						if (!fReq.ETag.Equals(String.Empty)) {
							httpReq.Headers.Add("If-Range", fReq.ETag);
							
							FileInfo info	= new FileInfo(fReq.DownloadLocation);
							writerpos		= (int)info.Length;
							
							httpReq.AddRange(writerpos);
						}
					}
					// For POST the body is written before GetResponse; the content type defaults
					// to form encoding when the request sets none.
					if (fReq.IsPost) {
						httpReq.Method					= "POST";
						byte[] data						= fReq.PostData;
						string contentType				= fReq.ContentType;
						if (contentType.Equals(String.Empty)) {
							contentType					= "application/x-www-form-urlencoded";
						}
						
						httpReq.ContentType				= contentType;
						httpReq.ContentLength			= data.Length;
					
						string dataLog					= fReq.GetPostData();
						if (dataLog.Length > 0) {
							Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Request method is POST. {" + contentType + "}\n" + dataLog, Constants.Info);
						}
						else {
							Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Request method is POST. Binary post data size = " + data.Length, Constants.Info);
						}

						Stream outStream				= httpReq.GetRequestStream();
						outStream.Write(data, 0, data.Length);
						outStream.Close();
					}
					else {
						Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Request method is GET" , Constants.Info);
						httpReq.Method					= "GET";
					}
					// Read on every attempt, so credentials set by SetCredentials during a
					// challenge are used by the retry.
					httpReq.Credentials				= fNetworkCredentials;
					httpReq.Proxy.Credentials		= fProxyCredentials;
					
					ReportProgress(0, -1);				
					
					using (HttpWebResponse httpResp	= (HttpWebResponse)httpReq.GetResponse()) {
						// Reaching here means any credentials sent were accepted, so they are
						// confirmed and the challenge is cleared.
						SaveAuthorization();
	
						if (IsCanceled()) { break; }
	
						if (Constants.TSwitch.TraceVerbose && httpResp.Headers != null && httpResp.Headers.Count > 0) {
							StringBuilder headerStr			= new StringBuilder();
							foreach(string key in httpResp.Headers.AllKeys) {
								headerStr.Append(key);
								headerStr.Append(": ");
								headerStr.Append(httpResp.Headers[key]);				
								headerStr.Append("\n");
							}
	
							Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Headers (response): \n" + headerStr.ToString(), Constants.Verbose);
						}

						// HttpWebResponse gives -1 when the length is unknown; the free-space
						// check runs only for a positive length and a known root folder.
						int length						= (int)httpResp.ContentLength;
						if (length > 0) {
							if (!fReq.RootFolder.Equals(String.Empty)) {
								JalreRio.Bookshelf.Base.DISKINFO diskInfo 		= JalreRio.Bookshelf.Base.Win32Func.GetDiskFreeSpace(fReq.RootFolder);
								if (diskInfo.ulFreeBytesAvailable < ((UInt64)length)) {
									throw new System.Exception("Insufficient space on drive.");
								}
							}
						}
						Stream inStream			= httpResp.GetResponseStream();
						
						if (fWriter != null) {						
							String etag			= String.Empty;
							// The response ETag is read only for resumable file downloads;
							// otherwise etag stays empty.
							if (fReq.AllowResume
							&& fReq.ResponseLocation != MHttpResponseLocation.Memory) {
								etag			= httpResp.Headers["ETag"];
								if (etag == null) {
									etag			= String.Empty;
								}
							}
							// A stored ETag that differs from the reply's (or an empty reply ETag)
							// means the content changed or resume is off. The partial file is
							// deleted, a new writer opened without append, and writing starts at
							// 0.
							if (fReq.ETag.Length > 0 && (fReq.ETag.Equals(etag) == false)) {
								Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "ETag does not match. No resume." , Constants.Info);
								writerpos		= 0;
								CloseStream(true);
								fWriter			= GetWriter(false);
							}
							if (etag.Length > 0) {
								// The new ETag is stored on the request through the dispatcher
								// thread, so a later Exec can resume from it.
								fDispatcher.Invoke(	DispatcherPriority.Normal,
									new DispatcherOperationCallback( delegate {
										fReq.ETag	= etag;
										return null;
									} ),
									null );
							}
							// False means canceled; break leaves bCloseStream true so the final
							// block closes the writer.
							if (ProcessStream(fWriter, inStream, writerpos, length)) {
							}
							else {
								break;
							}
						}	
						else	{
							if (!ProcessTextStream(inStream, writerpos, length)) {
								break;
							}
						}
						if (IsCanceled()) {
							break;
						}
						// Success closes the file without deleting it.
						CloseStream(false);
						bCloseStream					= false;
					}
				}	
				catch (Exception we) {
					// A retry happens only on an answered challenge and never on the last pass.
					// Otherwise, unless canceled, the partial file is deleted and the exception
					// rethrown.
					if (i < MAX_RETRY - 1 && AuthenticationChallenge(we)) {
						// retry
						continue;
					}
					else {
						if (IsCanceled() == false) {
							CloseStream(true);
							bCloseStream						= false;
						}
						throw;
					}
				}
				
				// no need to retry
				break;
			}
			
			//in case of error or cancel
			try {
				// After a cancel or an early exit the partial file is kept when AllowResume is set
				// and deleted otherwise; errors while closing are ignored.
				if (bCloseStream) {
					CloseStream(!fReq.AllowResume);
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Memory requests never touch a writer or file. fWriter is set to null only when Flush and
		/// Close succeed.
		/// </summary>
		private void CloseStream(bool inDelete) {
			if (fWriter != null && fReq.ResponseLocation != MHttpResponseLocation.Memory) {
				try {
					fWriter.Flush();
					fWriter.Close();	
					fWriter			= null;
				}
				catch (Exception) {}
				if (inDelete) {
					try {
						if (File.Exists(fReq.DownloadLocation)) {
							File.Delete(fReq.DownloadLocation);
						}
					}
					catch (Exception) {}
				}
			}
		}
		
		/// <summary>
		/// Checks the task's own flag and the request's state; a request canceled from outside is
		/// turned into a task cancel here.
		/// </summary>
		private bool IsCanceled()
		{
			if (fCanceled) {
				return true;
			}
			if (fReq.RequestState == MHttpRequestState.Canceled) {
				CancelAsyncTask();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Progress values are absolute in the file: resuming at 40000 with 60000 bytes remaining
		/// reports max 100000. An unknown length (-1) is passed on as max unchanged. Returns false
		/// on cancel, true when the body ends.
		/// </summary>
		private bool ProcessStream(BinaryWriter inWriter, Stream stream, int start, int length)
		{
			Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "ProcessStream(w, " + start + ", " + length + ", dlg)", Constants.Info );
			if (length > 0) {
				ReportProgress(start, length + start);	
			}
			else {
 				ReportProgress(start, length);	
			}
			BufferedStream		stream2				= new BufferedStream(stream, BUF_SIZE);
			BinaryReader		reader				= new BinaryReader(stream2);

			DateTime now							= DateTime.Now;
			long nextReportTicks					= 0;
			
			int read								= 1;
			int pos									= start;
			byte[] buffer							= new byte[BUF_SIZE];
			while (read > 0) {
				read								= reader.Read(buffer, 0, BUF_SIZE);
				if (IsCanceled()) {
					reader.Close();
					return false;
				}
				if (read > 0) {
					pos								+= read;
					inWriter.Write(buffer, 0, read);
					DateTime now2					= DateTime.Now;
					long elapsedTicks				= (now2.Ticks - now.Ticks);
					// Reports are throttled: the threshold grows by 2,000,000 ticks (0.2 s) per
					// report and is compared with time since start, so the first chunk reports at
					// once.
					if (elapsedTicks > nextReportTicks) {
						nextReportTicks				+= 2000000;
						if (length > 0) {
							ReportProgress(pos, length + start);	
						}
						else {
			 				ReportProgress(pos, length);	
						}
					}
				}
			}
			// One last report after the loop makes the final position visible even if the last
			// chunk fell inside the throttle window.
			if (length > 0) {
				ReportProgress(pos, length + start);	
			}
			else {
 				ReportProgress(pos, length);	
			}
			reader.Close();
			return true;
		}

		/// <summary>
		/// Decodes the body as UTF-8 into fResponseString, with the same progress rules as
		/// ProcessStream; pos counts decoded characters. Returns false on cancel, leaving
		/// fResponseString unchanged.
		/// </summary>
		private bool ProcessTextStream(Stream stream, int start, int length)
		{
			Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "ProcessTextStream(s, " + start + ", " + length + ", dlg)", Constants.Info);
			if (length > 0) {
				ReportProgress(start, length + start);	
			}
			else {
 				ReportProgress(start, length);	
			}
			BufferedStream		stream2				= new BufferedStream(stream, BUF_SIZE);
			StreamReader		reader				= new StreamReader(stream2, Encoding.UTF8);

			StringBuilder		outString;
			// A known length is used only as the initial capacity of the builder.
			if (length > 0) {
				outString						= new StringBuilder(length);
			}
			else {
				outString						= new StringBuilder();
			}
			
			DateTime now							= DateTime.Now;
			long nextReportTicks					= 0;
			
			int read								= 1;
			int pos									= start;
			char[] buffer							= new char[BUF_SIZE];
			while (read > 0) {
				read								= reader.Read(buffer, 0, BUF_SIZE);
				if (IsCanceled()) {
					reader.Close();
					outString							= null;
					return false;
				}
				if (read > 0) {
					pos								+= read;
					outString.Append(buffer, 0, read);
					DateTime now2					= DateTime.Now;
					long elapsedTicks				= (now2.Ticks - now.Ticks);
					if (elapsedTicks > nextReportTicks) {
						nextReportTicks				+= 2000000;
						if (length > 0) {
							ReportProgress(pos, length + start);	
						}
						else {
			 				ReportProgress(pos, length);	
						}
					}
				}
			}
			if (length > 0) {
				ReportProgress(pos, length + start);	
			}
			else {
 				ReportProgress(pos, length);	
			}
			reader.Close();
			fResponseString 							= outString.ToString();
			outString									= null;
			// With verbose tracing on, an XML reply is reparsed and indented before it is logged;
			// other text is logged as received.
			if (Constants.TSwitch.TraceVerbose) {
				if (fResponseString.StartsWith("<?xml") && Constants.TSwitch.TraceVerbose) {
					XmlDocument	dt						= new XmlDocument();
					dt.LoadXml(fResponseString);

					MemoryStream	memStream 			= new MemoryStream();
					XmlTextWriter	writer 				= new XmlTextWriter(memStream, Encoding.UTF8);
					writer.Formatting					= Formatting.Indented;
					dt.Save(writer);

					memStream.Position					= 0;
					
					StreamReader	sr 					= new StreamReader(memStream);
					String			str					= sr.ReadToEnd();

					Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "\n" + str , Constants.Verbose);	
				}
				else {
					Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "\n" + fResponseString , Constants.Verbose);	
				}
			}
			return true;
		}

		/// <summary>
		/// Turns the exception into the text stored in fReq.Error. A 404 gets a localized message.
		/// Other protocol errors keep the message from its first "(", so "The remote server
		/// returned an error: (500) Internal Server Error." becomes "(500) Internal Server Error.".
		/// Non-protocol web errors use the status name, such as "Timeout".
		/// </summary>
		private void SetError(Exception ex) {
			WebException				webEx		= ex as WebException;
			if (webEx != null) {
				if (webEx.Status == WebExceptionStatus.ProtocolError) {
					HttpWebResponse		response 	= webEx.Response as HttpWebResponse;
					if (response != null && response.StatusCode == HttpStatusCode.NotFound) {
						fReq.Error				= UIAssets.GetString("DownloadNotAvailable");
					}
					else {
						int						start;
						start					= webEx.Message.IndexOf("(");
						// A "(" at index 0 or a missing one falls through to the whole message, or
						// to the status name when the message is empty.
						if (start > 0) {
							fReq.Error				= webEx.Message.Substring(start);
						}
						else {
							if (webEx.Message.Length > 0) {
								fReq.Error					= webEx.Message;
							}
							else {
								fReq.Error					= webEx.Status.ToString();
							}
						}
					}
				}
				else {
					fReq.Error				= webEx.Status.ToString();
				}
			}
			else {
				fReq.Error					= ex.Message;
			}
		}
		/// <summary>
		/// A canceled task reports no error and leaves the request state as set by the cancel path.
		/// </summary>
		protected override void OnNotifyError(Exception ex) {
			if (IsCanceled()) { return; }
			
			SetError(ex);

			fReq.RequestState			= MHttpRequestState.Failed;
			base.OnNotifyError(ex);
		}

		protected override void OnNotifyStart() {
			if (IsCanceled()) { return; }

			fReq.RequestState			= MHttpRequestState.Active;
			base.OnNotifyStart();
		}
		
		/// <summary>
		/// The response string is moved only when non-empty, so file downloads leave
		/// fReq.ResponseString as it was. An exception thrown by the base handlers is turned into
		/// an error notification.
		/// </summary>
		protected override void OnNotifySuccess() {
			if (IsCanceled()) { return; }
			
			try {
				if (fResponseString.Equals(String.Empty) == false) {
					fReq.ResponseString 	= fResponseString;
					fResponseString			= String.Empty;
				}

				fReq.RequestState			= MHttpRequestState.Success;
			    base.OnNotifySuccess();
				
			}
			catch (Exception ex) {
				Trace.WriteLineIf( Constants.TSwitch.TraceError, ex.ToString()+"\n"+ex.StackTrace, Constants.Exceptions);
				OnNotifyError(ex);
			}
		}
		
		/// <summary>
		/// Exceptions from cancel handlers are only traced, so cancellation always ends quietly.
		/// </summary>
		protected override void OnNotifyCanceled() {
			try {
				fReq.RequestState			= MHttpRequestState.Canceled;
			    base.OnNotifyCanceled();
			}
			catch (Exception ex) {
				Trace.WriteLineIf( Constants.TSwitch.TraceError, ex.ToString()+"\n"+ex.StackTrace, Constants.Exceptions);
			}
		}
		
		/// <summary>
		/// Position and maximum are copied to the request before the base raises its own progress
		/// event.
		/// </summary>
		protected override void OnNotifyProgress(AsyncTaskProgressEventArgs e) {
			fReq.SetProgress(e.State.Pos, e.State.Max);
			base.OnNotifyProgress(e);
		}

	}
}
