using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Addresses of the web services. Those with a relative HREF in Constants are built from
	/// Constants.DORREZOServiceBaseHREF each time they are read, until a service location sets
	/// them; the others stay empty until the locations service supplies them.
	/// </summary>
	public static class DORREZOServices
	{
		private static string fAccountHREF, fForgotHREF, fPrivacyPolicyHREF, fFeedbackHREF;
		private static string fStoreBaseHREF = string.Empty;
		private static string fNotesBaseHREF = string.Empty;
		private static string fBuyBookHREF = string.Empty;
		private static string fActivationHelpHREF = string.Empty;

		/// <summary>
		/// The key that matches the base address in use.
		/// </summary>
		private static string APIKey
		{
			get
			{
				string baseHREF = Constants.DORREZOServiceBaseHREF.ToLowerInvariant();
				if (baseHREF.Contains("staging"))
					return Constants.StagingAPIKey;
				if (baseHREF.Contains("dev"))
					return Constants.DevelopmentAPIKey;
				return Constants.ProductionAPIKey;
			}
		}

		/// <summary>
		/// A service address with the API key as its first query value, so callers append
		/// further values with "&amp;".
		/// </summary>
		private static string Service(string inRelativeHREF)
		{
			return Constants.DORREZOServiceBaseHREF + inRelativeHREF + "?api_key=" + APIKey;
		}

		public static string LocationsHREF { get { return Service(Constants.LocationsHREF); } }
		/// <summary>
		/// The locations service, which checks the credentials appended to it.
		/// </summary>
		public static string AuthenticateHREF { get { return Service(Constants.LocationsHREF); } }
		public static string RegisterHREF { get { return Service(Constants.RegisterHREF); } }
		public static string PickListsHREF { get { return Service(Constants.PickListsHREF); } }
		public static string LicenseCheckHREF { get { return Service(Constants.LicenseCheckHREF); } }
		public static string MetadataBaseHREF { get { return Constants.DORREZOServiceBaseHREF + Constants.MetadataHREF; } }

		public static string AccountHREF
		{
			get { return fAccountHREF ?? Constants.DORREZOServiceBaseHREF + Constants.AccountHREF; }
			set { fAccountHREF = value; }
		}

		public static string ForgotHREF
		{
			get { return fForgotHREF ?? Constants.DORREZOServiceBaseHREF + Constants.ForgotHREF; }
			set { fForgotHREF = value; }
		}

		public static string PrivacyPolicyHREF
		{
			get { return fPrivacyPolicyHREF ?? Constants.DORREZOServiceBaseHREF + Constants.PrivacyPolicyHREF; }
			set { fPrivacyPolicyHREF = value; }
		}

		public static string FeedbackHREF
		{
			get { return fFeedbackHREF ?? Constants.DORREZOServiceBaseHREF + Constants.FeedbackHREF; }
			set { fFeedbackHREF = value; }
		}

		public static string StoreBaseHREF
		{
			get { return fStoreBaseHREF; }
			set { fStoreBaseHREF = value ?? string.Empty; }
		}

		public static string NotesBaseHREF
		{
			get { return fNotesBaseHREF; }
			set { fNotesBaseHREF = value ?? string.Empty; }
		}

		public static string BuyBookHREF
		{
			get { return fBuyBookHREF; }
			set { fBuyBookHREF = value ?? string.Empty; }
		}

		public static string ActivationHelpHREF
		{
			get { return fActivationHelpHREF; }
			set { fActivationHelpHREF = value ?? string.Empty; }
		}
	}
}
