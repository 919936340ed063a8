using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// The operating system version, as the user agent and crash reports name it.
	/// </summary>
	public static class MOSVersion
	{
		/// <summary>
		/// E.g. "Win32NT 10.0".
		/// </summary>
		public static string Platform
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				return os.Platform.ToString() + " " + os.Version.Major + "." + os.Version.Minor;
			}
		}

		/// <summary>
		/// The build number, with the service pack when there is one.
		/// </summary>
		public static string Build
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				string build = os.Version.Build.ToString();
				return string.IsNullOrEmpty(os.ServicePack) ? build : build + " " + os.ServicePack;
			}
		}
	}
}
