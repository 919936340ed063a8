using System.Windows.Controls;
using System.Windows.Input;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// A book's highlights, notes and search hits (an AssetDetailsViewModel); a double click opens
	/// the one clicked, the context menu comes from the model.
	/// </summary>
	public partial class AssetDetailView : UserControl
	{
		public AssetDetailView()
		{
			InitializeComponent();
			fItems.ContextMenuOpening += (s, e) =>
			{
				AssetDetailsViewModel vm = DataContext as AssetDetailsViewModel;
				if (vm != null)
					vm.RefreshContextItems();
			};
		}

		private void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
		{
			AssetDetailsViewModel vm = DataContext as AssetDetailsViewModel;
			if (vm != null && vm.CurrentItem != null && vm.ActivateCommand.CanExecute(null))
				vm.ActivateCommand.Execute(null);
		}
	}
}
