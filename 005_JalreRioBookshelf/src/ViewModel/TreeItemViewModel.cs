//http://msdn.microsoft.com/en-us/magazine/dd419663.aspx#id0090030
//http://msdn.microsoft.com/en-us/magazine/dd327716.aspx#id0070013

using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Base tree node with a parent link, a child collection, and expansion and selection state;
	/// derived types fill the children in LoadChildren, which can be deferred behind the shared
	/// Placeholder.
	/// </summary>
	public class TreeItemViewModel : DragDropViewModel
	{
		/// <summary>
		/// Used only to build Placeholder, which has no parent.
		/// </summary>
		private TreeItemViewModel() 
		{
			fChildren = new ObservableCollection<TreeItemViewModel>(); 
		}

		protected TreeItemViewModel( TreeItemViewModel parent )
		{
			fParent = parent;
			fChildren = new ObservableCollection<TreeItemViewModel>();
		}

		public event EventHandler<EventArgs> IsExpandedChanged;

		#region Data

		public ObservableCollection<TreeItemViewModel> Children
		{
			get { return fChildren; }
		}

		public bool HasChildren
		{
			get { return fChildren != null && fChildren.Count > 0;	}
		}

		public bool HasPlaceholder
		{
			get 
			{ 
				// Compares by reference with the shared sentinel: a single child that is
				// Placeholder means the real children are not loaded yet.
				return fChildren.Count == 1 && fChildren[0] == Placeholder; 
			}
		}

		public bool IsExpanded
		{
			get { return fIsExpanded; }
			set
			{
				// Expanding goes up through each ancestor's setter, so the whole path to the root
				// opens; this step and the lazy load run even when the node is already expanded.
				if ( value && fParent != null )
					fParent.IsExpanded = true;

				// load children on first expansion
				if ( value && HasPlaceholder )
					this.LoadChildren();

				if ( value != fIsExpanded )
				{
					// CollapedOnSelection becomes true only when a node with a selected descendant
					// is collapsed; any expansion resets it.
					CollapedOnSelection = false;
					if ( fIsExpanded)
						CollapedOnSelection = IsDecendentSelected();
					fIsExpanded = value;
					OnPropertyChanged("IsExpanded");
					NotifyIsExpandedChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool CollapedOnSelection
		{
			get;
			set;
		}

		public bool IsSelected
		{
			get { return fIsSelected; }
			set
			{
				if ( value != fIsSelected )
				{
					// child should always be visible when selected
					if ( value && fParent != null && fParent.IsExpanded == false )
						fParent.IsExpanded = true;

					// A selected node first expanded its parent, and by the IsExpanded rule that
					// opens every ancestor.
					fIsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public virtual string Title
		{
			get { return fTitle ?? string.Empty; }
			set
			{
				// Null or empty titles are ignored, and the getter never returns null.
				if ( string.IsNullOrEmpty(value) )
					return;

				if ( value.Equals(fTitle) == false )
				{
					fTitle = value;
					OnPropertyChanged("Title");
				}
			}
		}

		public ImageSource Image
		{
			get { return fImage; }
			protected set
			{
				if ( fImage != value )
				{
					fImage = value;
					OnPropertyChanged("Image");
				}
			}
		}
		#endregion Data

		public virtual void LoadChildren() {}

		public
		bool IsDecendentSelected()
		{
			// Depth-first search that stops at the first selected descendant; children of a
			// selected child are not searched.
			bool bSelected = false;
			if ( HasChildren )
			{
				foreach ( TreeItemViewModel item in Children)
				{
					if ( item.IsSelected )
					{
						bSelected = true;
						break;
					}
					else if ( item.HasChildren )
					{
						bSelected = item.IsDecendentSelected();
						if ( bSelected )
							break;
					}
				}
			}
			return bSelected;
		}

		protected void NotifyIsExpandedChanged( object sender, EventArgs e )
		{
			if ( IsExpandedChanged != null )
				IsExpandedChanged( sender, EventArgs.Empty );
		}

		protected readonly ObservableCollection<TreeItemViewModel>	fChildren;
		protected readonly TreeItemViewModel						fParent;
		protected bool												fIsExpanded;
		protected bool												fIsSelected;
		protected string											fTitle;
		protected ImageSource										fImage;

		// Used to indicate where lazy loading needs to happen
		protected readonly static TreeItemViewModel					Placeholder = new TreeItemViewModel();
	}
}
