using System;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// An entry of a book's contents tree: a place in the book (Location), its page label and
	/// whether that label is shown.
	/// </summary>
	public class TableOfContentsItemViewModel : TreeItemViewModel
	{
		public TableOfContentsItemViewModel(TreeItemViewModel parent) : base(parent)
		{
		}

		/// <summary>
		/// Element id (text books) or page position (page books); -1 when the entry has none.
		/// </summary>
		public virtual int Location { get { return -1; } }

		public virtual string Page { get { return string.Empty; } }

		public bool HasPage { get { return !string.IsNullOrEmpty(Page); } }

		/// <summary>
		/// Set on the whole loaded subtree; children loaded later copy it from their parent.
		/// </summary>
		public bool ShowPage
		{
			get { return fShowPage; }
			set
			{
				if (fShowPage != value)
				{
					fShowPage = value;
					OnPropertyChanged("ShowPage");
					if (!HasPlaceholder)
						foreach (TreeItemViewModel item in fChildren)
						{
							TableOfContentsItemViewModel ti = item as TableOfContentsItemViewModel;
							if (ti != null)
								ti.ShowPage = value;
						}
				}
			}
		}

		/// <summary>
		/// The book's outline setting changed: titles are read again through the subtree.
		/// </summary>
		public virtual void SetOutline()
		{
			OnPropertyChanged("Title");
			if (!HasPlaceholder)
				foreach (TreeItemViewModel item in fChildren)
				{
					TableOfContentsItemViewModel ti = item as TableOfContentsItemViewModel;
					if (ti != null)
						ti.SetOutline();
				}
		}

		private bool fShowPage;
	}
}
