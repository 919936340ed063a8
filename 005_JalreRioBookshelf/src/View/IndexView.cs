using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// A book's back-of-book index (IndexViewModel) as a tree; a double click or Enter goes to the
	/// entry in the book.
	/// </summary>
	public class IndexView : UserControl
	{
		public IndexView()
		{
			TreeView tree = new TreeView();
			tree.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("RootItems"));
			tree.SelectedItemChanged += (s, e) =>
			{
				IndexViewModel vm = DataContext as IndexViewModel;
				if (vm != null)
					vm.CurrentItem = e.NewValue as TreeItemViewModel;
			};
			tree.MouseDoubleClick += (s, e) => Activate();
			tree.KeyDown += (s, e) => { if (e.Key == Key.Enter) Activate(); };
			Content = tree;
		}

		private void Activate()
		{
			IndexViewModel vm = DataContext as IndexViewModel;
			if (vm != null)
				vm.ActivateCurrentItem();
		}
	}
}
