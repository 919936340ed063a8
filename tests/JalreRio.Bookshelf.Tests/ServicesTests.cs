using System;
using System.Net;
using System.Xml;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Stubs;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// J5–J10, J31–J33: the web service jobs against the local stand-in for the remote services.
	public class ServicesTests : IDisposable
	{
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

		static XmlElement Answer(string url, string post = null)
		{
			using (var web = new WebClient()) {
				var doc = new XmlDocument();
				doc.LoadXml(post == null ? web.DownloadString(url) : web.UploadString(url, post));
				return doc.DocumentElement;
			}
		}

		[Fact]
		public void RegisteredAccountSignsInAtTheServiceAddressesAndTheLicenceIsRefused()
		{
			Assert.StartsWith(fServer.BaseURL + "users?api_key=", DORREZOServices.RegisterHREF);
			Assert.Equal("user", Answer(DORREZOServices.RegisterHREF,
				"<user><email>reader@example.org</email><password>pass word</password><first-name>R</first-name>"
				+ "<last-name>S</last-name><question-id>1</question-id><question-response>blue</question-response></user>").Name);

			XmlElement wrong = Answer(DORREZOServices.AuthenticateHREF + LicenseService.Instance.GetCredentials("reader@example.org", "nope"));
			Assert.Equal("466", wrong["error-code"].InnerText);

			XmlElement right = Answer(DORREZOServices.AuthenticateHREF + LicenseService.Instance.GetCredentials("reader@example.org", "pass word"));
			Assert.Equal("reader@example.org", fServer.SignedInEmail);
			var refused = Assert.Throws<WebException>(() => Answer(right["license"].InnerText));
			Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
			Assert.Equal(fServer.CrashURL, right["crash"].InnerText);
		}
	}
}
