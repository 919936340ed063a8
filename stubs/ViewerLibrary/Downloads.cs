// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// its network jobs. The engine hands each HTTP request to the application (note 5100) and goes on when the
// application sets the request's end state: asset downloads into the library, the licence update (the
// licence comes only from the licence server's answer), and the notes database upgrade.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using JalreRioNative;

internal static unsafe partial class Module1
{
	const int kHttpExec = 5100, kLicenseStarted = 5080, kLicenseProgress = 5081, kLicenseFinished = 5082, kLicenseError = 5083, kLicenseCanceled = 5084;
	const short kSuccess = 4, kCanceled = 6, kFailed = 7, kLocalFile = 2;

	#region HTTP requests
	/// <summary>A new request handed to the application; done runs once when it succeeds, fails or is canceled.</summary>
	static void Request(string url, string post, Action<hreq.S> done, Action<hreq.S> setup)
	{
		NativeRequestHandle* p = hreq.New(url);
		var r = NativeHeap.State<hreq.S>(hreq.dr(p));
		r.Text["post"] = post ?? ""; r.Done = done; setup(r);
		try { EventObserver.Post(kHttpExec, p); }
		finally { NativeHeap.Release((byte*)p + 4); NativeHeap.Free(p); }
	}
	internal static void RequestChanged(hreq.S r)
	{
		if (r.State != kSuccess && r.State != kCanceled && r.State != kFailed) return;
		var done = r.Done; r.Done = null; done?.Invoke(r);
	}
	static string Get(hreq.S r, string k) => r.Text.TryGetValue(k, out var v) ? v : "";
	/// <summary>A string the application localizes (note 5000): name block @0, result @28; the name when none.</summary>
	internal static string Localize(string name)
	{
		byte* p = (byte*)NativeHeap.Alloc(56);
		NativeHeap.SetText(p, name); NativeHeap.SetText(p + 28, name);
		try { EventObserver.Post(5000, p); return NativeHeap.Text(p + 28); }
		finally { NativeMethods.DestroyString((std.NativeString*)p); NativeMethods.DestroyString((std.NativeString*)(p + 28)); NativeHeap.Free(p); }
	}
	#endregion

	#region asset downloads
	static readonly Dictionary<string, string> sHref = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	static hreq.S sActive;
	/// <summary>Queues each &lt;asset url= href=/&gt; of a &lt;library&gt; answer; downloading starts unless paused.</summary>
	internal static void AssetDownloadAddXML(AssetDownload* a, string xml)
	{
		var doc = new XmlDocument { XmlResolver = null };
		doc.LoadXml(xml);
		foreach (XmlElement e in doc.GetElementsByTagName("asset"))
			if (e.GetAttribute("url").Length > 0) AssetDownloadAdd(a, e.GetAttribute("url"), e.GetAttribute("href"));
		NextDownload(a);
	}
	/// <summary>Queues the asset to be fetched from href.</summary>
	internal static void AssetDownloadAdd(AssetDownload* a, string url, string href) { lock (sHref) sHref[url] = href ?? ""; AssetDownloadAdd(a, url); }
	internal static bool AssetDownloadPending(AssetDownload* a, string url) => AD(a).Queue.Contains(url);
	/// <summary>The first queued asset is fetched into the default library folder.</summary>
	internal static void NextDownload(AssetDownload* a)
	{
		var d = AD(a);
		if (sActive != null || d.Paused || d.Queue.Count == 0) return;
		string url = d.Queue[0], href; lock (sHref) sHref.TryGetValue(url, out href);
		PostTexts(1045, url, "");
		if (string.IsNullOrEmpty(href)) { DownloadEnded(a, url, null, Localize("DownloadNotAvailable")); return; }
		string file = Path.Combine(JalreRio.Bookshelf.Base.MOFileRef.DefaultLibraryFolder, Path.GetFileName(new Uri(href).LocalPath));
		Request(href, null, x => DownloadEnded(a, url, x, Get(x, "error")), r =>
		{
			sActive = r; r.Asset = url; r.Location = kLocalFile; r.AllowResume = true;
			r.Text["file"] = file; r.Text["root"] = Path.GetPathRoot(file);
		});
	}
	internal static void RequestProgress(hreq.S r) { if (r.Asset != null) PostDownload(1047, r.Asset, "", r.Pos, r.Max); }
	static void PostDownload(int note, string url, string text, int pos, int max)
	{
		byte* p = (byte*)NativeHeap.Alloc(64);
		NativeHeap.SetText(p, url); NativeHeap.SetText(p + 28, text); ((int*)p)[14] = pos; ((int*)p)[15] = max;
		try { EventObserver.Post(note, p); }
		finally { NativeMethods.DestroyString((std.NativeString*)p); NativeMethods.DestroyString((std.NativeString*)(p + 28)); NativeHeap.Free(p); }
	}
	/// <summary>The download moves to the history; a fetched file is installed, then the next download starts.</summary>
	static void DownloadEnded(AssetDownload* a, string url, hreq.S r, string error)
	{
		var d = AD(a);
		if (r != null && r != sActive) return;
		sActive = null; d.Queue.Remove(url); d.History.Add(url);
		if (r != null && r.State == kSuccess)
		{
			string file = Get(r, "file");
			PostTexts(1051, url, file); PostTexts(1052, url, file); PostTexts(1053, url, file); PostTexts(1054, url, file);
			PostTexts(1048, url, ""); Activity("Download " + url, "Success");
		}
		else if (r != null && r.State == kCanceled) { PostTexts(1049, url, ""); Activity("Download " + url, "Canceled"); }
		else { PostTexts(1050, url, error); Activity("Download " + url, "Failed", error); }
		PostTexts(1046, url, ""); PostTexts(1041, "", ""); PostTexts(1040, "", "");
		NextDownload(a);
	}
	/// <summary>Stops the running request; its end is not reported.</summary>
	static void StopDownload() { var r = sActive; sActive = null; if (r != null) { r.Done = null; r.State = kCanceled; } }
	internal static void AssetDownloadCancel(AssetDownload* a, string url)
	{
		var d = AD(a);
		if (!d.Queue.Contains(url)) return;
		if (sActive != null && sActive.Asset == url) StopDownload();
		d.Queue.Remove(url); d.History.Add(url);
		PostTexts(1049, url, ""); Activity("Download " + url, "Canceled");
		PostTexts(1046, url, ""); PostTexts(1041, "", ""); PostTexts(1040, "", "");
		NextDownload(a);
	}
	#endregion

