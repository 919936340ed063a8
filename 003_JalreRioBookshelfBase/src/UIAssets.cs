using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// The user interface string table. It is read from UIAssets.txt beside the program, one
	/// "key=value" a line ("\n" in a value is a line break); UIAssets.&lt;culture&gt;.txt, when
	/// present, overrides entries for the current UI culture.
	/// </summary>
	public static class UIAssets
	{
		private static Dictionary<string, string> fStrings;
		private static string fCulture;

		public static string GetString(string inKey)
		{
			lock (typeof(UIAssets))
			{
				string culture = CultureInfo.CurrentUICulture.Name;
				if (fStrings == null || fCulture != culture)
				{
					fCulture = culture;
					fStrings = new Dictionary<string, string>();
					Load("UIAssets.txt");
					if (culture.Length > 0)
					{
						if (culture.IndexOf('-') > 0)
							Load("UIAssets." + culture.Substring(0, culture.IndexOf('-')) + ".txt");
						Load("UIAssets." + culture + ".txt");
					}
				}
				string value;
				// A missing entry shows its key, so the gap is visible rather than blank.
				return fStrings.TryGetValue(inKey, out value) ? value : inKey;
			}
		}

		private static void Load(string inName)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, inName);
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path))
			{
				int eq = line.IndexOf('=');
				if (eq > 0 && !line.StartsWith("#"))
					fStrings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}
	}
}
