/*
 * Presents a book's terms as a list of TermItemViewModel items built from an MTermsManager, with
 * one current item whose change raises ShowTerm. In show-all mode, which the book constructors
 * turn on, the list comes from the manager's search even when there is no search text; otherwise
 * items come from searches or incremental loads. A term ID passed to SetElementID is kept as a
 * pending selection and applied when a load reaches the matching item. Status reports the item
 * count, plus the search text when one is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
    public class TermsListViewModel : BookDataViewModel
    {
        public event EventHandler<EventArgs> ShowTerm;

        public TermsListViewModel() 
        {
            fISBN = string.Empty;
            fShowAllTerms = false;
            // -1 means there is no pending term ID to select.
            fID = -1;
            fItems = new ObservableCollection<TermItemViewModel>();
        }

        public TermsListViewModel( MTermsManager inMgr ) 
        {
            fISBN = string.Empty;
            fShowAllTerms = false;
            fID = -1;
            fItems = new ObservableCollection<TermItemViewModel>();
            TermsManager = inMgr;
        }

        public TermsListViewModel( MLormeFen inBook ) 
        {
            fISBN = inBook.ISBN;
            fShowAllTerms = true;
            fID = -1;
            fItems = new ObservableCollection<TermItemViewModel>();
            TermsManager = new MTermsManager( inBook );
        }

        /// <summary>
        /// Unlike the MLormeFen constructor, this one assigns no manager, so the list stays empty
        /// until TermsManager is set.
        /// </summary>
        public TermsListViewModel( MVBKPictureBook inBook ) 
        {
            fISBN = inBook.ISBN;
            fShowAllTerms = true;
            fID = -1;
            fItems = new ObservableCollection<TermItemViewModel>();
        }

        #region Data
        public override string	Title { get { return UIAssets.GetString("Terms"); } }
        public override string	ISBN { get { return fISBN; } }
        public override ImageSource Icon { get { return ImageResource.Instance.TermTab; }}

        public bool HasTerms
        {
            get { return Items.Count > 0; }
        }

        public TermItemViewModel CurrentItem 
        {
            get { return fCurrentItem; }
            set 
            {
                // Null and the already current item are ignored. In show-all mode the first change
                // after ApplySearchTerms is skipped and only clears the flag; for example, after a
                // search LoadList marks item 0 selected but leaves fCurrentItem null and raises no
                // ShowTerm.
                if (value != null && !ReferenceEquals(value, fCurrentItem))
                {
                    if ((fShowAllTerms && !fSearchApplied) || !fShowAllTerms)
                    {
                        if (fCurrentItem != null)
                            fCurrentItem.IsSelected = false;

                        fCurrentItem = value;
                        fCurrentItem.IsSelected = true;

                        if (ShowTerm != null)
                            ShowTerm(this, EventArgs.Empty);
                    }
                    fSearchApplied = false;
                }
            }
        }

        public
        ObservableCollection<TermItemViewModel>	Items
		{
			get { return fItems; }
		}

        public MTermsManager TermsManager
        {
            get { return fMgr; }
            // Assigning a manager rebuilds the list at once.
            set { fMgr = value; LoadList(); }
        }

        public override
		string Status
		{
			get
			{
                if (string.IsNullOrEmpty(SearchTerms.Content))
                {
                    if (Items.Count == 0)
                        return string.Empty;
                    if (Items.Count == 1)
                        return UIAssets.GetString("BookTermsStatus1");
                    return String.Format(UIAssets.GetString("BookTermsStatus2"), Items.Count);
                }
                else
                {
                    // A search with no hits uses the plural format with a count of 0.
                    if (Items.Count == 1)
                        return String.Format(UIAssets.GetString("BookTermsSearchStatus1"), SearchTerms.Content);
                    return String.Format(UIAssets.GetString("BookTermsSearchStatus2"), Items.Count, SearchTerms.Content);
                }
			}
		}
        #endregion Data

		public void ClearList()
		{
			fItems.Clear();
			// In show-all mode the full list is rebuilt at once, so it is not left empty.
			if ( fShowAllTerms )
				LoadList();
			OnPropertyChanged("Status");
		}

        public
        void LoadListIncremental()
        {
            if (fMgr != null)
            {
				// The first item is auto-selected only on the first batch outside show-all mode,
				// and only when no item matches the pending ID.
				bool bFirst = fItems.Count == 0 && fMgr.TermsCount > 0 && fShowAllTerms == false;

                // Starts at the current count, so each call appends only the terms added since the
                // last call; with 3 items and TermsCount 5, indices 3 and 4 are added.
                for ( uint i = (uint)fItems.Count; i < fMgr.TermsCount; ++i )
                {
                    TermItemViewModel item = new TermItemViewModel(fMgr, (int)i);
                    fItems.Add(item);

					// ignore current selection since loading and showing all elements
					if ( item.GetTermID() == fID )
					{
						bFirst = false;
						// In show-all mode a match only cancels the pending ID and selects
						// nothing.
						if ( !fShowAllTerms )
							CurrentItem = item;
						fID = -1;							// make sure id selection is cancelled
					}
                }

				if ( bFirst )
                    CurrentItem = fItems[0];

            }

            OnPropertyChanged("Status");
        }

        public void SetElementID( int inElementID)
        {
            // The ID is kept even when a match is selected here, so a later LoadList selects it
            // again; if nothing is loaded yet, a later load applies it.
            fID = inElementID;

			if ( fID >= 0 && fItems.Count > 0 )
			{
				foreach ( TermItemViewModel item in fItems )
				{
					if ( item.GetTermID() == fID )
					{
						CurrentItem = item;
						break;
					}
				}
			}
        }

        protected override void ApplySearchTerms()
        {
            // Set before LoadList so that the selection made during the rebuild sees it.
            fSearchApplied = true;
            LoadList();
            OnPropertyChanged("Status");
        }

        private
        void LoadList()
        {
            fItems.Clear();
            // Cleared directly rather than through the setter, so the old item is not deselected
            // and ShowTerm is not raised.
            fCurrentItem = null;

            if (fMgr != null)
            {
                // Show-all mode runs the search even when the text is empty.
                if ( string.IsNullOrEmpty(SearchTerms.Content) == false || fShowAllTerms )
                    fMgr.SearchTermsAndDefinitions(SearchTerms.Content);

				for ( uint i = 0; i < fMgr.TermsCount; ++i )
                {
                    TermItemViewModel item = new TermItemViewModel(fMgr, (int)i);
                    fItems.Add(item);
					if ( item.GetTermID() == fID )
					{
						fID = -1;
                        CurrentItem = item;
					}
                }

                //No item was selected, just select the first term
                if (fCurrentItem == null && fItems.Count > 0)
                {
                    fItems[0].IsSelected = true;
                    CurrentItem = fItems[0];
                }
            }

            OnPropertyChanged("Status");
        }

		#region Fields
        private ObservableCollection<TermItemViewModel>	fItems;
        private MTermsManager			fMgr;
        private TermItemViewModel		fCurrentItem;
        private int						fID;
        private bool                    fShowAllTerms;
        private bool                    fSearchApplied = false;
        private string					fISBN;
		#endregion Fields
    }
}
