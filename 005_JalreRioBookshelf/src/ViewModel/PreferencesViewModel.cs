/*
 * Drives the preferences dialog. A fixed list of seven preference pages is built on first access,
 * PageIndex selects among them and CurrentPage returns the selected one. Saving asks each page to
 * save and calls Save on the shared MViewerPrefs instance, and closing the view executes each
 * page's CloseCommand. CurrentPage returns null until Categories has been read once, since the
 * list is built lazily.
 */
using System.Collections.Generic;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;
using System.Linq.Expressions;
using System.ComponentModel;

namespace JalreRio.Bookshelf.ViewModel
{
    public class PreferencesViewModel : ViewModelBase
    {
        private MViewerPrefs fPrefs;
        private List<PreferencePageViewModel> fCategories;
        int fPageIndex;
        RelayCommand fSaveCommand;

        /// <summary>
        /// Event args are created once and shared by every instance instead of being built on each
        /// notification.
        /// </summary>
        static PropertyChangedEventArgs sfCurrentPageChangedEventArgs = ObservableHelper.CreateArgs<PreferencesViewModel>(x => x.CurrentPage);
        static PropertyChangedEventArgs sfPageIndexChangedEventArgs = ObservableHelper.CreateArgs<PreferencesViewModel>(x => x.PageIndex);

        /// <summary>
        /// Holds the shared MViewerPrefs instance and starts on the first page.
        /// </summary>
        public PreferencesViewModel() 
        {
            fPrefs = MViewerPrefs.Instance;
            fPageIndex = 0;
        }

        public List<PreferencePageViewModel> Categories 
        {
            get
            {
                if (fCategories == null)
                {
                    fCategories = new List<PreferencePageViewModel>();
                    fCategories.Add(new GeneralPreferencesViewModel());
                    fCategories.Add(new ColorPreferencesViewModel());
                    fCategories.Add(new CollectionPreferencesViewModel());
                    fCategories.Add(new ReferencePreferencesViewModel());
                    fCategories.Add(new SyncingPreferencesViewModel());
                    fCategories.Add(new FriendsPreferencesViewModel());
                    fCategories.Add(new LanguagePreferencesViewModel());
                }
                return fCategories;
            }
        }

        public PreferencePageViewModel CurrentPage 
        {
            get
            {
                if (fCategories != null)
                {
                    return fCategories[fPageIndex];
                }
                return null;
            }
        }

        public int PageIndex 
        {
            set
            {
                if (value != fPageIndex)
                {
                    fPageIndex = value;
                    NotifyPropertyChanged(sfPageIndexChangedEventArgs);
                    // CurrentPage is derived from the index, so both notifications are raised;
                    // setting the same index raises neither.
                    NotifyPropertyChanged(sfCurrentPageChangedEventArgs);
                }
            }
            get
            {
                return fPageIndex;
            }
        }

        public ICommand SaveCommand
        {
            get 
            {
                if (fSaveCommand == null)
                {
                    fSaveCommand = new RelayCommand(delegate(object param) { Save(); });
                }

                return fSaveCommand;            
            }
        }

        private void Save()
        {
            // Each page saves its own values before MViewerPrefs.Save is called, once per page.
            foreach (PreferencePageViewModel vm in fCategories)
            {
                vm.Save();
                fPrefs.Save();
            }
        }

        public void SetToFriendsPage()
        {
            // Index 5 is the sixth entry added in Categories, FriendsPreferencesViewModel.
            PageIndex = 5;
        }

        protected override void OnViewClosed()
        {
            foreach (PreferencePageViewModel vm in fCategories)
            {
                vm.CloseCommand.Execute(null);
            }
        }
    }
}
