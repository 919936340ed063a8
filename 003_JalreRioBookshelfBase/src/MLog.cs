using System;
using System.Diagnostics;
using System.IO;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Usage log: each event goes to the viewer library's log (MOLog.LogEvent), and while the Logging
	/// preference is on, one tab-separated line an event is appended to Usage.log in the user data folder.
	/// </summary>
	public static class MLog
	{
		public static void ContentOpen(string inISBN) { Write("ContentOpen", inISBN); }

		public static void ContentClose(string inISBN) { Write("ContentClose", inISBN); }

		public static void ContentStats(string inISBN, int inNotes, int inHighlights)
		{
			Write("ContentStats", inISBN, inNotes.ToString(), inHighlights.ToString());
		}

		public static void SingleQuery(string inISBN, int inHits) { Write("SingleQuery", inISBN, inHits.ToString()); }

		public static void BulkHighlightDelete() { Write("BulkHighlightDelete"); }

		private static void Write(params string[] inFields)
		{
			string line = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\t" + string.Join("\t", inFields);
			Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, line, Constants.OLog);
			Module1.PostTexts(Notes.LogMessage, line);
			try
			{
				if (MViewerPrefs.Instance.Logging)
					lock (typeof(MLog))
						File.AppendAllText(Path.Combine(MOFileRef.UserDataFolder, "Usage.log"), line + Environment.NewLine);
			}
			catch (IOException ex)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString(), Constants.Exceptions);
			}
		}
	}
}
