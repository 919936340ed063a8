/*
 * Backs a preferences page for collection visibility and two history limits: it builds three
 * option lists on first read, Load copies stored preference values into them, and Save writes them
 * back. Each non-separator item from the browse model's hidable source items becomes a checkable
 * option whose value is its preference key. Download history and recently viewed each offer fixed
 * numeric choices, and one of each can be selected. Load and Save read and write through the
 * inherited fPrefs. Save tells PreferencesObserver about visibility only when at least one stored
 * value actually changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    public class CollectionPreferencesViewModel : PreferencePageViewModel
    {
        /// <summary>
        /// The option lists are not built here; each one is created the first time its property is
        /// read.
        /// </summary>
        public CollectionPreferencesViewModel() : base()
        {
            Image = ImageResource.Instance.Bookshelf32;
            Label = UIAssets.GetString("Collections");
        }

        /// <summary>
        /// Built on first read, so Load, which enumerates this property, always sees a filled list.
        /// Nothing resets fCollections, so the list stays the same for the life of this view model.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<string>> Collections
        {
            get
            {
                if (fCollections == null)
                {
                    CreateCollectionItems();
                }
                return fCollections;
            }
        }

        /// <summary>
        /// Null is ignored, so a choice can be set but never cleared. DownloadHistoryText is
        /// derived from this choice, so both change notifications are raised together.
        /// </summary>
        public OptionViewModel<int> DownloadHistoryChoice
        {
            get
            {
                return fDownloadHistoryChoice;
            }
            set
            {
                if ((value != null) && (value != fDownloadHistoryChoice))
                {
                    fDownloadHistoryChoice = value;
                    NotifyPropertyChanged(sfDownloadHistoryChoiceChangedEventArgs);
                    NotifyPropertyChanged(sfDownloadHistoryTextChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Stays empty until Load selects an option matching the stored day count.
        /// </summary>
        public string DownloadHistoryText
        {
            get
            {
                if (fDownloadHistoryChoice == null)
                {
                    return string.Empty;
                }
                
                return fDownloadHistoryChoice.DisplayName;
            }
        }


        /// <summary>
        /// Four fixed choices of 1, 7, 14 and 30 days, created once on first read.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<int>> DownloadHistoryOptions
        {
            get
            {
                if (fDownloadHistoryOptions == null)
                {
                    CreateDownloadHistoryItems();
                }
                return fDownloadHistoryOptions;
            }


            
        }

        /// <summary>
        /// Follows the same rules as DownloadHistoryChoice: null is ignored and RecentlyViewedText
        /// is notified alongside.
        /// </summary>
        public OptionViewModel<int> RecentlyViewedChoice
        {
            get
            {
                return fRecentlyViewedChoice;
            }
            set
            {
                if ((value != null) && (value != fRecentlyViewedChoice))
                {
                    fRecentlyViewedChoice = value;
                    NotifyPropertyChanged(sfRecentlyViewedChoiceChangedEventArgs);
                    NotifyPropertyChanged(sfRecentlyViewedTextChangedEventArgs);
                }
            }
        }

        public string RecentlyViewedText
        {
            get
            {
                if (fRecentlyViewedChoice == null)
                {
                    return string.Empty;
                }

                return fRecentlyViewedChoice.DisplayName;
            }
        }


        /// <summary>
        /// Six fixed choices from 5 to 100 items, created once on first read.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<int>> RecentlyViewedOptions
        {
            get
            {
                if (fRecentlyViewedOptions == null)
                {
                    CreateRecentlyViewedItems();
                }
                return fRecentlyViewedOptions;
            }
        }

        /// <summary>
        /// Each non-separator item yields one option. Its display name is the item title, its icon
        /// is the small icon for the item's type, and its value is the preference key
        /// "collection_visibility." plus the title. A title of Fiction gives the key
        /// collection_visibility.Fiction, and items with the same title share one key.
        /// </summary>
        private void CreateCollectionItems()
        {
            List<OptionViewModel<string>> tempList = new List<OptionViewModel<string>>();
            MNavTreeItem list = MBookshelfBrowse.Instance.HidableSourceItems();
            foreach (MNavTreeItem item in list.Items)
            {
                if (!item.IsSeparator)
                {
                    string pref = "collection_visibility." + item.Title;
                    System.Windows.Media.ImageSource reference;
                    reference = ImageResource.Instance.GetImage(item.IconType, IconSize.SMALL);
                    tempList.Add(new OptionViewModel<string>(item.Title, reference, pref));
                }

            }

            fCollections = new ReadOnlyCollection<OptionViewModel<string>>(tempList);
        }

        /// <summary>
        /// The integer values are day counts that Load matches exactly against
        /// DownloadHistoryMaxDays, so a stored count such as 3 selects nothing.
        /// </summary>
        private void CreateDownloadHistoryItems()
        {
            List<OptionViewModel<int>> tempList = new List<OptionViewModel<int>>();
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("OneDay"), 1));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("OneWeek"), 7));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("TwoWeeks"), 14));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("OneMonth"), 30));
            fDownloadHistoryOptions = new ReadOnlyCollection<OptionViewModel<int>>(tempList);
        }

        /// <summary>
        /// The values are item counts that Load matches exactly against MaxRecentlyViewed.
        /// </summary>
        private void CreateRecentlyViewedItems()
        {
            List<OptionViewModel<int>> tempList = new List<OptionViewModel<int>>();
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("Items5"), 5));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("Items10"), 10));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("Items15"), 15));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("Items25"), 25));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("Items50"), 50));
            tempList.Add(new OptionViewModel<int>(UIAssets.GetString("Items100"), 100));
            fRecentlyViewedOptions = new ReadOnlyCollection<OptionViewModel<int>>(tempList);
        }


        /// <summary>
        /// Calls the base first, then pushes stored values into the options. Reading the lazily
        /// built properties here guarantees the lists exist before they are enumerated.
        /// </summary>
        protected override void Load()
        {
            base.Load();
            foreach (OptionViewModel<string> collection in Collections)
            {
                // A missing key reads as 1, so a collection with no stored value shows as checked.
                if (fPrefs.GetIntValue(collection.GetValue(), 1) == 1)
                {
                    collection.IsSelected = true;
                }
                else
                {
                    collection.IsSelected = false;
                }
            }

            // The options have distinct values, so at most one matches. If none matches, the
            // choice keeps its previous value, which is null on the first load.
            int days = fPrefs.DownloadHistoryMaxDays;
            foreach (OptionViewModel<int> option in DownloadHistoryOptions)
            {
                if (option.GetValue() == days)
                {
                    DownloadHistoryChoice = option;
                }
            }

            int recentMax =  fPrefs.MaxRecentlyViewed;
            foreach (OptionViewModel<int> option in RecentlyViewedOptions)
            {
                if (option.GetValue() == recentMax)
                {
                    RecentlyViewedChoice = option;
                }
            }

        }

        /// <summary>
        /// Writes checkbox states as 1 or 0, then the two chosen limits. The collection visibility
        /// notification fires at most once, after all keys are written.
        /// </summary>
        public override void Save()
        {
            base.Save();
            bool notifyCollectionVisibilityChanged = false;

            foreach (OptionViewModel<string> collection in Collections)
            {
                if (collection.IsSelected)
                {
                    // The |= keeps the flag true once any key has changed, while every remaining
                    // key is still written.
                    notifyCollectionVisibilityChanged |= SetCollectionsPref(collection.GetValue(), 1);
                    
                }
                else
                {
                    notifyCollectionVisibilityChanged |= SetCollectionsPref(collection.GetValue(), 0);
                }
            }

            if (notifyCollectionVisibilityChanged)
            {
                PreferencesObserver.Instance.NotifyCollectionVisibilityChanged();
            }

            // If Load found no matching option the choice is still null and the stored value is kept.
            if (DownloadHistoryChoice != null)
            {
                fPrefs.DownloadHistoryMaxDays = DownloadHistoryChoice.GetValue();
            }
            if (RecentlyViewedChoice != null)
            {
                fPrefs.MaxRecentlyViewed = RecentlyViewedChoice.GetValue();
            }
        }

        /// <summary>
        /// Writes only when the stored value, read with the same default of 1, differs from val,
        /// and reports whether it wrote. For example, an unchecked collection with no stored key
        /// reads 1, which differs from 0, so 0 is stored and true is returned. Saving again reads 0
        /// and returns false.
        /// </summary>
        private bool SetCollectionsPref(string key, int val)
        {
            bool changed = false;
            if (fPrefs.GetIntValue(key, 1) != val)
            {
                fPrefs.SetValue(key, val);
                changed = true;
            }
            return changed;
        }

        private ReadOnlyCollection<OptionViewModel<string>> fCollections;
        private ReadOnlyCollection<OptionViewModel<int>> fDownloadHistoryOptions;
        private OptionViewModel<int> fDownloadHistoryChoice;
        private ReadOnlyCollection<OptionViewModel<int>> fRecentlyViewedOptions;
        private OptionViewModel<int> fRecentlyViewedChoice;

        #region Hookable Properties
        /// <summary>
        /// Each args object is created once per type and reused for every notification of that
        /// property.
        /// </summary>
        static readonly PropertyChangedEventArgs sfDownloadHistoryChoiceChangedEventArgs
            = ObservableHelper.CreateArgs<CollectionPreferencesViewModel>(x => x.DownloadHistoryChoice);
        static readonly PropertyChangedEventArgs sfDownloadHistoryTextChangedEventArgs
            = ObservableHelper.CreateArgs<CollectionPreferencesViewModel>(x => x.DownloadHistoryText);

        static readonly PropertyChangedEventArgs sfRecentlyViewedChoiceChangedEventArgs
            = ObservableHelper.CreateArgs<CollectionPreferencesViewModel>(x => x.RecentlyViewedChoice);
        static readonly PropertyChangedEventArgs sfRecentlyViewedTextChangedEventArgs
            = ObservableHelper.CreateArgs<CollectionPreferencesViewModel>(x => x.RecentlyViewedText);
        #endregion
    }
}
