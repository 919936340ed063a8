using System;
using System.Diagnostics;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
    /// <summary>
    /// Class representing an item shown in the TableOfContentsWindow
    /// </summary>
    public class TableOfContentsSearchItemViewModel : TreeItemViewModel
    {
        private MContentSearchResultRow fRow;

        public TableOfContentsSearchItemViewModel(MContentSearchResultRow row) : this(row, null)
        { }

        public TableOfContentsSearchItemViewModel(MContentSearchResultRow row, 
            TableOfContentsSearchItemViewModel parent) : base(parent)
        {
            fRow = row;

            Title = row.TitleText;

            if (fRow.HasChildren)
            {
                // Fewer than 25 children are built now and shown expanded, and each child does the
                // same, so small subtrees load in full. Larger lists get one placeholder until
                // LoadChildren runs.
                if (fRow.Children.Count < 25)
                {
                    LoadChildren();
                    IsExpanded = true;
                }
                else
                {
                    fChildren.Add(TreeItemViewModel.Placeholder);
                }
            }
        }

        private bool fShowPage;
        private bool fShowOutline;

        /// <summary>
        /// Gets the row for this item.
        /// </summary>
        public MContentSearchResultRow Data
        {
            get { return fRow; }
        }

        /// <summary>
        /// Gets the page and/or range string for this item.
        /// </summary>
        public string Page
        {
            get { return fRow != null ? fRow.PageNumberText : string.Empty; }
        }

        /// <summary>
        /// Gets a flag indicating that the item has a page.
        /// </summary>
        public bool HasPage
        {
            get { return !string.IsNullOrEmpty(Page); }
        }

        /// <summary>
        /// Gets a Boolean value that indicates whether this table of contents item should display the page information.
        /// </summary>
        public bool ShowPage
        {
            // An item without page text always reports false and ignores the setter, so its
            // children are not updated either.
            get { return fShowPage && HasPage; }
            set
            {
                if (fShowPage != value && HasPage)
                {
                    fShowPage = value;
                    OnPropertyChanged("ShowPage");

                    // if the property has been set, then it means that we need to recursively turn the properties of all the child collections on/off
                    if (!HasPlaceholder)
                    {
                        // While the placeholder stands, no children exist to update; LoadChildren
                        // copies the current values when it builds them.
                        foreach (TableOfContentsSearchItemViewModel item in fChildren)
                            item.ShowPage = fShowPage;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a Boolean value that indicates whether this table of contents item should show the outline marks.
        /// </summary>
        public bool ShowOutline
        {
            get { return fShowOutline; }
            set
            {
                if (fShowOutline != value)
                {
                    fShowOutline = value;
                    OnPropertyChanged("ShowOutline");

                    // if the property has been set, then it means that we need to recursively turn the properties of all the child collections on/off
                    if (!HasPlaceholder)
                    {
                        foreach (TableOfContentsSearchItemViewModel item in fChildren)
                            item.ShowOutline = fShowOutline;
                    }
                }
            }
        }

        public int Location
        {
            get { return Data.ElementID; }
        }

        /// <summary>
        /// Rebuilds the children from the row, replacing the placeholder or earlier children.
        /// </summary>
        public override void LoadChildren()
        {
            try
            {
                if (fRow.HasChildren)
                {
                    // Without this, the placeholder or a previous load would stay next to the new
                    // children.
                    fChildren.Clear();
                    foreach (MContentSearchResultRow row in fRow.Children)
                    {
                        TableOfContentsSearchItemViewModel child = new TableOfContentsSearchItemViewModel(row, this);
                        child.ShowPage = ShowPage;
                        child.ShowOutline = ShowOutline;
                        // Expansion changes of a child are forwarded through this item's
                        // NotifyIsExpandedChanged.
                        child.IsExpandedChanged += new EventHandler<EventArgs>(NotifyIsExpandedChanged);
                        fChildren.Add(child);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only traced, so the list can be left partly filled.
                Trace.WriteLine("LoadChildren error: " + ex.ToString());
            }
        }
    }
}
