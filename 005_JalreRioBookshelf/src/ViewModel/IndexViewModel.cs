/*
 * Presents the index tree of one book. The constructor builds the tree once from the book and
 * fills RootItems with its top-level entries. CurrentItem tracks the selection, and
 * ActivateCurrentItem asks the view manager to show the selected element in that book.
 */
using System.Collections.ObjectModel;

using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class IndexViewModel : ViewModelBase
	{
		private MNavTreeItem fRoot;
		private MLormeFen fBook;
		
		protected ObservableCollection<TreeItemViewModel> fRootItems;
		private TreeItemViewModel fCurrentItem;
		
		public IndexViewModel(MLormeFen inBook)
		{
			fBook = inBook;
			fRootItems = new ObservableCollection<TreeItemViewModel>();
			fRoot = MIndex.BuildTree(fBook);
			Reset();
		}
		
		public MLormeFen LormeFen
		{
			get
			{
				return fBook;
			}
		}
		
		public string Title
		{
			get
			{
				return string.Format(UIAssets.GetString("IndexTitle"), fBook.Title);
			}
		}
		
		public ObservableCollection<TreeItemViewModel> RootItems
		{
			get
			{
				return fRootItems;
			}
		}
		
		public TreeItemViewModel CurrentItem
		{
			get
			{
				return fCurrentItem;
			}
			set
			{
				if (fCurrentItem != value)
				{
					fCurrentItem = value;
					OnPropertyChanged("CurrentItem");
				}
			}
		}
		
		public void ActivateCurrentItem()
		{
			NavTreeItemViewModel item = CurrentItem as NavTreeItemViewModel;
			if (item != null)
			{
				// Element IDs of 0 and 1 are ignored; only higher IDs trigger navigation.
				if (item.Data.ElementID > 1)
				{
          ViewManager.ShowElement(fBook.URL, item.Data.ElementID, false);
				}
			}
		}
		
		private void Reset()
		{
			fRootItems.Clear();
			// Only direct children of the root become root items, and separator entries get their
			// own view model type.
			if (fRoot.HasChildren)
			{
				foreach (MNavTreeItem item in fRoot.Items)
				{
					if (item.IsSeparator)
					{
						fRootItems.Add(new SeparatorItemViewModel(item));
					}
					else
					{
						fRootItems.Add(new NavTreeItemViewModel(item));
					}
				}
			}
		}
	}
}
