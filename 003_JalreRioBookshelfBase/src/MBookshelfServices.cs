using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Online bookshelf services; the locations service tells where they live.
	/// </summary>
	public class MBookshelfServices
	{
		private static readonly MBookshelfServices fInstance = new MBookshelfServices();
		private string fOnlineBaseURL = string.Empty;

		private MBookshelfServices()
		{
		}

		public static MBookshelfServices Instance
		{
			get { return fInstance; }
		}

		public string OnlineBaseURL
		{
			get { return fOnlineBaseURL; }
		}

		public void SetOnlineBaseURL(string inURL)
		{
			fOnlineBaseURL = inURL ?? string.Empty;
		}
	}
}
