using System.Windows;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Asks where a highlighter's highlights go before it is deleted (a RemoveHighlighterViewModel);
	/// OK moves them and returns true.
	/// </summary>
	public partial class RemoveHighlighterDialog : Window
	{
		public RemoveHighlighterDialog()
		{
			InitializeComponent();
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}

		void OnOK(object sender, RoutedEventArgs e)
		{
			RemoveHighlighterViewModel vm = DataContext as RemoveHighlighterViewModel;
			if (vm != null)
				vm.TransferHighlights();
			DialogResult = true;
		}
	}
}
