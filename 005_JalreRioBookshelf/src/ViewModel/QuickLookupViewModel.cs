/*
 * Drives a quick lookup view over an MQuickLookup held in fQL, whose reference list and search
 * result events it subscribes to in the constructor. Assigning SearchTerms starts a search: the
 * view model marks itself busy, clears the terms list, runs the search and records the text in
 * recent dictionary searches. Results then stream into TermsListVM through OnSearchResultsChanged
 * until the event reports it is done. The References list offers an all references entry plus one
 * entry per reference, and choosing one makes it the lookup that fQL uses and TermsListVM shows.
 * OnViewClosed unsubscribes and disposes fQL, after which members that need it return null or
 * empty values or skip the lookup work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    public class QuickLookupViewModel : ViewModelBase
    {
        public MSearchResults SearchResults { get; set; }

        #region Properties
        /// <summary>
        /// Set by SelectedReference using the localized context format. It notifies on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public string SearchLabel
        {
            get { return fSearchLabel; }
            set
            {
                fSearchLabel = value;
                NotifyPropertyChanged(sfSearchLabelChangedEventArgs);
            }
        }

        /// <summary>
        /// Reads and writes SearchTerms.Smart directly. Setting it only raises a change for
        /// SearchText and does not start a search; a search starts only when SearchTerms itself is
        /// assigned.
        /// </summary>
        public string SearchText
        {
            get
            {
                return SearchTerms.Smart;
            }
            set
            {
                SearchTerms.Smart = value;
                NotifyPropertyChanged(sfSearchTextChangedEventArgs);
            }
        }



        /// <summary>
        /// Created on first read, so SearchText never dereferences null. Assigning null stores a
        /// fresh MSearchTerms. Any assignment that differs from the current value notifies
        /// SearchTerms and SearchText, then runs ApplySearchTerms.
        /// </summary>
        public MSearchTerms SearchTerms
        {
            get
            {
                if (fSearchTerms == null)
                    fSearchTerms = new MSearchTerms();
                return fSearchTerms;
            }
            set
            {
                if (value == null)
                    value = new MSearchTerms();
                if (fSearchTerms != value)
                {
                    fSearchTerms = value;
                    NotifyPropertyChanged(sfSearchTermsChangedEventArgs);
                    NotifyPropertyChanged(sfSearchTextChangedEventArgs);
                    ApplySearchTerms();
                }
            }                   
        }

        /// <summary>
        /// A new list is built on every read from the recent dictionary searches. Changes therefore
        /// reach the view only when a SearchHistory change notification makes bindings read it
        /// again.
        /// </summary>
        public List<string> SearchHistory
        {
            get
            {
                List<string> history = new List<string>();
                var terms = MRecentSearches.Instance.DictionarySearchList;
                foreach (MRecentSearch term in terms)
                {
                    history.Add(term.fTerms);
                }
                return history;
            }
        }

        /// <summary>
        /// Set true when a search with non-empty text starts, and false when a result event reports
        /// done. It notifies only on a real change.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return fIsBusy;
            }
            private set
            {
                if (fIsBusy != value)
                {
                    fIsBusy = value;
                    NotifyPropertyChanged(sfIsBusyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The first read builds the list without raising References, because the value is being
        /// fetched at that moment. Building the list also selects a reference through
        /// SelectedReference.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<string>> References
        {
            get
            {
                if (fReferences == null)
                {
                    RefreshReferences(false);
                }
                return fReferences;
            }
        }

        /// <summary>
        /// Null and the current instance are ignored. A new choice updates SearchLabel and points
        /// fQL at either all references, marked by the value vbk:all_references, or the chosen
        /// reference URL. It then hands fQL's current lookup to TermsListVM so the list follows the
        /// selection.
        /// </summary>
        public OptionViewModel<string> SelectedReference
        {
            get
            {
                return fSelectedReference;
            }
            set
            {
                if ((value != null) && (value != fSelectedReference))
                {
                    fSelectedReference = value;
                    NotifyPropertyChanged(sfSelectedReferenceChangedEventArgs);
                    NotifyPropertyChanged(sfSelectedReferenceTextChangedEventArgs);

                    SearchLabel = string.Format(UIAssets.GetString("SearchCategoryContextText"), fSelectedReference.DisplayName);

                    if (fQL != null)
                    {
                        string url = fSelectedReference.GetValue();
                     
                        if (url.Equals("vbk:all_references"))
                        {
                            fQL.SetAllReferencesLookupCurrent();
                        }
                        else
                        {
                            fQL.SetCurrentLookupURL(url);
                        }
                        TermsListVM.TermsManager= fQL.GetCurrentLookup();
                    
                    }

                    // Raises IsBusy so bindings read it again after the lookup switch, although
                    // the flag itself is not changed here.
                    NotifyPropertyChanged(sfIsBusyChangedEventArgs);

                                  
                }
            }
        }

        public string SelectedReferenceText
        {
            get
            {
                if (fSelectedReference == null)
                {
                    return string.Empty;
                }
                return fSelectedReference.DisplayName;
            }
        }

        /// <summary>
        /// Created on first read and kept for the life of the view model.
        /// </summary>
        public TermsListViewModel TermsListVM
        {
            get
            {
                if  (fTermsListVM == null)
                {
                    fTermsListVM = new TermsListViewModel();
                }
                return fTermsListVM;
            }
        }
        #endregion

        public bool AlwaysOpenAsQuickReference
        {
            get
            {
                return fAlwaysOpenAsQuickReference;
            }
            set
            {
                if (fAlwaysOpenAsQuickReference != value)
                {
                    fAlwaysOpenAsQuickReference = value;
                    NotifyPropertyChanged(sfAlwaysOpenAsQuickReferenceChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Null is stored as an empty string, and an equal value returns early without notifying.
        /// The constructor sets the field to empty, so it starts non-null.
        /// </summary>
        public string SourceTitle
        {
            get
            {
                return fSourceTitle;
            }
            set
            {
                if (fSourceTitle.Equals(value))
                {
                    return;
                }
                if (value == null)
                {
                    fSourceTitle = string.Empty;
                }
                else
                {
                    fSourceTitle = value;
                }
          
                NotifyPropertyChanged(sfSourceTitleChangedEventArgs);
            }
        }

        /// <summary>
        /// Computed from fQL's current lookup on each read. It is empty after the view closes or
        /// when no lookup is current.
        /// </summary>
        public string SourceURL
        {
            get
            {
                if (fQL == null)
                {
                    return string.Empty;
                }
                MTermsManager manager = fQL.GetCurrentLookup();

                if (manager == null)
                {
                    return string.Empty;
                }

                return manager.URL;
                
            }
        }

        #region Commands
        /// <summary>
        /// Created once on first read; executing it ignores the command parameter.
        /// </summary>
        public ICommand ClearSearchHistoryCommand
        {
            get
            {
                return fClearSearchHistoryCommand ?? (fClearSearchHistoryCommand = new RelayCommand
                    (param => ClearSearchHistory()));
            }
        }
        #endregion

        private void ClearSearchHistory()
        {
            SearchHistory.Clear();
            // Removes the stored dictionary searches. The notification below makes bindings
            // rebuild SearchHistory from the store after the clear.
            MRecentSearches.Instance.ClearRecentlySearched("dictionary");

            NotifyPropertyChanged(sfSearchHistoryChangedEventArgs);
        }

        /// <summary>
        /// Subscribes to both fQL events here; OnViewClosed removes both handlers. The string
        /// fields start empty rather than null.
        /// </summary>
        public QuickLookupViewModel()
        {
            fQL = new MQuickLookup();
            fQL.ReferenceListChanged += OnReferenceListChanged;
            fQL.SearchResultsChanged += OnSearchResultsChanged;


            fSearchLabel = string.Empty;
            fSourceTitle = string.Empty;
            fSourceURL = string.Empty;
        }

        /// <summary>
        /// Runs for each batch of results. The terms list loads incrementally every time, and only
        /// the final event, marked IsDone, resets the element id to -1 and clears IsBusy.
        /// </summary>
        private void OnSearchResultsChanged(object sender, QuickLookupSearchEventArgs e)
        {
            TermsListVM.LoadListIncremental();
            if (e.IsDone)
            {
                TermsListVM.SetElementID(-1);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds with notify set to true so views bound to References pick up the new list.
        /// </summary>
        private void OnReferenceListChanged(object sender, EventArgs e)
        {
            RefreshReferences(true);
        }

        /// <summary>
        /// Returns null once the view has closed and fQL has been cleared; otherwise the call is
        /// delegated to fQL.
        /// </summary>
        public MLormeFen GetBook(string inBookURL)
        {
            if (fQL == null)
            {
                return null;
            }
            return fQL.GetBook(inBookURL);
        }

        public MXMLElement GetNoResultsPtr()
        {
            if (fQL == null)
                return null;
            return fQL.CreateNoResultsMessageXML();
        }

        /// <summary>
        /// Keeps the current selection across rebuilds by matching URLs. If the selected reference
        /// has URL X and the new list still contains X, the new X entry is selected. If X is gone,
        /// or nothing was selected, the selection falls back to the all references entry, which is
        /// always first.
        /// </summary>
        private void RefreshReferences(bool notify)
        {
            List<OptionViewModel<string>> tempList = new List<OptionViewModel<string>>();

            string selectedURL = "vbk:all_references";
            if (fSelectedReference != null)
            {
                selectedURL = fSelectedReference.GetValue();
            }

            OptionViewModel<string> allReferences = new OptionViewModel<string>(UIAssets.GetString("AllReferences"), ImageResource.Instance.GetImage(NavTreeIcon.SEARCH_CATEGORY_ALL,
                IconSize.SMALL), "vbk:all_references");
            tempList.Add(allReferences);

            OptionViewModel<string> selectedItem = allReferences;
            if (fQL != null)
            {
                var references = fQL.ReferenceList;


                System.Windows.Media.ImageSource reference;

                // Entries whose Kind is "dictionary" get the dictionary icon, and every other kind
                // gets the general reference icon.
                foreach (MReferenceInfo reference_info in references)
                {
                    if (reference_info.Kind.Equals("dictionary"))
                    {
                        reference = ImageResource.Instance.GetImage(NavTreeIcon.SEARCH_CATEGORY_DICTIONARY, IconSize.SMALL);
                    }
                    else
                    {
                        reference = ImageResource.Instance.GetImage(NavTreeIcon.SEARCH_CATEGORY_REFERENCE, IconSize.SMALL);
                    }
           
                    allReferences = new OptionViewModel<string>(reference_info.Title, reference, reference_info.URI);
                    tempList.Add(allReferences);
                    if (selectedURL.Equals(reference_info.URI))
                    {
                        selectedItem = allReferences;
                    }
                }
            }

            fReferences = new ReadOnlyCollection<OptionViewModel<string>>(tempList);
            // Goes through the setter so SearchLabel, fQL's current lookup and TermsListVM all
            // follow the selection.
            SelectedReference = selectedItem;

            if (notify)
            {
                NotifyPropertyChanged(sfReferencesChangedEventArgs);
            }
        }

        /// <summary>
        /// Does nothing after the view has closed. The list is cleared before Search so earlier
        /// terms are not mixed with incoming results, and the text is then recorded in recent
        /// dictionary searches with SearchHistory notified.
        /// </summary>
        private void ApplySearchTerms()
        {
            if (fQL != null)
            {
                IsBusy = !string.IsNullOrEmpty(SearchTerms.Smart);
                TermsListVM.ClearList();

                fQL.Search(fSearchTerms.Smart);
                MRecentSearches.Instance.AddRecentlySearched(fSearchTerms.Smart, "dictionary");
                NotifyPropertyChanged(sfSearchHistoryChangedEventArgs);
            }
            
        }

        /// <summary>
        /// Detaches both handlers before Dispose so neither handler runs on this view model
        /// afterwards. It then clears fQL so the null checks elsewhere skip the lookup work.
        /// </summary>
        protected override void OnViewClosed()
       {
            if (fQL != null)
            {
                fQL.ReferenceListChanged -= OnReferenceListChanged;
                fQL.SearchResultsChanged -= OnSearchResultsChanged;
                fQL.Dispose();
                fQL = null;
            }
        }

        /// <summary>
        /// Null after OnViewClosed; each member that uses it checks for that first.
        /// </summary>
        MQuickLookup fQL;

        private ReadOnlyCollection<OptionViewModel<string>> fReferences;
        private OptionViewModel<string> fSelectedReference;
        private string fSearchLabel;
        private bool fIsBusy;
        private MSearchTerms fSearchTerms;
        private TermsListViewModel fTermsListVM;
        private RelayCommand fClearSearchHistoryCommand;
        private string fSourceTitle;
        private string fSourceURL;
        private bool fAlwaysOpenAsQuickReference;

        #region Hookable Properties
        /// <summary>
        /// Each args object is created once per type and reused for every notification of its
        /// property.
        /// </summary>
        static readonly PropertyChangedEventArgs sfSearchLabelChangedEventArgs
             = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SearchLabel);

        static readonly PropertyChangedEventArgs sfSearchTextChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SearchText);

        static readonly PropertyChangedEventArgs sfSearchTermsChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SearchTerms);
            
        static readonly PropertyChangedEventArgs sfSearchHistoryChangedEventArgs
         = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SearchHistory);               

        static readonly PropertyChangedEventArgs sfIsBusyChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.IsBusy);

        static readonly PropertyChangedEventArgs sfReferencesChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.References);

        static readonly PropertyChangedEventArgs sfSelectedReferenceChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SelectedReference);
        static readonly PropertyChangedEventArgs sfSelectedReferenceTextChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SelectedReferenceText);

        static readonly PropertyChangedEventArgs sfAlwaysOpenAsQuickReferenceChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.AlwaysOpenAsQuickReference);

        static readonly PropertyChangedEventArgs sfSourceTitleChangedEventArgs
            = ObservableHelper.CreateArgs<QuickLookupViewModel>(x => x.SourceTitle);
        #endregion
    }
}
