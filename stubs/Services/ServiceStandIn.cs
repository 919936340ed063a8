// Stand-in for the remote sign-in/licence web services the program calls under
// Constants.DORREZOServiceBaseHREF (locations and sign-in, registration, pick lists, licence, licence
// check, version check, asset version check, metadata, note sharing) and for the crash-report address:
// a small HTTP server on 127.0.0.1 that answers in the formats the program's own parsing code reads.
// Accounts, pick-list selections, shared notes and crash reports are real state; a redemption code that
// names a served title, and the titles chosen from the pick lists, are answered with a <library> of them to
// download. The licence endpoint always refuses: no licence is ever granted here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace JalreRio.Bookshelf.Stubs
{
	public sealed class ServiceStandIn : IDisposable
	{
		sealed class Account
		{
			internal string Email, Password, FirstName, LastName, Activated = string.Empty;
			internal bool BookListChanged;
			internal readonly Dictionary<string, List<string>> Selections = new Dictionary<string, List<string>>();
			internal readonly Dictionary<string, XElement> Highlights = new Dictionary<string, XElement>();
			internal readonly HashSet<string> Subscriptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}
		sealed class Asset { internal string Title; internal DateTime Built; internal byte[] Content; }

		// name=path of each address the locations service hands out, relative to the base.
		static readonly string[] kLocations = { "landing=landing", "help=help", "online=online/", "notes=notes/", "store=store/",
			"crash=crash-submit", "support=support", "user=user", "forgot=forgot", "privacy=store/privacy", "feedback=feedback",
			"buy-book=store/buy", "activation-help=activation-help" };
		static readonly string[] kKeyedServices = { "locations", "users", "pick_lists", "user/show" };

		readonly object fLock = new object();
		readonly Dictionary<string, Account> fAccounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		readonly Account fAnonymous = new Account();
		readonly List<XElement> fPickLists = new List<XElement>();
		readonly Dictionary<string, Asset> fAssets = new Dictionary<string, Asset>();
		readonly Dictionary<string, int> fCrashCases = new Dictionary<string, int>();
		readonly List<string> fCrashReports = new List<string>(), fRequests = new List<string>();
		Version fLatestVersion = new Version(0, 0);
		Account fSession;
		HttpListener fListener;
		Thread fThread;

		/// <summary>"http://127.0.0.1:port/", with the trailing slash the relative service addresses need.</summary>
		public string BaseURL { get; private set; }
		public string CrashURL { get { return BaseURL + "crash-submit"; } }
		/// <summary>The account last signed in (or registered) from this machine; licence checks answer for it.</summary>
		public string SignedInEmail { get { lock (fLock) return fSession?.Email; } }
		/// <summary>"METHOD path" of each request served, in order.</summary>
		public IList<string> Requests { get { lock (fLock) return fRequests.ToArray(); } }
		public IList<string> CrashReports { get { lock (fLock) return fCrashReports.ToArray(); } }

		public string Start()
		{
			if (fListener != null)
				return BaseURL;
			for (int i = 0; fListener == null; i++)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				var listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try { listener.Start(); }
				catch (Exception) { listener.Close(); if (i < 9) continue; throw; }
				fListener = listener;
				BaseURL = "http://127.0.0.1:" + port + "/";
			}
			fThread = new Thread(() => Serve(fListener)) { IsBackground = true, Name = "ServiceStandIn" };
			fThread.Start();
			return BaseURL;
		}

		public void Stop()
		{
			HttpListener listener = fListener;
			fListener = null;
			if (listener == null)
				return;
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
			fThread.Join(2000);
		}

		public void Dispose() { Stop(); }

		/// <summary>Offers a pick list of titles (item ids are their addresses); a list of one item is a check box, of more a single choice.</summary>
		public void AddPickList(string id, string label, params (string Id, string Name)[] items)
		{
			lock (fLock)
				fPickLists.Add(new XElement("pick-list", new XAttribute("id", id), new XAttribute("label", label),
					items.Select(i => new XElement("asset", new XAttribute("id", i.Id), new XAttribute("name", i.Name)))));
		}

		/// <summary>Publishes an edition of an asset: its metadata, header (build date) and download.</summary>
		public void PublishAsset(string url, string title, DateTime builtUtc, byte[] content)
		{
			lock (fLock)
				fAssets[Key(url)] = new Asset { Title = title, Built = builtUtc, Content = content };
		}

		public void PublishProgramVersion(string version)
		{
			lock (fLock)
			{
				Version v = new Version(version);
				if (v > fLatestVersion)
					fLatestVersion = v;
			}
		}

		void Serve(HttpListener listener)
		{
			while (true)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Handle(c));
			}
		}

		void Handle(HttpListenerContext c)
		{
			HttpListenerRequest req = c.Request;
			HttpListenerResponse resp = c.Response;
			string path = req.RawUrl, query = string.Empty, body = string.Empty;
			int qi = path.IndexOf('?');
			if (qi >= 0) { query = path.Substring(qi + 1); path = path.Substring(0, qi); }
			path = Uri.UnescapeDataString(path.TrimStart('/'));
			if (req.HasEntityBody)
				using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
			object answer;
			lock (fLock)
			{
				fRequests.Add(req.HttpMethod + " /" + path);
				try { answer = Route(req.HttpMethod == "POST", path, Parse(query), body, req, resp); }
				catch (Exception ex) { resp.StatusCode = 400; answer = Error(400, ex.Message); }
			}
			try
			{
				byte[] data = answer as byte[] ?? Encoding.UTF8.GetBytes((answer as XElement)?.ToString(SaveOptions.DisableFormatting) ?? answer.ToString());
				resp.ContentType = answer is byte[] ? "application/octet-stream" : "text/xml; charset=utf-8";
				resp.ContentLength64 = data.Length;
				resp.OutputStream.Write(data, 0, data.Length);
				resp.Close();
			}
			catch (Exception) { resp.Abort(); }
		}

		object Route(bool post, string path, Dictionary<string, string> q, string body, HttpListenerRequest req, HttpListenerResponse resp)
		{
			if (kKeyedServices.Contains(path) && Value(q, "api_key").Length == 0)
				return Error(401, "An API key is required.");
			switch (path)
			{
				case "locations": return Locations(q);
				case "users": if (post) return Register(body); break;
				case "pick_lists": return post ? SubmitPickLists(body) : PickLists();
				case "license":
					resp.StatusCode = 403;
					return Error(403, "The licence service refuses every request: this stand-in grants no licence.");
				case "user/show":
					if (fSession == null)
						return Error(401, "No account is signed in on this machine.");
					return new XElement("user", new XElement("email", fSession.Email), new XElement("last-activation-date", fSession.Activated),
						new XElement("require-deactivate", "no"), new XElement("require-book-list-update", fSession.BookListChanged ? "yes" : "no"),
						new XElement("timestamp", Now()));
				case "version/check":
					Version v;
					if (!Version.TryParse(Value(q, "version"), out v))
						return Error(400, "The version to check is missing.");
					return new XElement("version-check", new XElement("version", v > fLatestVersion ? v : fLatestVersion),
						new XElement("href", BaseURL + "download/bookshelf"));
				case "crash-submit": if (post) return CrashSubmit(Parse(body)); break;
				case "notes/highlights": return post ? Publish(q, body) : Subscribed(q);
				case "notes/subscriptions": if (post) return Subscribe(q); break;
				case "notes/friends": return Friends(q);
			}
			string rest;
			Asset a = null;
			if (Under(path, "redirector/url/", out rest) || Under(path, "redirector/isbn/", out rest))
				return new XElement("redirect", fAssets.ContainsKey(Key(rest)) ? new XElement("asset", new XAttribute("url", Key(rest)),
					new XElement("header", BaseURL + "assets/header/" + Key(rest)), new XElement("download", BaseURL + "assets/download/" + Key(rest))) : null);
			if ((Under(path, "metadata/", out rest) || Under(path, "assets/header/", out rest) || Under(path, "assets/download/", out rest))
				&& fAssets.TryGetValue(Key(rest), out a))
			{
				if (path.StartsWith("assets/download/"))
					return Download(a, req, resp);
				return new XElement("asset", new XAttribute("url", Key(rest)), new XAttribute("built", a.Built.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)),
					path.StartsWith("metadata/") ? new XAttribute("title", a.Title) : null);
			}
			resp.StatusCode = 404;
			return Error(404, "Nothing is served at /" + path);
		}

		/// <summary>Without credentials: the service addresses. With them: also the licence address, once they match an account.</summary>
		XElement Locations(Dictionary<string, string> q)
		{
			var x = new XElement("locations");
			if (q.ContainsKey("email") || q.ContainsKey("password"))
			{
				Account a = Find(q);
				if (a == null)
					return Error(466, "The e-mail address or password is not valid.");
				fSession = a;
				a.Activated = Now();
				x.Add(new XElement("license", BaseURL + "license"));
			}
			foreach (string l in kLocations)
				x.Add(new XElement(l.Split('=')[0], BaseURL + l.Split('=')[1]));
			return x;
		}

		XElement Register(string body)
		{
			XElement u = XElement.Parse(body);
			Func<string, string> f = n => ((string)u.Element(n) ?? string.Empty).Trim();
			var errors = new XElement("error-response", new XElement("error-code", 465));
			Action<string, string> fail = (n, m) => errors.Add(new XElement("error", new XElement("field", n), new XElement("message", m)));
			foreach (string n in new[] { "email", "password", "first-name", "last-name", "question-response" })
				if (f(n).Length == 0)
					fail(n, "The " + n.Replace('-', ' ') + " is required.");
			if (f("email").Length > 0 && f("email").IndexOf('@') < 1)
				fail("email", "The e-mail address is not valid.");
			string redeemed = f("redemption-code").Length > 0 ? Served(f("redemption-code")) : null;
			if (f("redemption-code").Length > 0 && redeemed == null)
				fail("redemption-code", "The redemption code is not valid.");
			if (errors.Element("error") != null)
				return errors;
			if (fAccounts.ContainsKey(f("email")))
				return Error(464, "An account with this e-mail address already exists.");
			var a = new Account { Email = f("email"), Password = f("password"), FirstName = f("first-name"), LastName = f("last-name"), Activated = Now() };
			fAccounts.Add(a.Email, a);
			fSession = a;
			return new XElement("user", new XElement("email", a.Email), new XElement("first-name", a.FirstName), new XElement("last-name", a.LastName),
				redeemed == null ? null : Library(new[] { redeemed }));
		}

		/// <summary>The served title that a redemption code names, by its address or its title; null when none.</summary>
		string Served(string code)
		{
			return fAssets.Where(p => p.Key.Equals(Key(code), StringComparison.OrdinalIgnoreCase) || string.Equals(p.Value.Title, code, StringComparison.OrdinalIgnoreCase))
				.Select(p => p.Key).FirstOrDefault();
		}

		/// <summary>The &lt;library&gt; the program queues: each title with its download address, when it is served.</summary>
		XElement Library(IEnumerable<string> urls)
		{
			return new XElement("library", urls.Select(u => new XElement("asset", new XAttribute("url", Key(u)),
				fAssets.ContainsKey(Key(u)) ? new XAttribute("href", BaseURL + "assets/download/" + Key(u)) : null)));
		}

		/// <summary>The offered lists, with the items last chosen by the signed-in account marked default.</summary>
		XElement PickLists()
		{
			Account a = fSession ?? fAnonymous;
			return new XElement("pick-lists", fPickLists.Select(p => new XElement(p.Name, p.Attributes(), p.Elements().Select(i =>
			{
				var item = new XElement(i);
				List<string> chosen;
				if (a.Selections.TryGetValue((string)p.Attribute("id"), out chosen) && chosen.Contains((string)i.Attribute("id")))
					item.SetAttributeValue("default", "yes");
				return item;
			}))));
		}

		XElement SubmitPickLists(string body)
		{
			var chosen = new Dictionary<string, List<string>>();
			foreach (XElement p in XElement.Parse(body).Elements("pick-list"))
			{
				string id = (string)p.Attribute("id");
				XElement offer = fPickLists.FirstOrDefault(o => (string)o.Attribute("id") == id);
				if (offer == null)
					return Error(400, "There is no pick list " + id + ".");
				List<string> ids = p.Elements("asset").Select(e => (string)e.Attribute("id")).ToList();
				string unknown = ids.FirstOrDefault(i => !offer.Elements().Any(o => (string)o.Attribute("id") == i));
				if (unknown != null)
					return Error(400, "Pick list " + id + " has no item " + unknown + ".");
				if (ids.Count > 1 && offer.Elements().Count() > 1)
					return Error(400, "Pick list " + id + " takes one choice.");
				chosen[id] = ids;
			}
			Account a = fSession ?? fAnonymous;
			foreach (var c in chosen)
			{
				List<string> old;
				if (!(a.Selections.TryGetValue(c.Key, out old) ? old : new List<string>()).SequenceEqual(c.Value))
					a.BookListChanged = true;
				a.Selections[c.Key] = c.Value;
			}
			return Library(chosen.SelectMany(c => c.Value));
		}

		object CrashSubmit(Dictionary<string, string> form)
		{
			string description = Value(form, "Description"), report = Value(form, "Extra");
			if (description.Length == 0 || report.Length == 0)
				return new XElement("Error", "A crash report needs a Description and an Extra text.");
			int n;
			if (!fCrashCases.TryGetValue(description, out n))
				fCrashCases[description] = n = fCrashCases.Count + 1;
			fCrashReports.Add(report);
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + new XElement("Success", "Report added to case " + n);
		}

		/// <summary>Publishes the account's highlights: each by id; deleted="yes" withdraws one.</summary>
		XElement Publish(Dictionary<string, string> q, string body)
		{
			Account a = Find(q);
			if (a == null)
				return Error(466, "The e-mail address or password is not valid.");
			foreach (XElement h in XElement.Parse(body).Elements("highlight"))
			{
				string id = (string)h.Attribute("id");
				if (id == null)
					return Error(400, "A highlight needs an id.");
				if ((string)h.Attribute("deleted") == "yes")
					a.Highlights.Remove(id);
				else
					a.Highlights[id] = new XElement(h);
			}
			return new XElement("highlights", new XAttribute("published", a.Highlights.Count));
		}

		/// <summary>The highlights of every account this one subscribes to, each marked with its publisher.</summary>
		XElement Subscribed(Dictionary<string, string> q)
		{
			Account a = Find(q);
			if (a == null)
				return Error(466, "The e-mail address or password is not valid.");
			return new XElement("highlights", a.Subscriptions.Where(fAccounts.ContainsKey).SelectMany(p => fAccounts[p].Highlights.Values.Select(h =>
			{
				var c = new XElement(h);
				c.SetAttributeValue("publisher", p);
				return c;
			})));
		}

		XElement Subscribe(Dictionary<string, string> q)
		{
			Account a = Find(q);
			if (a == null)
				return Error(466, "The e-mail address or password is not valid.");
			string publisher = Value(q, "publisher");
			if (!fAccounts.ContainsKey(publisher) || publisher.Equals(a.Email, StringComparison.OrdinalIgnoreCase))
				return Error(404, "There is no other account " + publisher + " to subscribe to.");
			a.Subscriptions.Add(publisher);
			return new XElement("subscription", new XAttribute("publisher", publisher));
		}

		/// <summary>Which of the comma-separated addresses in "emails" have an account.</summary>
		XElement Friends(Dictionary<string, string> q)
		{
			if (Find(q) == null)
				return Error(466, "The e-mail address or password is not valid.");
			return new XElement("friends", Value(q, "emails").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e =>
				new XElement("friend", new XAttribute("email", e), new XAttribute("valid", fAccounts.ContainsKey(e.Trim()) ? "yes" : "no"))));
		}

		/// <summary>The asset's bytes; "Range: bytes=N-" resumes from N while If-Range (if sent) still names this edition.</summary>
		static byte[] Download(Asset a, HttpListenerRequest req, HttpListenerResponse resp)
		{
			string etag = "\"" + a.Built.Ticks.ToString("x") + "\"", range = req.Headers["Range"], ifRange = req.Headers["If-Range"];
			resp.AddHeader("ETag", etag);
			long from;
			if (range != null && range.StartsWith("bytes=") && range.EndsWith("-") && long.TryParse(range.Substring(6, range.Length - 7), out from)
				&& (ifRange == null || ifRange == etag) && from < a.Content.Length)
			{
				resp.StatusCode = 206;
				resp.AddHeader("Content-Range", "bytes " + from + "-" + (a.Content.Length - 1) + "/" + a.Content.Length);
				return a.Content.Skip((int)from).ToArray();
			}
			return a.Content;
		}

		Account Find(Dictionary<string, string> q)
		{
			Account a;
			return fAccounts.TryGetValue(Value(q, "email").Trim(), out a) && a.Password == Value(q, "password").Trim() ? a : null;
		}

		static XElement Error(int code, string text)
		{
			return new XElement("error-response", new XElement("error-code", code), new XElement("error-text", text));
		}

		static bool Under(string path, string prefix, out string rest)
		{
			rest = path.StartsWith(prefix, StringComparison.Ordinal) ? path.Substring(prefix.Length) : null;
			return rest != null;
		}

		static string Key(string url) { return url.TrimStart('/'); }

		static string Now() { return DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture); }

		static string Value(Dictionary<string, string> d, string key)
		{
			string v;
			return d.TryGetValue(key, out v) ? v : string.Empty;
		}

		static Dictionary<string, string> Parse(string s)
		{
			var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string p in s.Split('&'))
			{
				int e = p.IndexOf('=');
				if (p.Length > 0)
					d[WebUtility.UrlDecode(e < 0 ? p : p.Substring(0, e))] = e < 0 ? string.Empty : WebUtility.UrlDecode(p.Substring(e + 1));
			}
			return d;
		}
	}
}
