using System;
using System.IO;
using System.Security;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// The text shown beside copy content: a page of the help folder (CopyContent.culture.html)
	/// when there is one, else a short built-in page.
	/// </summary>
	public class CopyContentViewModel : ViewModelBase
	{
		public CopyContentViewModel()
		{
			string path = Path.Combine(MOFileRef.HelpFolder, "CopyContent." + System.Globalization.CultureInfo.CurrentUICulture.Name + ".html");
			CustomTextFile = File.Exists(path) ? new Uri(path).AbsoluteUri : String.Empty;
		}

		/// <summary>A URI to show; empty when DefaultHTML is to be shown.</summary>
		public string CustomTextFile { get; set; }

		public string DefaultHTML
		{
			get
			{
				return "<html><body style=\"font-family:Segoe UI,sans-serif;font-size:10pt\"><p>"
					+ SecurityElement.Escape(String.Format(UIAssets.GetString("CopyContentText"), Brand.Instance.BrandName))
					+ "</p></body></html>";
			}
		}
	}
}
