using System.Windows;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// The log of background activity (an ActivityListViewModel); its place is remembered.
	/// </summary>
	public partial class BookshelfActivityWindow : Window
	{
		private PersistState fStateInfo;

		public BookshelfActivityWindow()
		{
			InitializeComponent();
			fStateInfo = new PersistState(this, "BookshelfActivityWindow", false);
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}
	}
}
