using System;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One row of a book's details list (a highlight or note, bookmark, table or search hit),
	/// read from the book's items manager by its row index.
	/// </summary>
	public class AssetDetailItemViewModel : ViewModelBase
	{
		private readonly MBookItemsManager fMgr;
		private readonly int fIndex;
		private bool fIsSelected;

		public AssetDetailItemViewModel(MBookItemsManager mgr, int row)
		{
			fMgr = mgr;
			fIndex = row;
		}

		public int ItemIndex { get { return fIndex; } }

		public BookItemType ItemType { get { return fMgr.GetItemType((uint)fIndex); } }

		public bool IsSearchHit { get { return fMgr.IsSearchResultHit((uint)fIndex); } }

		/// <summary>
		/// The row's text as read aloud; a highlight or note gives its annotation's text.
		/// </summary>
		public string Text
		{
			get
			{
				if (ItemType != BookItemType.HighlightItem)
					return String.Empty;
				using (MAnnotation annotation = fMgr.GetAnnotation((uint)fIndex))
					return annotation != null ? annotation.AccessibilityText : String.Empty;
			}
		}

		public bool IsSelected
		{
			get { return fIsSelected; }
			set
			{
				if (fIsSelected != value)
				{
					fIsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}
	}
}
