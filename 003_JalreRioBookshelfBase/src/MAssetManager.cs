using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// The books found in the library folders and the licence that covers them. Books are .vbk
	/// (LormeFen) and .pdf (picture book) files named by ISBN, reached as "vbk:ISBN". The licence is
	/// the XML file MOFileRef.LicenseFile, written only when the licence server grants one:
	/// &lt;license email first_name last_name bundle_name machine_code auth_token demo redirector&gt;
	/// with one &lt;asset url title author kind expires="yyyy-MM-dd"/&gt; per licensed title.
	/// </summary>
	public class MAssetManager
	{
		private sealed class Asset
		{
			public string URL, Path, Title, Author, Kind;
			public DateTime Expires = DateTime.MaxValue;
		}

		private static readonly MAssetManager fInstance = new MAssetManager();
		private readonly List<Asset> fAssets = new List<Asset>();
		private readonly Dictionary<string, Asset> fLicensed = new Dictionary<string, Asset>();
		private readonly Dictionary<string, string> fLicense = new Dictionary<string, string>();
		private DateTime fScanned = DateTime.MinValue;
		private DateTime fLicenseStamp = DateTime.MinValue;
		private bool fMachineValidForLicense;

		private MAssetManager()
		{
		}

		public static MAssetManager Instance
		{
			get { return fInstance; }
		}

		public event EventHandler<LibraryFolderEventArgs> LibraryFolderAdded;
		public event EventHandler<LibraryFolderEventArgs> LibraryFolderRemoved;
		public event EventHandler<EventArgs> LicenseCleared;

		#region Licence

		/// <summary>
		/// Set by LicenseService once it has matched the licence's machine code to this machine.
		/// </summary>
		public bool MachineValidForLicense
		{
			get { return fMachineValidForLicense; }
			set { fMachineValidForLicense = value; }
		}

		public string EmailAddress { get { return LicenseValue("email"); } }
		public string FirstName { get { return LicenseValue("first_name"); } }
		public string LastName { get { return LicenseValue("last_name"); } }
		public string BundleName { get { return LicenseValue("bundle_name"); } }
		public string MachineCode { get { return LicenseValue("machine_code"); } }
		public string UserAuthToken { get { return LicenseValue("auth_token"); } }
		public string RedirectorURL { get { return LicenseValue("redirector"); } }
		public bool IsDemo { get { return LicenseValue("demo").Equals("true", StringComparison.OrdinalIgnoreCase); } }

		public string LicensedUser
		{
			get
			{
				string name = (FirstName + " " + LastName).Trim();
				return name.Length > 0 ? name : EmailAddress;
			}
		}

		/// <summary>
		/// True only when the licence file lists the title.
		/// </summary>
		public bool HaveLicenseFor(string inURL)
		{
			lock (this)
			{
				ReadLicense();
				return fLicensed.ContainsKey(Key(inURL));
			}
		}

		public bool HasExpired(string inURL)
		{
			lock (this)
			{
				ReadLicense();
				Asset entry;
				return fLicensed.TryGetValue(Key(inURL), out entry) && entry.Expires < DateTime.Now;
			}
		}

		private string LicenseValue(string inName)
		{
			lock (this)
			{
				ReadLicense();
				string value;
				return fLicense.TryGetValue(inName, out value) ? value : string.Empty;
			}
		}

		/// <summary>
		/// Rereads the licence when the file changed; raises LicenseCleared when it went away.
		/// </summary>
		private void ReadLicense()
		{
			string file = MOFileRef.LicenseFile;
			DateTime stamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
			if (stamp == fLicenseStamp)
				return;
			bool had = fLicense.Count > 0;
			fLicenseStamp = stamp;
			fLicense.Clear();
			fLicensed.Clear();
			if (stamp != DateTime.MinValue)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(file);
					foreach (XmlAttribute attr in doc.DocumentElement.Attributes)
						fLicense[attr.Name] = attr.Value;
					foreach (XmlElement node in doc.DocumentElement.GetElementsByTagName("asset"))
					{
						Asset entry = new Asset { URL = node.GetAttribute("url"), Title = node.GetAttribute("title"), Author = node.GetAttribute("author"), Kind = node.GetAttribute("kind") };
						DateTime expires;
						if (DateTime.TryParseExact(node.GetAttribute("expires"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expires))
							entry.Expires = expires.AddDays(1);
						fLicensed[Key(entry.URL)] = entry;
					}
				}
				catch (Exception ex)
				{
					fLicense.Clear();
					fLicensed.Clear();
					System.Diagnostics.Trace.WriteLineIf(Constants.TSwitch.TraceError, "License read - " + ex.Message, Constants.Exceptions);
				}
			}
			if (had && fLicense.Count == 0)
			{
				fMachineValidForLicense = false;
				EventHandler<EventArgs> handler = LicenseCleared;
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Library folders

		private List<string> SearchPaths
		{
			get
			{
				List<string> paths = new List<string> { MOFileRef.SharedBooksFolder, MOFileRef.UserBooksFolder, MViewerPrefs.Instance.DefaultContentFolderPath };
				foreach (string path in MViewerPrefs.Instance.GetStringValue("LibraryFolders", string.Empty).Split('|'))
					if (path.Length > 0)
						paths.Add(path);
				return paths;
			}
		}

		public void AddSearchPath(string inPath)
		{
			List<string> added = AddedPaths();
			if (added.Exists(p => p.Equals(inPath, StringComparison.OrdinalIgnoreCase)))
				return;
			added.Add(inPath);
			SaveAddedPaths(added);
			EventHandler<LibraryFolderEventArgs> handler = LibraryFolderAdded;
			if (handler != null)
				handler(this, new LibraryFolderEventArgs(inPath));
		}

		public void RemoveSearchPath(string inPath)
		{
			List<string> added = AddedPaths();
			if (added.RemoveAll(p => p.Equals(inPath, StringComparison.OrdinalIgnoreCase)) == 0)
				return;
			SaveAddedPaths(added);
			EventHandler<LibraryFolderEventArgs> handler = LibraryFolderRemoved;
			if (handler != null)
				handler(this, new LibraryFolderEventArgs(inPath));
		}

		private List<string> AddedPaths()
		{
			return new List<string>(MViewerPrefs.Instance.GetStringValue("LibraryFolders", string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
		}

		private void SaveAddedPaths(List<string> inPaths)
		{
			MViewerPrefs.Instance.SetValue("LibraryFolders", string.Join("|", inPaths.ToArray()));
			lock (this)
				fScanned = DateTime.MinValue;
		}

		/// <summary>
		/// Scans the library folders for book files: once, then again when a lookup misses (at most
		/// every two seconds) or the folders change.
		/// </summary>
		private void Scan(bool inForce)
		{
			if (!inForce && fScanned != DateTime.MinValue)
				return;
			fScanned = DateTime.UtcNow;
			fAssets.Clear();
			HashSet<string> seen = new HashSet<string>();
			foreach (string folder in SearchPaths)
			{
				if (!Directory.Exists(folder))
					continue;
				string[] files;
				try { files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories); }
				catch (Exception) { continue; }
				foreach (string file in files)
				{
					string ext = Path.GetExtension(file).ToLowerInvariant();
					string isbn = Path.GetFileNameWithoutExtension(file);
					if ((ext != ".vbk" && ext != ".pdf") || !seen.Add(isbn.ToLowerInvariant()))
						continue;
					string lower = isbn.ToLowerInvariant();
					// Title, author and kind come from a book's metadata lines; the file name stands in where it has none.
					LormeFen.S book = ext == ".vbk" ? LormeFen.Load(file, false) : new LormeFen.S();
					string kind = book.Kind.Length > 0 ? book.Kind : lower.Contains("dictionar") ? "dictionary" : lower.Contains("reference") ? "reference" : ext == ".pdf" ? "pdf" : "book";
					fAssets.Add(new Asset { URL = "vbk:" + isbn, Path = file, Title = book.Title.Length > 0 ? book.Title : isbn, Author = book.Author, Kind = kind });
				}
			}
		}

		/// <summary>
		/// "vbk:ISBN", "vbk://ISBN/..." and "ISBN/..." all give the lower-case ISBN.
		/// </summary>
		private static string Key(string inURL)
		{
			string s = inURL ?? string.Empty;
			if (s.StartsWith("vbk:", StringComparison.OrdinalIgnoreCase))
				s = s.Substring(4);
			s = s.TrimStart('/');
			int end = s.IndexOfAny(new char[] { '/', '?', '#' });
			return (end >= 0 ? s.Substring(0, end) : s).ToLowerInvariant();
		}

		private Asset Find(string inURL)
		{
			lock (this)
			{
				Scan(false);
				Asset asset = fAssets.Find(a => Key(a.URL) == Key(inURL));
				if (asset == null && (DateTime.UtcNow - fScanned).TotalSeconds >= 2)
				{
					Scan(true);
					asset = fAssets.Find(a => Key(a.URL) == Key(inURL));
				}
				return asset;
			}
		}

		#endregion

		#region Assets

		public bool AssetExists(string inURL)
		{
			Asset asset = Find(inURL);
			return asset != null && File.Exists(asset.Path);
		}

		public string GetTitle(string inURL)
		{
			Asset licensed = Licensed(inURL);
			if (licensed != null && licensed.Title.Length > 0)
				return licensed.Title;
			Asset asset = Find(inURL);
			return asset != null ? asset.Title : string.Empty;
		}

		public string GetAuthor(string inURL)
		{
			Asset licensed = Licensed(inURL);
			if (licensed != null && licensed.Author.Length > 0)
				return licensed.Author;
			Asset asset = Find(inURL);
			return asset != null ? asset.Author : string.Empty;
		}

		/// <summary>
		/// "book", "pdf", "dictionary", "reference" or "quicktime"; empty when unknown.
		/// </summary>
		public string GetKind(string inURL)
		{
			Asset asset = Find(inURL);
			if (asset != null)
				return asset.Kind;
			Asset licensed = Licensed(inURL);
			if (licensed != null && licensed.Kind.Length > 0)
				return licensed.Kind;
			return IsMovieURL(inURL) ? "quicktime" : string.Empty;
		}

		private static bool IsMovieURL(string inURL)
		{
			string ext = Path.GetExtension(inURL.Split('?', '#')[0]).ToLowerInvariant();
			return ext == ".mov" || ext == ".mp4" || ext == ".m4v" || ext == ".mp3" || ext == ".wav" || ext == ".avi" || ext == ".mpg";
		}

		/// <summary>
		/// The URL of the asset with this ID (see GetAssetID); empty when none.
		/// </summary>
		public string GetURL(int inAssetID)
		{
			lock (this)
			{
				Scan(false);
				return inAssetID >= 0 && inAssetID < fAssets.Count ? fAssets[inAssetID].URL : string.Empty;
			}
		}

		/// <summary>
		/// The ID that GetURL takes, or -1.
		/// </summary>
		public int GetAssetID(string inURL)
		{
			Asset asset = Find(inURL);
			lock (this)
				return asset != null ? fAssets.IndexOf(asset) : -1;
		}

		/// <summary>
		/// The IDs of the other books by the author of inURL.
		/// </summary>
		public List<int> GetAssetIDsByAuthor(string inURL)
		{
			List<int> ids = new List<int>();
			string author = GetAuthor(inURL);
			if (author.Length == 0)
				return ids;
			lock (this)
			{
				Scan(false);
				for (int i = 0; i < fAssets.Count; i++)
					if (Key(fAssets[i].URL) != Key(inURL) && GetAuthor(fAssets[i].URL).Equals(author, StringComparison.OrdinalIgnoreCase))
						ids.Add(i);
			}
			return ids;
		}

		public bool IsLormeFen(string inURL)
		{
			Asset asset = Find(inURL);
			if (asset != null)
				return asset.Path.EndsWith(".vbk", StringComparison.OrdinalIgnoreCase);
			return (inURL ?? string.Empty).StartsWith("vbk:", StringComparison.OrdinalIgnoreCase) && !IsMovieURL(inURL);
		}

		public bool IsDictionaryOrReference(string inURL)
		{
			string kind = GetKind(inURL);
			return kind == "dictionary" || kind == "reference";
		}

		/// <summary>
		/// True when inServerDate (yyyyMMddHHmmss or any parsable date, UTC) is later than the local
		/// file of the asset.
		/// </summary>
		public bool IsNewerDate(string inURL, string inServerDate)
		{
			Asset asset = Find(inURL);
			DateTime server;
			if (asset == null || !File.Exists(asset.Path))
				return true;
			if (!DateTime.TryParseExact(inServerDate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out server)
				&& !DateTime.TryParse(inServerDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out server))
				return false;
			return server > File.GetLastWriteTimeUtc(asset.Path);
		}

		/// <summary>
		/// The book file of an asset URL, or the file at a path relative to a library folder; null
		/// when there is none.
		/// </summary>
		public MOFileRef GetFileReference(string inPath)
		{
			Asset asset = Find(inPath);
			if (asset != null)
				return new MOFileRef(asset.Path);
			string relative = (inPath ?? string.Empty).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
			if (relative.Length == 0)
				return null;
			foreach (string folder in SearchPaths)
			{
				string candidate = Path.Combine(folder, relative);
				if (File.Exists(candidate))
					return new MOFileRef(candidate);
			}
			return null;
		}

		/// <summary>
		/// The LormeFen file that holds the resource at inPath ("ISBN/..."); null when not installed.
		/// </summary>
		public MOFileRef FindLormeFenContainer(string inPath)
		{
			Asset asset = Find(inPath);
			return asset != null && asset.Path.EndsWith(".vbk", StringComparison.OrdinalIgnoreCase) ? new MOFileRef(asset.Path) : null;
		}

		private Asset Licensed(string inURL)
		{
			lock (this)
			{
				ReadLicense();
				Asset entry;
				return fLicensed.TryGetValue(Key(inURL), out entry) ? entry : null;
			}
		}

		#endregion
	}
}
