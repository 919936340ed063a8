using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// The program: starts the services and the bookshelf window, takes over the arguments of
	/// later launches, and shuts everything down in order.
	/// </summary>
	public partial class App : Application
	{
		private Mutex fInstanceMutex;
		private BookshelfIPC fIPC;
		private LicenseCheck fLicenseCheck;
		private bool fExiting;

		/// <summary>
		/// Raised first on exit, so native windows can let go of their resources.
		/// </summary>
		public event EventHandler<EventArgs> AppExit;

		#region Start

		protected override void OnStartup(StartupEventArgs e)
		{
			// The brand comes first: the pipe and mutex names below cache its product name.
			Brand.Instance.BrandName = ConfigurationManager.AppSettings["Brand"] ?? Brand.JALRERIO_BOOKSHELF;
			base.OnStartup(e);
			DispatcherUnhandledException += CrashReportService.TheUnhandledExceptionHandler;
			AppDomain.CurrentDomain.UnhandledException += CrashReportService.OnCurrentDomainUnhandledException;
			ViewDispatcher.Initialize();

			// One copy per user: a later launch hands its arguments to the running copy and quits.
			bool first;
			fInstanceMutex = new Mutex(true, "Local\\" + Brand.Instance.ProductName.Replace(' ', '-') + ".StartupArgs", out first);
			if (!first)
			{
				new BookshelfIPC().SendIPCMessage(Array.ConvertAll(e.Args, a => File.Exists(a) ? Path.GetFullPath(a) : a));
				fInstanceMutex.Dispose();
				fInstanceMutex = null;
				Shutdown();
				return;
			}
			fIPC = new BookshelfIPC(true);

			HttpRequestService.Start();
			// The viewer library asks for its user interface strings (category titles, messages) by name.
			MLocalizeStringRequest.Instance.LocalizeString += args => args.LocalizedString = UIAssets.GetString(args.Name);

			// The config file can force software rendering; then the preference can't turn it off.
			string render = ConfigurationManager.AppSettings["SoftwareRendering"];
			bool forced = "true".Equals(render, StringComparison.OrdinalIgnoreCase);
			ViewManager.CanSetSoftwareRendering = !forced;
			ViewManager.SoftwareRendering = forced || MViewerPrefs.Instance.SoftwareRendering;

			if (!CheckEULA())
			{
				ExitApplication(false);
				return;
			}
			CheckNotesUpgrade();

			NoteSharingService.Instance.CheckSharingTimer();
			CrashReportService.CheckForErrorReportCompleted += OnCheckForErrorReportCompleted;

			MainWindow = ViewManager.ShowBookshelf();
			// The modal pages above ran with an explicit shutdown; from here the last window ends it.
			ShutdownMode = ShutdownMode.OnLastWindowClose;
			ProcessStartupArgs(e.Args);
		}

		/// <summary>
		/// On first run the licence agreement must be accepted; returns false when it is declined.
		/// </summary>
		private bool CheckEULA()
		{
			EULAViewModel eula = new EULAViewModel();
			if (!eula.EULAExists || eula.EULAAccepted)
				return true;
			if (new EULADialog { DataContext = eula }.ShowDialog() != true)
				return false;
			eula.AcceptEULA();
			return true;
		}

		/// <summary>
		/// Brings an old notes database up to date, showing progress when the upgrade asks for it.
		/// </summary>
		private void CheckNotesUpgrade()
		{
			using (MNoteUpgrade upgrade = new MNoteUpgrade())
			{
				if (!upgrade.NeedsUpgrade)
					return;
				if (upgrade.NeedsDialog)
					new NotesUpgradeDialog().ShowDialog();
				else
					upgrade.UpgradeDatabase();
			}
		}

		/// <summary>
		/// Once a pending crash report is dealt with, the licence is checked in the background.
		/// </summary>
		private void OnCheckForErrorReportCompleted(object sender, EventArgs e)
		{
			CrashReportService.CheckForErrorReportCompleted -= OnCheckForErrorReportCompleted;
			if (fLicenseCheck != null || !LicenseCheck.CanCheck())
				return;
			fLicenseCheck = new LicenseCheck();
			fLicenseCheck.Completed += OnLicenseCheckCompleted;
			fLicenseCheck.RunCheck();
		}

		private void OnLicenseCheckCompleted(object sender, EventArgs e)
		{
			LicenseCheck check = fLicenseCheck;
			fLicenseCheck = null;
			check.Completed -= OnLicenseCheckCompleted;
			if ((check.NeedsUpdate || check.RequireDeactivate || check.RequireBookListUpdate) && check.CanShowNotification())
			{
				string key = check.RequireDeactivate ? "LicenseRequireDeactivate" : (check.RequireBookListUpdate ? "BookListUpdateNeeded" : "LicenseUpdateNeeded");
				MessageViewModel vm = new MessageViewModel();
				vm.Title = Brand.Instance.BrandName;
				vm.Instruction = String.Format(UIAssets.GetString(key), Brand.Instance.BrandName);
				vm.Description = String.Empty;
				vm.AcceptText = UIAssets.GetString("UpdateNow");
				vm.CancelText = UIAssets.GetString("UpdateLater");
				if (ViewManager.Show(vm) == true)
					UpdateLicense(true);
				else
					check.DelayCheck();
			}
			check.Dispose();
		}

		/// <summary>
		/// Handles a command line: the register flag, then links and files to open. Called on the
		/// IPC thread for a later launch, so the work goes to the UI thread.
		/// </summary>
		public void ProcessStartupArgs(string[] args)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (args == null || args.Length == 0)
				{
					ViewManager.ShowBookshelf();
					return;
				}
				foreach (string arg in args)
				{
					if (String.IsNullOrEmpty(arg))
						continue;
					if (arg.TrimStart('-', '/').Equals("register", StringComparison.OrdinalIgnoreCase))
					{
						ViewManager.ShowBookshelf();
						ViewManager.BookshelfRegister();
					}
					else if (File.Exists(arg))
						ViewManager.ActivateLink("file:///" + Path.GetFullPath(arg), null);
					else
						ViewManager.ActivateLink(arg, null);
				}
			}));
		}

		#endregion
		#region Services for the program

		/// <summary>
		/// Is there a network? If not, the user is told unless silent.
		/// </summary>
		public bool CheckNetwork(bool silent)
		{
			if (SystemProfile.HasNetworkIP)
				return true;
			if (!silent)
				MessageBox.Show(String.Format(UIAssets.GetString("NoNetworkMessage"), Brand.Instance.BrandName),
								UIAssets.GetString("NetworkErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			return false;
		}

		/// <summary>
		/// Runs the licence update; shown brings the bookshelf forward, where its progress shows.
		/// </summary>
		public void UpdateLicense(bool shown)
		{
			if (shown)
				ViewManager.ShowBookshelf();
			AppCommand.UpdateLicense.Execute(null);
		}

		/// <summary>
		/// Asks the version service whether a newer program exists and offers it; silent says
		/// nothing when there is none or the check fails.
		/// </summary>
		public void VersionCheck(bool silent)
		{
			if (!CheckNetwork(silent))
				return;
			HttpServiceCall call = new HttpServiceCall(String.Format("{0}{1}?version={2}",
				Constants.DORREZOServiceBaseHREF, Constants.BookshelfVersionCheckHREF, Uri.EscapeDataString(Constants.VersionText)));
			call.AsyncTaskSuccess += (s, e) => OnVersionChecked(call.HttpRequest.ResponseString, silent);
			call.AsyncTaskError += (s, ex) =>
			{
				if (!silent)
					ShowError(ex is WebException ? FormatWebExceptionMessage((WebException)ex) : ex.Message);
			};
			call.Exec();
		}

		/// <summary>
		/// The answer is &lt;version-check&gt; with the newest &lt;version&gt; and the &lt;href&gt; to get it,
		/// or an &lt;error-response&gt; with its &lt;error-text&gt;.
		/// </summary>
		private void OnVersionChecked(string response, bool silent)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(response);
				XmlElement root = doc.DocumentElement;
				if (root.Name.Equals("error-response"))
					throw new Exception(root["error-text"].InnerText);
				Version latest = new Version(root["version"].InnerText.Trim());
				if (latest > new Version(Constants.VersionMajor, Constants.VersionMinor, Constants.VersionBug))
				{
					MessageViewModel vm = new MessageViewModel();
					vm.Title = Brand.Instance.BrandName;
					vm.Instruction = String.Format(UIAssets.GetString("NewVersionAvailable"), Brand.Instance.BrandName, latest);
					vm.Description = String.Empty;
					vm.AcceptText = UIAssets.GetString("Download");
					vm.CancelText = UIAssets.GetString("UpdateLater");
					if (ViewManager.Show(vm) == true)
						ViewManager.ShowURL(root["href"].InnerText.Trim());
				}
				else if (!silent)
					MessageBox.Show(String.Format(UIAssets.GetString("VersionIsCurrent"), Brand.Instance.BrandName, Constants.VersionText),
									Brand.Instance.BrandName, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString(), Constants.Exceptions);
				if (!silent)
					ShowError(ex.Message);
			}
		}

		/// <summary>
		/// The user's text for a failed web call; a refused secure connection (an old TLS level)
		/// and a server's error status get their own wording.
		/// </summary>
		public string FormatWebExceptionMessage(WebException we)
		{
			HttpWebResponse response = we.Response as HttpWebResponse;
			if (we.Status == WebExceptionStatus.SecureChannelFailure || we.Status == WebExceptionStatus.TrustFailure)
				return String.Format(UIAssets.GetString("SecureConnectionError"), Brand.Instance.BrandName, we.Message);
			if (we.Status == WebExceptionStatus.ProtocolError && response != null)
				return String.Format(UIAssets.GetString("ServerErrorMessage"), (int)response.StatusCode, response.StatusDescription);
			return we.Message;
		}

		/// <summary>
		/// Fetches a missing or damaged asset again from the download address the redirector gives
		/// for it, as for a new edition; ask shows that check in its dialog first.
		/// </summary>
		public void DownloadAsset(string url, bool ask)
		{
			string redirector = MAssetManager.Instance.RedirectorURL;
			if (ask || String.IsNullOrEmpty(url) || String.IsNullOrEmpty(redirector))
			{
				AssetVersionCheck(url, redirector, false);
				return;
			}
			AssetVersionCheckViewModel vm = new AssetVersionCheckViewModel(url, redirector);
			vm.CheckComplete += (s, e) =>
			{
				if (vm.HasError)
					ShowError(vm.DisplayMessage);
				else
					vm.DownloadCommand.Execute(null);
			};
			vm.RunCheck();
		}

		public void DownloadAsset(string assetURL, string downloadURL)
		{
			MAssetDownload.Instance.AddDownload(assetURL, downloadURL);
		}

		/// <summary>
		/// Finds the titles of these collections (MNavTreeItem) that are not on this computer and
		/// fetches them.
		/// </summary>
		public void DownloadMissingAssets(ArrayList categories)
		{
			if (!CheckNetwork(false))
				return;
			AsyncMissingAssets task = new AsyncMissingAssets(categories);
			task.AsyncTaskSuccess += (s, e) =>
			{
				foreach (string url in task.MissingAssets)
					DownloadAsset(url, false);
			};
			task.Start();
		}

		/// <summary>
		/// Queues the library that a content link names; after a licence update when asked, so the
		/// new titles are licensed first.
		/// </summary>
		public void AutoQueueContentDownload(string contentHref, bool afterLicenseUpdate)
		{
			if (!CheckNetwork(false))
				return;
			if (!afterLicenseUpdate)
			{
				QueueContent(contentHref);
				return;
			}
			UpdateLicenseViewModel ulvm = AppCommand.UpdateLicense.UpdateLicenseVM;
			EventHandler<EventArgs> done = null;
			done = (s, e) =>
			{
				ulvm.LicenseUpdateDone -= done;
				if (MAssetManager.Instance.MachineValidForLicense)
					QueueContent(contentHref);
			};
			ulvm.LicenseUpdateDone += done;
			UpdateLicense(true);
		}

		/// <summary>
		/// The answer is a &lt;library&gt;, or holds some, as the pick list and registration answers do.
		/// </summary>
		private void QueueContent(string contentHref)
		{
			HttpServiceCall call = new HttpServiceCall(contentHref);
			call.AsyncTaskSuccess += (s, e) =>
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(call.HttpRequest.ResponseString);
					XmlElement root = doc.DocumentElement;
					if (root.Name.Equals("error-response"))
						ShowError(root["error-text"].InnerText);
					else if (root.Name.Equals("library"))
						MAssetDownload.Instance.AddDownloadsFromXML(root.OuterXml);
					else
						foreach (XmlNode node in root.ChildNodes)
							if (node.Name.Equals("library"))
								MAssetDownload.Instance.AddDownloadsFromXML(node.OuterXml);
				}
				catch (Exception ex)
				{
					Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString(), Constants.Exceptions);
					ShowError(ex.Message);
				}
			};
			call.AsyncTaskError += (s, ex) => ShowError(ex is WebException ? FormatWebExceptionMessage((WebException)ex) : ex.Message);
			call.Exec();
		}

		/// <summary>
		/// Looks for a newer edition of an asset; in the background only when one is due and
		/// found, otherwise with the dialog showing the check.
		/// </summary>
		public void AssetVersionCheck(string assetURL, string redirectorURL, bool background)
		{
			if (String.IsNullOrEmpty(assetURL) || String.IsNullOrEmpty(redirectorURL))
				return;
			if (background ? !AssetVersionCheckViewModel.CanBackgroundCheck(assetURL) : !CheckNetwork(false))
				return;
			AssetVersionCheckViewModel vm = new AssetVersionCheckViewModel(assetURL, redirectorURL);
			if (background)
				vm.CheckComplete += (s, e) =>
				{
					if (vm.HasNewVersion)
						new AssetVersionCheckDialog { Owner = ViewManager.ActiveWindow, DataContext = vm }.ShowDialog();
				};
			vm.RunCheck();
			if (!background)
				new AssetVersionCheckDialog { Owner = ViewManager.ActiveWindow, DataContext = vm }.ShowDialog();
		}

		public void RefreshSubscriptions()
		{
			if (CheckNetwork(false))
				MMarkerDatabase.Instance.CheckForSubscriptions();
		}

		/// <summary>
		/// A link followed in an embedded page.
		/// </summary>
		public void Navigate(string url)
		{
			ViewManager.ActivateLink(url, null);
		}

		private static void ShowError(string message)
		{
			MessageBox.Show(message, UIAssets.GetString("NetworkErrorCaption"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		#endregion
		#region Exit

		/// <summary>
		/// Ends the program in order: AppExit, the windows close (saving their state), the
		/// services stop, the preferences are saved. crashed gives a failure exit code.
		/// </summary>
		public void ExitApplication(bool crashed)
		{
			// Closing the windows must not end the program before Shutdown gives it its exit code.
			ShutdownMode = ShutdownMode.OnExplicitShutdown;
			if (fExiting)
				return;
			Stop();
			Shutdown(crashed ? 1 : 0);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// The last window closed: the same order, unless ExitApplication ran it already.
			if (!fExiting && fInstanceMutex != null)
				Stop();
			base.OnExit(e);
		}

		private void Stop()
		{
			fExiting = true;
			Try(() => { if (AppExit != null) AppExit(this, EventArgs.Empty); });
			Try(ViewManager.CloseAll);
			Try(HttpRequestService.Stop);
			Try(CopyFileController.Instance.OnShutdown);
			Try(MAssetDownload.Instance.OnShutdown);
			Try(NoteSharingService.Instance.Dispose);
			Try(() => { if (fIPC != null) fIPC.Dispose(); });
			Try(MViewerPrefs.Instance.Save);
			Try(() => { if (fInstanceMutex != null) fInstanceMutex.ReleaseMutex(); });
		}

		private static void Try(Action step)
		{
			try
			{
				step();
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		#endregion
	}
}
