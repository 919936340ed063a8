/*
 * Nav tree node for a separator: Title always reads as the localized separator text, while
 * assignments still pass through the base setter.
 */
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	internal
	class SeparatorItemViewModel : NavTreeItemViewModel
	{
		public SeparatorItemViewModel( MNavTreeItem item ) : base (item)
		{
		}

		public override string Title  
		{
			get 
			{
				return UIAssets.GetString("Separator");
			}
			set
			{
				base.Title = value;
			}
		}
	}
}
