/*
 * Wraps an MNavTreeItem as a tree node, copying its title and choosing a small icon at
 * construction. Children are built from the item's Items, either at once or on first expansion
 * through the base class placeholder. Renaming through Title writes the trimmed text back to the
 * item when it is a bookshelf collection or a marker.
 */
using System;
using System.Diagnostics;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
    public class NavTreeItemViewModel : TreeItemViewModel
    {
        /// <summary>
        /// A root node loads its direct children at once, but those children are built with a
        /// parent and so get placeholders; only one level is loaded eagerly.
        /// </summary>
        public NavTreeItemViewModel( MNavTreeItem item ) : this (item, null, false) {}

        public NavTreeItemViewModel( MNavTreeItem item, NavTreeItemViewModel parent ) : this(item, parent, true) { }

        public NavTreeItemViewModel( MNavTreeItem item, NavTreeItemViewModel parent, bool lazyLoad ) : base(parent)
        {
            fItem = item;
            // LoadData is virtual and runs from this constructor, so an override executes before a
            // derived constructor's body.
            LoadData();
			// have we got children? don't load them (or store place holder) if lazy loading is disabled
            if ( item.HasChildren)
			{
				if ( lazyLoad )
					fChildren.Add( Placeholder );
				else
					LoadChildren();
			}
        }

		public override string Title  
		{ 
			get
			{
				return base.Title;
			}
			set 
			{
				// Null, empty and whitespace-only names are ignored; the equality check uses the
				// untrimmed value, while the stored title is trimmed.
				if ( string.IsNullOrEmpty( value ) || string.IsNullOrEmpty(value.Trim()) )
					return;

                if (value.Equals(fTitle) == false)
                {
                    base.Title = value.Trim();
					if ( fItem.IsBookshelfCollection )
						fItem.RenameCollection(fTitle);
                    else if (fItem.IsMarkerItem)
                    {
                        fItem.Marker.Label = fTitle;
                    }						
                }
			}	
		}

        public MNavTreeItem Data
        {
            get { return fItem; }
        }

		public bool IsBusy
		{
			get { return fIsBusy; }
			set
			{
				if ( value != fIsBusy )
				{
					fIsBusy = value;
					OnPropertyChanged("IsBusy");
				}
			}
		}

		public NavTreeItemViewModel Parent
		{
			get { return fParent as NavTreeItemViewModel; }
		}

        public virtual void LoadData()
        {
            fTitle = fItem.Title;
            LoadImage();
        }

        public override void LoadChildren()
        {
            try
            {
                if (fItem.HasChildren)
                {
                    // Clearing first removes the constructor's placeholder; if enumeration throws,
                    // the error is traced and the children added so far remain.
                    fChildren.Clear();
                    foreach ( MNavTreeItem itemChild in fItem.Items)
                    {
                        fChildren.Add(new NavTreeItemViewModel(itemChild, this));
                    }
                }
            }
            catch ( Exception ex )
            {
                Trace.WriteLine("LoadChildren error: " + ex.ToString());
            }
        }

        protected
		virtual
		void LoadImage()
        {
			// Items without an icon fall back to the note icon.
			if ( fItem.IconType == NavTreeIcon.NoIcon )
				fImage = ImageResource.Instance.GetImage(NavTreeIcon.NoteIcon, IconSize.SMALL);
			else
				fImage = ImageResource.Instance.GetImage(fItem.IconType, IconSize.SMALL);
        }

		protected bool			fIsBusy = false;

        protected readonly MNavTreeItem fItem;
    }
}
