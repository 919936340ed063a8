/*
 * Parses a link once, in the constructor, into protocol, path, query and fragment. For the vbk
 * protocol it then splits the path into either a command or an ISBN with the rest of the path.
 * ParseFragment turns the fragment into a page label, page ID, element ID, outline text or plain
 * ID. The getters and Is...Request tests only read these fields, and GetSearchValue scans the
 * query and path on every call.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// A parsed link: [protocol:][//]path[?query][#fragment]. A vbk: path starts with a book's ISBN
	/// (vbk:ISBN/...) or a command (vbk:help/dest=..., vbk:store.show?isbn=..., vbk:all_references).
	/// The fragment names a place: page(label), pageid(n), element(n), outline(text), or an id.
	/// Search values come from the query and from name=value path segments.
	/// </summary>
	public class MVSTILink : IDisposable
	{
		/// <summary>
		/// Matched against the lowercased first path segment up to any dot, so "store.show" counts
		/// as the "store" command.
		/// </summary>
		private static readonly string[] kCommands = { "help", "store", "feedback", "all_references", "references",
			"update_license", "download_content", "subscribe", "refresh_subscriptions", "search" };

		private string fURL;
		private string fProtocol = string.Empty;
		private string fPath = string.Empty;
		private string fQuery = string.Empty;
		private string fFragment = string.Empty;
		private string fISBN = string.Empty;
		private string fCommand = string.Empty;
		private string fID = string.Empty;
		private string fOutline = string.Empty;
		private string fPage;
		private int fPageID = -1;
		private int fElementID = -1;
		private bool fSearchHit;
		private MAnnotation fAnnotation;

		public MVSTILink(string inURL)
		{
			fURL = (inURL ?? string.Empty).Trim();
			string rest = fURL;
			int colon = rest.IndexOf(':');
			// Requiring colon > 1 keeps a one-letter prefix, such as the drive in "C:\x.vbk", from
			// being taken as a protocol; it also lets IsScheme read s[0] safely.
			if (colon > 1 && IsScheme(rest.Substring(0, colon)))
			{
				fProtocol = rest.Substring(0, colon).ToLowerInvariant();
				rest = rest.Substring(colon + 1);
			}
			// The fragment is cut off before the query, so "vbk:123/a?q=x#page(5)" gives fragment
			// "page(5)", query "q=x" and path "123/a".
			int hash = rest.IndexOf('#');
			if (hash >= 0)
			{
				fFragment = rest.Substring(hash + 1);
				rest = rest.Substring(0, hash);
			}
			int question = rest.IndexOf('?');
			if (question >= 0)
			{
				fQuery = rest.Substring(question + 1);
				rest = rest.Substring(0, question);
			}
			fPath = rest;
			if (fProtocol == "vbk")
			{
				string path = rest.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash >= 0 ? path.Substring(0, slash) : path;
				int dot = first.IndexOf('.');
				string command = (dot >= 0 ? first.Substring(0, dot) : first).ToLowerInvariant();
				// A first segment holding '=' is also kept as the command, so "vbk:q=cat" gets no
				// ISBN, and GetSearchValue("q") still finds "cat" in fPath.
				if (Array.IndexOf(kCommands, command) >= 0 || first.IndexOf('=') >= 0)
				{
					fCommand = command;
				}
				else
				{
					// "vbk:123/references" gives ISBN "123" and path "references", which
					// IsReferencesRequest checks.
					fISBN = first;
					fPath = slash >= 0 ? path.Substring(slash + 1) : string.Empty;
				}
			}
			ParseFragment();
		}

		/// <summary>
		/// The reparse restores the protocol, path, page and other parsed fields. ID, ElementID,
		/// SearchHit and Annotation are copied afterwards because their setters may have changed
		/// them since parsing.
		/// </summary>
		public MVSTILink(MVSTILink inLink) : this(inLink.fURL)
		{
			fID = inLink.fID;
			fElementID = inLink.fElementID;
			fSearchHit = inLink.fSearchHit;
			fAnnotation = inLink.fAnnotation;
		}

		private static bool IsScheme(string s)
		{
			if (!char.IsLetter(s[0]))
				return false;
			foreach (char c in s)
				if (!char.IsLetterOrDigit(c) && c != '+' && c != '-' && c != '.')
					return false;
			return true;
		}

		private void ParseFragment()
		{
			int open = fFragment.IndexOf('(');
			// open > 0 needs a name before '('. For example, "pageid(12)" sets fPageID to 12,
			// while an unknown name or a non-numeric argument leaves every field at its default. A
			// fragment not in this form becomes the unescaped ID.
			if (open > 0 && fFragment.EndsWith(")"))
			{
				string name = fFragment.Substring(0, open).ToLowerInvariant();
				string arg = Uri.UnescapeDataString(fFragment.Substring(open + 1, fFragment.Length - open - 2));
				int n;
				if (name == "page")
					fPage = arg;
				else if (name == "outline")
					fOutline = arg;
				else if (name == "pageid" && int.TryParse(arg, out n))
					fPageID = n;
				else if (name == "element" && int.TryParse(arg, out n))
					fElementID = n;
			}
			else if (fFragment.Length > 0)
			{
				fID = Uri.UnescapeDataString(fFragment);
			}
		}

		public string URL { get { return fURL; } }
		public string Protocol { get { return fProtocol; } }
		public string Path { get { return fPath; } }
		public string ISBN { get { return fISBN; } }

		/// <summary>
		/// The link to the book itself (vbk:ISBN), or the link without its query and fragment.
		/// </summary>
		public string BaseURL
		{
			get
			{
				if (fISBN.Length > 0)
					return "vbk:" + fISBN;
				int end = fURL.IndexOfAny(new char[] { '?', '#' });
				return end >= 0 ? fURL.Substring(0, end) : fURL;
			}
		}

		public string ID { get { return fID; } set { fID = value ?? string.Empty; } }
		public string Outline { get { return fOutline; } }
		public string Page { get { return fPage; } }
		public int PageID { get { return fPageID; } }
		public int ElementID { get { return fElementID; } set { fElementID = value; } }
		public bool SearchHit { get { return fSearchHit; } set { fSearchHit = value; } }
		public MAnnotation Annotation { get { return fAnnotation; } set { fAnnotation = value; } }
		public bool HasPointerFragment { get { return fFragment.Length > 0; } }

		/// <summary>
		/// The raw (still URL-encoded) value of name in the query or in a name=value path segment;
		/// empty when absent.
		/// </summary>
		public string GetSearchValue(string inName)
		{
			// Slashes become '&' so that path segments are scanned like query pairs; the query is
			// scanned first, so its value wins when both hold the same name.
			foreach (string part in (fQuery + "&" + fPath.Replace('/', '&')).Split('&'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && string.Equals(part.Substring(0, eq), inName, StringComparison.OrdinalIgnoreCase))
					return part.Substring(eq + 1);
			}
			return string.Empty;
		}

		/// <summary>
		/// Any link with a non-empty q value counts as a search, whatever its command.
		/// </summary>
		public bool IsSearchRequest() { return fCommand == "search" || GetSearchValue("q").Length > 0; }
		public bool IsAllReferencesRequest() { return fCommand == "all_references"; }
		public bool IsReferencesRequest() { return fCommand == "references" || (fISBN.Length > 0 && fPath.Equals("references", StringComparison.OrdinalIgnoreCase)); }
		public bool IsUpdateLicenseRequest() { return fCommand == "update_license"; }
		public bool IsDownloadContent() { return fCommand == "download_content"; }
		public bool IsSubscribeRequest() { return fCommand == "subscribe"; }
		public bool IsRefreshSubscriptions() { return fCommand == "refresh_subscriptions"; }
		public bool IsHelpRequest() { return fCommand == "help"; }
		public bool IsEStoreRequest() { return fCommand == "store"; }
		public bool IsFeedbackRequest() { return fCommand == "feedback"; }

		public void Dispose()
		{
			fAnnotation = null;
			GC.SuppressFinalize(this);
		}
	}
}
