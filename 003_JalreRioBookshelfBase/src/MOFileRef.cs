using System;
using System.IO;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// A file in the library or the user data folders, and the well-known folders of the brand.
	/// </summary>
	public class MOFileRef
	{
		private static MBrand fBrand = MBrand.JalreRio;
		private readonly string fPath;

		public MOFileRef(string inPath)
		{
			fPath = Path.GetFullPath(inPath);
		}

		public bool Exists
		{
			get { return File.Exists(fPath) || Directory.Exists(fPath); }
		}

		/// <summary>
		/// The extension without its dot, e.g. "vbk"; empty when the name has none.
		/// </summary>
		public string Extension
		{
			get { return Path.GetExtension(fPath).TrimStart('.'); }
		}

		public string FileNameNoExtension
		{
			get { return Path.GetFileNameWithoutExtension(fPath); }
		}

		public string FullPath
		{
			get { return fPath; }
		}

		#region Folders

		/// <summary>
		/// Selects the folder names below; Brand.BrandName sets it at startup.
		/// </summary>
		public static MBrand Brand
		{
			get { return fBrand; }
			set { fBrand = value; }
		}

		private static string BrandFolder
		{
			get
			{
				if (fBrand == MBrand.Bridenex)
					return "Vallarel";
				if (fBrand == MBrand.JallaTia)
					return "JallaTia Bookshelf";
				return "Bookshelf";
			}
		}

		private static string Folder(Environment.SpecialFolder inRoot, string inSub)
		{
			string path = Path.Combine(Environment.GetFolderPath(inRoot), BrandFolder);
			if (inSub != null)
				path = Path.Combine(path, inSub);
			try { Directory.CreateDirectory(path); }
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			return path;
		}

		/// <summary>
		/// The user's own data: preferences, notes database, licence, logs.
		/// </summary>
		public static string UserDataFolder
		{
			get { return Folder(Environment.SpecialFolder.ApplicationData, null); }
		}

		public static string HelpFolder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help"); }
		}

		/// <summary>
		/// Books installed for every user of the machine.
		/// </summary>
		public static string SharedBooksFolder
		{
			get { return Folder(Environment.SpecialFolder.CommonApplicationData, "Books"); }
		}

		/// <summary>
		/// Books installed for the current user only.
		/// </summary>
		public static string UserBooksFolder
		{
			get { return Folder(Environment.SpecialFolder.ApplicationData, "Books"); }
		}

		/// <summary>
		/// The folder that downloads and copies go to.
		/// </summary>
		public static string DefaultLibraryFolder
		{
			get { return MViewerPrefs.Instance.DefaultContentFolderPath; }
		}

		/// <summary>
		/// Written only when the licence server grants a licence.
		/// </summary>
		public static string LicenseFile
		{
			get { return Path.Combine(UserDataFolder, "License.xml"); }
		}

		/// <summary>
		/// The highlights and notes database.
		/// </summary>
		public static string NotesFile
		{
			get { return Path.Combine(UserDataFolder, "Notes.db"); }
		}

		#endregion

		#region Notes backup

		/// <summary>
		/// First line of every notes database file.
		/// </summary>
		public const string NotesFileHeader = "Bookshelf Notes Database";

		public static void BackupNotes(string inFile)
		{
			Module1.SaveNotes(NotesFile, NotesFileHeader);
			File.Copy(NotesFile, inFile, true);
		}

		/// <summary>
		/// -1 when inFile is missing or is no notes database; otherwise the number of notes the
		/// current database holds, which a restore would replace.
		/// </summary>
		public static int ValidateRestoreNotes(string inFile)
		{
			if (!IsNotesFile(inFile))
				return -1;
			return CountNotes(NotesFile);
		}

		public static void RestoreNotes(string inFile)
		{
			if (!IsNotesFile(inFile))
				throw new InvalidDataException(inFile);
			Module1.SaveNotes(NotesFile, NotesFileHeader);
			File.Copy(NotesFile, NotesFile + ".bak", true);
			File.Copy(inFile, NotesFile, true);
			Module1.LoadNotes(NotesFile);
		}

		private static bool IsNotesFile(string inFile)
		{
			if (!File.Exists(inFile))
				return false;
			using (StreamReader reader = new StreamReader(inFile))
				return NotesFileHeader.Equals(reader.ReadLine());
		}

		/// <summary>
		/// Every line of six fields after the header is one highlight or note (the others are highlighters).
		/// </summary>
		private static int CountNotes(string inFile)
		{
			if (!IsNotesFile(inFile))
				return 0;
			int count = 0;
			string line;
			using (StreamReader reader = new StreamReader(inFile))
				while ((line = reader.ReadLine()) != null)
					if (line.Split('\t').Length == 6)
						count++;
			return count;
		}

		#endregion
	}
}
