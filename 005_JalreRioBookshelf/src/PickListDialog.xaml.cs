using System;
using System.Windows;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Shows the pick lists of a PickListViewModel; it closes when the view model is done
	/// (submitted or canceled).
	/// </summary>
	public partial class PickListDialog : Window
	{
		public PickListDialog(PickListViewModel vm)
		{
			InitializeComponent();
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
			vm.PickListDone += OnPickListDone;
			Closed += (s, e) => vm.PickListDone -= OnPickListDone;
			DataContext = vm;
		}

		void OnPickListDone(object sender, EventArgs e)
		{
			Close();
		}
	}
}
