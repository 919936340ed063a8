using System;
using System.Diagnostics;
using System.Xml;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Asks the locations service for the live service addresses (with credentials in the URL it
	/// also signs in and hands out the licence address). LocationsLoaded fires once the call ends,
	/// however it ended; an empty LicenseURL together with Error tells a failure.
	/// </summary>
	public class WebGetLocations
	{
		private HttpServiceCall fCall;
		private Exception fError;

		public event EventHandler LocationsLoaded;

		public WebGetLocations()
		{
			LicenseURL = LandingURL = HelpURL = OnlineURL = NotesURL = StoreURL = CrashURL = SupportURL = UserURL
				= ForgotURL = PrivacyURL = FeedbackURL = BuyBookURL = ActivationHelpURL = String.Empty;
		}

		public string LicenseURL { get; private set; }
		public string LandingURL { get; private set; }
		public string HelpURL { get; private set; }
		public string OnlineURL { get; private set; }
		public string NotesURL { get; private set; }
		public string StoreURL { get; private set; }
		public string CrashURL { get; private set; }
		public string SupportURL { get; private set; }
		public string UserURL { get; private set; }
		public string ForgotURL { get; private set; }
		public string PrivacyURL { get; private set; }
		public string FeedbackURL { get; private set; }
		public string BuyBookURL { get; private set; }
		public string ActivationHelpURL { get; private set; }

		/// <summary>
		/// Why the last call gave no licence address; Data["error-code"] holds the service's code.
		/// </summary>
		public Exception Error { get { return fError ?? new Exception(UIAssets.GetString("SignInFailed")); } }

		public bool Busy { get { return fCall != null && fCall.Busy; } }

		public void AsyncGetLocations(string url)
		{
			fError = null;
			fCall = new HttpServiceCall(url);
			fCall.AsyncTaskSuccess += (s, e) => Parse(fCall.HttpRequest.ResponseString);
			fCall.AsyncTaskError += (s, ex) => fError = ex;
			fCall.AsyncTaskEnd += (s, e) => { if (LocationsLoaded != null) LocationsLoaded(this, EventArgs.Empty); };
			fCall.Start();
		}

		public void Cancel()
		{
			if (fCall != null)
				fCall.CancelAsyncTask();
		}

		/// <summary>
		/// Reads &lt;locations&gt; (one element per address) or &lt;error-response&gt;
		/// (error-code, error-text).
		/// </summary>
		internal void Parse(string inXML)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(inXML);
				XmlElement root = doc.DocumentElement;
				if (root.Name.Equals("error-response"))
				{
					XmlNode text = root.SelectSingleNode("error-text"), code = root.SelectSingleNode("error-code");
					fError = new Exception(text != null ? text.InnerText : UIAssets.GetString("SignInFailed"));
					if (code != null)
						fError.Data["error-code"] = code.InnerText.Trim();
					return;
				}
				Func<string, string> get = name => { XmlNode n = root.SelectSingleNode(name); return n != null ? n.InnerText.Trim() : String.Empty; };
				LicenseURL = get("license");
				LandingURL = get("landing");
				HelpURL = get("help");
				OnlineURL = get("online");
				NotesURL = get("notes");
				StoreURL = get("store");
				CrashURL = get("crash");
				SupportURL = get("support");
				UserURL = get("user");
				ForgotURL = get("forgot");
				PrivacyURL = get("privacy");
				FeedbackURL = get("feedback");
				BuyBookURL = get("buy-book");
				ActivationHelpURL = get("activation-help");
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString(), Constants.Exceptions);
				fError = ex;
			}
		}
	}
}