	#region licence update
	internal static LicenseUpdate* NewLicenseUpdate(string credentials) { var u = NativeHeap.New<LicenseUpdate>(new LicenseUpdate.S()); LU(u).Credentials = credentials ?? ""; return u; }
	static void LicenseNote(int note, string text, int pos = 0, int max = 0)
	{
		byte* p = (byte*)NativeHeap.Alloc(40);
		NativeHeap.SetText(note == kLicenseError ? p : p + 12, text); ((int*)p)[1] = pos; ((int*)p)[2] = max;
		try { EventObserver.Post(note, p); }
		finally { NativeMethods.DestroyString((std.NativeString*)p); NativeMethods.DestroyString((std.NativeString*)(p + 12)); NativeHeap.Free(p); }
	}
	/// <summary>
	/// Signs in at the locations service with the credentials; its &lt;locations&gt; answer names the licence
	/// service, which is sent the credentials. A &lt;license&gt; answer is written as the licence file (titles
	/// not in the library become new assets); an &lt;error-response&gt; or a failed request is the error event.
	/// </summary>
	internal static void LicenseUpdateStart(LicenseUpdate* u, string serviceHREF, string metadataHREF)
	{
		var s = LU(u);
		PrefsStore.SetBool("LicenseUpdateIncomplete", true);
		LicenseNote(kLicenseStarted, "");
		LicenseNote(kLicenseProgress, Localize("UpdateLicense"), 0, 2);
		Request(serviceHREF + s.Credentials, null, x => LicenseAnswer(s, x), r => { });
	}
	static void LicenseAnswer(LicenseUpdate.S s, hreq.S r)
	{
		if (s.Canceled || r.State == kCanceled) { LicenseNote(kLicenseCanceled, ""); return; }
		string error = r.State == kFailed ? Get(r, "error") : null;
		if (error == null)
			try
			{
				var doc = new XmlDocument { XmlResolver = null };
				doc.LoadXml(Get(r, "response"));
				if (doc.DocumentElement.Name == "locations" && doc.DocumentElement["license"] is XmlElement service)
				{
					LicenseNote(kLicenseProgress, Localize("UpdateLicense"), 1, 2);
					Request(service.InnerText, s.Credentials, x => LicenseAnswer(s, x), x => x.Text["type"] = "application/x-www-form-urlencoded");
					return;
				}
				if (doc.DocumentElement.Name == "license")
				{
					doc.Save(JalreRio.Bookshelf.Base.MOFileRef.LicenseFile);
					foreach (XmlElement e in doc.GetElementsByTagName("asset"))
						if (!JalreRio.Bookshelf.Base.MAssetManager.Instance.AssetExists(e.GetAttribute("url"))) s.NewAssets.Add(e.GetAttribute("url"));
					LicenseNote(kLicenseProgress, Localize("UpdateLicense"), 2, 2);
					PrefsStore.SetBool("LicenseUpdateIncomplete", false);
					LicenseNote(kLicenseFinished, "");
					return;
				}
				error = doc.DocumentElement["error-text"]?.InnerText ?? "";
			}
			catch (XmlException ex) { error = ex.Message; }
		LicenseNote(kLicenseError, error.Length > 0 ? error : Localize("NetworkErrorCaption"));
	}
	internal static bool LicenseUpdateIncomplete() => PrefsStore.GetBool("LicenseUpdateIncomplete", false);
	#endregion

	#region notes upgrade
	/// <summary>Notes databases written before the engine recorded a format version are version 1.</summary>
	const int NotesVersion = 2;
	internal static NoteUpgrade* NewNoteUpgrade()
	{
		int.TryParse(PrefsStore.Get("NotesDatabaseVersion", "1"), out int from);
		return NativeHeap.New<NoteUpgrade>(new NoteUpgrade.S { From = File.Exists(JalreRio.Bookshelf.Base.MOFileRef.NotesFile) ? from : NotesVersion, To = NotesVersion });
	}
	#endregion
}
