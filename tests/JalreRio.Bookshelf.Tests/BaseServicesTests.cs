/*
 * Checks the brand-dependent names, the viewer preferences (in memory and in their saved file),
 * the licence service's handling of credentials, and the system profile. Apart from the brand
 * checks, each test works on a process-wide singleton, so a value one test sets can still be there
 * in a later one. Keys and labels that must not meet earlier values are made unique with a fresh
 * GUID.
 */
using System;
using System.IO;
using JalreRio.Bookshelf.Base;
using Xunit;

namespace JalreRio.Bookshelf.Tests
{
	// The Base services of part 004 (brand, licence, system profile), and the viewer library stand-in joined to the wrapper.
	public class BaseServicesTests
	{
		/// <summary>
		/// A bare subclass gives each check a Brand object of its own, whose derived names it sets
		/// up through BrandName alone.
		/// </summary>
		class FreshBrand : Brand { }

		[Fact]
		public void BrandNamesAndAddressesFollowTheBrand()
		{
			// Setting BrandName is all it takes: ProductName, SupportHREF, StoreName, Trademarks
			// and SignInLabel are then read back and compared across the three brands.
			var b = new FreshBrand { BrandName = Brand.BRIDENEX };
			Assert.Equal(Brand.BRIDENEX_PRODUCTNAME, b.ProductName);
			Assert.Contains("brand-b", b.SupportHREF);
			Assert.NotEqual(new FreshBrand { BrandName = Brand.JALRERIO_BOOKSHELF }.StoreName, b.StoreName);
			Assert.Contains("\u00AE", b.Trademarks);

			var j = new FreshBrand { BrandName = Brand.JALLATIA };
			Assert.Equal(Brand.JALLATIA_PRODUCTNAME, j.ProductName);
			Assert.Equal("http://support.partner.example", j.SupportHREF);
			j.SupportHREF = string.Empty;	// an empty address is ignored
			Assert.Equal("http://support.partner.example", j.SupportHREF);

			var d = new FreshBrand { BrandName = Brand.JALRERIO_BOOKSHELF };
			Assert.Equal(Brand.JALRERIO_BOOKSHELF_PRODUCTNAME, d.ProductName);
			Assert.NotEqual(b.SignInLabel, d.SignInLabel);
		}

		[Fact]
		public void ViewerPrefsKeepAndSaveValuesThroughTheStandIn()
		{
			MViewerPrefs prefs = MViewerPrefs.Instance;
			// A GUID in the key means it cannot already exist, so ValueExists must be false and
			// the saved line cannot come from an earlier run.
			string key = "TestKey" + Guid.NewGuid().ToString("N");
			Assert.False(prefs.ValueExists(key));
			prefs.SetValue(key, 42);
			Assert.Equal(42, prefs.GetIntValue(key, 0));
			// A key that was never set returns the default it is asked with.
			Assert.Equal("x", prefs.GetStringValue("Missing" + key, "x"));
			prefs.Save();
			// Save writes key=value lines to ViewerPrefs.txt, in a Bookshelf folder under the
			// user's application-data folder; the check reads that file back.
			string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bookshelf", "ViewerPrefs.txt");
			Assert.Contains(key + "=42", File.ReadAllLines(file));
		}

		[Fact]
		public void LicenseServiceCredentialsRoundTripThroughViewerPrefs()
		{
			MViewerPrefs prefs = MViewerPrefs.Instance;
			// With RememberMe on, the email and the encrypted password are expected in the prefs,
			// but only when a machine code exists.
			prefs.RememberMe = true;
			LicenseService service = LicenseService.Instance;
			int changed = 0;
			service.CredentialsChanged += (s, e) => changed++;
			service.SaveCredentials("reader@example.org", "s3cret pass");
			service.SaveCredentials("reader@example.org", "s3cret pass");
			Assert.Equal(1, changed);	// the same credentials again change nothing
			Assert.True(service.SignedIn);
			// Credentials holds the pair form-encoded: the at-sign becomes %40 and the space
			// becomes +.
			Assert.Contains("&email=reader%40example.org&password=s3cret+pass", service.Credentials);
			if (service.MachineCode.Length == 0) {
				// Without a machine code (no hardware identity, as under Mono) nothing is written to the prefs.
				Assert.Equal(string.Empty, prefs.GetStringValue("email", string.Empty));
			}
			else {
				Assert.Equal("reader@example.org", prefs.GetStringValue("email", null));
				string stored = prefs.GetStringValue("password", string.Empty);
				Assert.NotEqual(string.Empty, stored);
				Assert.DoesNotContain("s3cret", stored);	// kept encrypted
				// After ClearPassword the password entry reads back as empty rather than as the
				// null default.
				service.ClearPassword();
				Assert.Equal(string.Empty, prefs.GetStringValue("password", null));
			}
			// There is no licence here, so nothing is licensed.
			Assert.False(service.Licensed);
		}

		[Fact]
		public void SystemProfileReportsThisMachine()
		{
			// These members describe the current machine: its name, a non-empty OS description and
			// a processor count.
			Assert.Equal(Environment.MachineName, SystemProfile.MachineName);
			Assert.NotEqual(string.Empty, SystemProfile.OperatingSystemInfo);
			Assert.NotNull(SystemProfile.ProcessorCount);
		}
	}
}
