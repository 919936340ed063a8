using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.Translate
{
	/// <summary>
	/// The bindable text of one user interface string: Value is read from UIAssets in the current
	/// UI culture each time the binding asks.
	/// </summary>
	public class TranslationData : ViewModelBase
	{
		private readonly string fKey;

		public TranslationData(string key)
		{
			fKey = key ?? string.Empty;
		}

		public string Value { get { return UIAssets.GetString(fKey); } }
	}
}
