using System.Windows;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// A bookshelf title's details (an AssetItemViewModel).
	/// </summary>
	public partial class AssetInfoDialog : Window
	{
		public AssetInfoDialog()
		{
			InitializeComponent();
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}
	}
}
