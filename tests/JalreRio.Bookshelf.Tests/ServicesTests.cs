using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Xml;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Stubs;
using JalreRio.Bookshelf.ViewModel;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// Sign-in, registration, licence, locations, version checks, note sharing and HTTP requests: the web service jobs against the local stand-in for the remote services.
	// HttpServiceCall can't be built under Mono (its AsyncTask base takes Application.Current's dispatcher),
	// so the view models that call it directly (sign-in, registration, pick lists, licence check, version
	// checks) and HttpRequestService are followed through the code; what runs is tested here (below: the
	// registration and pick-list answer handling).
	public class ServicesTests : IDisposable
	{
		const string kEmail = "licensee@example.org", kPassword = "pass word";
		readonly ServiceStandIn fServer = new ServiceStandIn();
		readonly string fOldBase = Constants.DORREZOServiceBaseHREF;

		public ServicesTests()
		{
			Constants.DORREZOServiceBaseHREF = fServer.Start();
		}

		public void Dispose()
		{
			Constants.DORREZOServiceBaseHREF = fOldBase;
			fServer.Stop();
		}

		internal static string Answer(string url, string post = null)
		{
			using (var web = new WebClient())
				return post == null ? web.DownloadString(url) : web.UploadString(url, post);
		}

		/// <summary>Carries out a request the engine handed over (note 5100) as HttpRequestService does: the answer, then the end state.</summary>
		internal static void Carry(MHttpRequest r)
		{
			try
			{
				r.ResponseString = Answer(r.URL, r.IsPost ? r.GetPostData() : null);
				r.RequestState = MHttpRequestState.Success;
			}
			catch (WebException ex)
			{
				r.Error = ex.Message;
				r.RequestState = MHttpRequestState.Failed;
			}
		}
		internal static readonly EventHandler<HttpRequestEventArgs> CarryOut = (s, e) => Carry(e.RequestData);

		internal static void Register(string email = kEmail, string password = kPassword)
		{
			Answer(DORREZOServices.RegisterHREF, "<user><email>" + email + "</email><password>" + password + "</password><first-name>R</first-name>"
				+ "<last-name>S</last-name><question-id>1</question-id><question-response>blue</question-response></user>");
		}

		static WebGetLocations SignIn(string answer)
		{
			var locations = new WebGetLocations();
			locations.Parse(answer);
			return locations;
		}

		[Fact]
		public void SignInAnswersGiveTheLicenceAddressOnlyForTheRightPassword()
		{
			Register();
			// SignInViewModel takes an empty LicenseURL as failure, with the message and error code from Error.
			WebGetLocations wrong = SignIn(Answer(DORREZOServices.AuthenticateHREF + LicenseService.Instance.GetCredentials(kEmail, "nope")));
			Assert.Equal(string.Empty, wrong.LicenseURL);
			Assert.Equal("466", wrong.Error.Data["error-code"]);
			Assert.Contains("password", wrong.Error.Message);

			WebGetLocations right = SignIn(Answer(DORREZOServices.AuthenticateHREF + LicenseService.Instance.GetCredentials(kEmail, kPassword)));
			Assert.Equal(fServer.BaseURL + "license", right.LicenseURL);
			Assert.Equal(kEmail, fServer.SignedInEmail);
			// Without credentials, the addresses LocationsViewModel applies to DORREZOServices and Brand.
			WebGetLocations open = SignIn(Answer(DORREZOServices.LocationsHREF));
			Assert.Equal(string.Empty, open.LicenseURL);
			Assert.Equal(fServer.CrashURL, open.CrashURL);
			Assert.Equal(fServer.BaseURL + "notes/", open.NotesURL);

			WebGetLocations malformed = SignIn("<locations><license>");
			Assert.Equal(string.Empty, malformed.LicenseURL);
			Assert.IsAssignableFrom<XmlException>(malformed.Error);
		}

		[Fact]
		public void LicenceUpdateSignsInThenReportsTheLicenceServersRefusal()
		{
			Register();
			LicenseService.Instance.SaveCredentials(kEmail, kPassword);
			// The engine hands each request over (note 5100); HttpRequestService would run it through HttpServiceCall.
			var handed = new Queue<MHttpRequest>();
			EventHandler<HttpRequestEventArgs> take = (s, e) => handed.Enqueue(e.RequestData);
			MHttpRequestObserver.Instance.ExecRequest += take;
			var update = new UpdateLicenseViewModel();
			int started = 0, done = 0;
			update.LicenseUpdateStarted += (s, e) => started++;
			update.LicenseUpdateDone += (s, e) => done++;
			try
			{
				update.GetLicense();
				Assert.True(update.IsBusy);
				Assert.Equal(1, started);
				while (handed.Count > 0)
					Carry(handed.Dequeue());
			}
			finally { MHttpRequestObserver.Instance.ExecRequest -= take; }
			Assert.Equal(new[] { "GET /locations", "POST /license" }, new List<string>(fServer.Requests).GetRange(1, 2));
			Assert.Equal(1, done);
			Assert.False(update.IsBusy);
			Assert.Equal(UIAssets.GetString("NetworkErrorCaption"), update.Title);
			Assert.Contains("403", update.Message);
			Assert.False(LicenseService.Instance.Licensed);
		}

		[Fact]
		public void RegistrationFormChecksThePasswordConfirmationAgainstThePassword()
		{
			// The registration form's own rules, before anything is posted to the register service.
			var form = new RegistrationViewModel { Password = "secret", PasswordConfirm = "secrets" };
			Assert.False(form.PasswordConfirmIsValid);
			Assert.Equal(UIAssets.GetString("RegistrationValidationPassMismatch"), form.PasswordConfirmMessage);
			form.Password = "secrets ";		// a changed password re-checks the confirmation; both are trimmed
			Assert.True(form.PasswordConfirmIsValid);
			form.PasswordConfirm = "   ";
			Assert.Equal(UIAssets.GetString("RegistrationValidationPassConfirm"), form.PasswordConfirmMessage);
			form.Password = "";
			Assert.False(form.PasswordIsValid);
			// The server's message on the organization goes once the organization is changed, so the form can be sent again.
			AccountTitlesTests.Run(form, "ProcessRegistrationResponse",
				"<error-response><error-code>465</error-code><error><field>affiliate</field><message>Unknown organization</message></error></error-response>");
			Assert.False(form.OrganizationIsValid);
			form.Organization = "Clinic";
			Assert.True(form.OrganizationIsValid);
		}

		[Fact]
		public void ProxyChallengeWithoutARealmStillNamesItsScheme()
		{
			// HttpServiceCall asks for proxy credentials only for a Basic, Digest, NTLM or Kerberos challenge.
			var auth = new HttpAuthorization { ChallengeValue = "Basic realm=\"proxy\"" };
			Assert.True(auth.IsBasic());
			auth.ChallengeValue = "NTLM";
			Assert.True(auth.IsNTLM());
			Assert.Equal(string.Empty, auth.Realm);
		}
	}

	// The register and pick-list answers handed to the view models' own answer handling, which the
	// success handlers of their HttpServiceCall (not buildable under Mono) call. Alone, after the parallel tests:
	// it saves the credentials and queues downloads.
	[Collection("Bookshelf")]
	public class AccountTitlesTests : IDisposable
	{
		readonly ServiceStandIn fServer = new ServiceStandIn();
		readonly string fOldBase = Constants.DORREZOServiceBaseHREF;
		readonly List<string> fQueued = new List<string>();
		readonly EventHandler<DownloadEventArgs> fOnAdded;

		public AccountTitlesTests()
		{
			Constants.DORREZOServiceBaseHREF = fServer.Start();
			MAssetDownload.Instance.DownloadAdded += fOnAdded = (s, e) => fQueued.Add(e.AssetURL);
		}

		public void Dispose()
		{
			MAssetDownload.Instance.DownloadAdded -= fOnAdded;
			foreach (string url in fQueued)
				MAssetDownload.Instance.Cancel(url);
			Constants.DORREZOServiceBaseHREF = fOldBase;
			fServer.Stop();
		}

		string Served(string name)
		{
			string url = "vbk:" + name + Guid.NewGuid().ToString("N");
			fServer.PublishAsset(url, name, DateTime.UtcNow, new byte[] { 1 });
			return url;
		}

		internal static object Run(object viewModel, string method, params object[] args)
		{
			return viewModel.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewModel, args);
		}

		[Fact]
		public void RedemptionCodeOfAServedTitleQueuesItsDownloadAndAnUnknownCodeIsRefused()
		{
			string atlas = Served("atlas");
			var form = new RegistrationViewModel { FirstName = "R", LastName = "S", Email = "redeemer@example.org", Password = "pw", PasswordConfirm = "pw",
				SecurityAnswer = "blue", RedemptionCode = "vbk:unknown" };
			var refusal = new XmlDocument();
			refusal.LoadXml(ServicesTests.Answer(DORREZOServices.RegisterHREF, (string)Run(form, "CreatePostData")));
			// ProcessRegistrationResponse shows the message of a field with no box of its own in a dialog (WPF: followed through the code).
			Assert.Equal("465", refusal.SelectSingleNode("error-response/error-code").InnerText);
			Assert.Equal("redemption-code", refusal.SelectSingleNode("error-response/error/field").InnerText);
			form.RedemptionCode = atlas;
			Assert.True((bool)Run(form, "ProcessRegistrationResponse", ServicesTests.Answer(DORREZOServices.RegisterHREF, (string)Run(form, "CreatePostData"))));
			Assert.Equal(new[] { atlas }, fQueued);
			Assert.True(MAssetDownload.Instance.IsPendingOrActive(atlas));
		}

		[Fact]
		public void PickListChoicesAreAnsweredWithTheirTitlesWhichAreQueued()
		{
			string cardiology = Served("cardiology"), neurology = Served("neurology"), atlas = Served("atlas");
			fServer.AddPickList("specialty", "Specialty", (cardiology, "Cardiology"), (neurology, "Neurology"));
			fServer.AddPickList("extra", "Extra", (atlas, "Atlas"));
			var picks = new PickListViewModel();
			Run(picks, "InitializePickList", ServicesTests.Answer(DORREZOServices.PickListsHREF));
			picks.PickListGroups[0].RadioOptions[1].IsSelected = true;
			picks.PickListGroups[1].CheckBoxOptions[0].IsSelected = true;
			Assert.True((bool)Run(picks, "IsPickListAccepted", ServicesTests.Answer(DORREZOServices.PickListsHREF, (string)Run(picks, "CreatePostData"))));
			Assert.Equal(new[] { neurology, atlas }, fQueued);
			Assert.False(picks.HasError);
			bool done = false;
			picks.PickListDone += (s, e) => done = true;
			Run(picks, "OnSubmitPickListDone", null, EventArgs.Empty);
			Assert.True(done);
			done = false;
			Run(picks, "IsPickListAccepted", "<error-response><error-code>400</error-code><error-text>Pick list extra has no item x.</error-text></error-response>");
			Run(picks, "OnSubmitPickListDone", null, EventArgs.Empty);
			Assert.False(done);
			Assert.Equal("Pick list extra has no item x.", picks.ErrorMessage);
		}
	}
}
