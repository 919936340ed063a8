using System;
using System.IO;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Which files and links the QuickTime movie player can open.
	/// </summary>
	public static class MQuickTime
	{
		private static readonly string[] fMovieExtensions = { ".mov", ".qt", ".mp4", ".m4v", ".m4a", ".mp3", ".wav", ".aif", ".aiff", ".avi", ".mpg", ".mpeg", ".3gp" };

		private static bool IsMovie(string inPath)
		{
			int query = inPath.IndexOfAny(new char[] { '?', '#' });
			string ext = Path.GetExtension(query >= 0 ? inPath.Substring(0, query) : inPath).ToLowerInvariant();
			return Array.IndexOf(fMovieExtensions, ext) >= 0;
		}

		public static bool CanOpenFile(MOFileRef inFile)
		{
			return inFile.Exists && IsMovie(inFile.FullPath) && NativeMethods.hasQuickTime();
		}

		public static bool CanOpenURL(string inURL)
		{
			return IsMovie(inURL) && NativeMethods.hasQuickTime();
		}

		public static bool CanOpenMovieFigure(MLormeFen inBook, MFigure inFigure)
		{
			return inBook != null && inFigure.HasMovie() && NativeMethods.hasQuickTime();
		}

		/// <summary>
		/// True for a movie file while QuickTime is not installed.
		/// </summary>
		public static bool ShouldUserInstallQuickTime(MOFileRef inFile)
		{
			return IsMovie(inFile.FullPath) && !NativeMethods.hasQuickTime();
		}

		/// <summary>
		/// A loader for the movie stored at inPath inside the container file.
		/// </summary>
		public static MMovieLoader GetMovieLoaderForContainerAsset(MOFileRef inContainer, string inPath)
		{
			return new MMovieLoader(inContainer.FullPath, inPath);
		}
	}
}
