/*
 * Presents one opened book to a WPF view. The book is either an MLormeFen or an MVBKPictureBook,
 * chosen by the constructor, and the title, URL, icon and ISBN are derived from whichever one is
 * set. Reading BookData builds the navigation child view models (table of contents, terms,
 * figures, notes) on first use, and their Status changes are relayed upward so the footer can bind
 * to Status. View-mode flags are switched by RelayCommands that clear the other flags of the same
 * book type, set the chosen one and raise ViewChanged. Search text, recent-search history and
 * autocomplete suggestions fed by an MAutocompleteJob also live here, and OnViewClosed closes the
 * child lists and detaches from the job.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    /// <summary>
    /// Exactly one of fLormeFen and fPictureBook is assigned, by the matching public constructor,
    /// and neither has a setter. So IsLormeFen and IsPictureBook cannot both be true, and every
    /// branch below that tests IsLormeFen first relies on that.
    /// </summary>
    public class BookViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised by the six view-mode commands after their flags have been updated, and only when
        /// the command's book-type guard passed. Subscribers can therefore read the Is...View
        /// properties and find the new mode already in place.
        /// </summary>
        public event EventHandler ViewChanged;


        #region to be moved out into base class
        private List<string> fRegions;
        /// <summary>
        /// Created on first read with two names, "Navigation" then "Main". Later reads return the
        /// same list instance, so anything a caller adds or removes stays visible to every other
        /// reader.
        /// </summary>
        public List<string> Regions
        {
            get
            {
                if (fRegions == null)
                {
                    fRegions = new List<string>();
                    fRegions.Add("Navigation");
                    fRegions.Add("Main");
                }
                return fRegions;
            }
        }

        private MLormeFen fLormeFen;
        public MLormeFen LormeFen
        {
            get { return fLormeFen; }
        }

        private MVBKPictureBook fPictureBook;
        public MVBKPictureBook PictureBook
        {
            get { return fPictureBook; }
        }
        /// <summary>
        /// True only when the MLormeFen constructor ran. Many getters below use this test to choose
        /// between the two book sources.
        /// </summary>
        public bool IsLormeFen
        {
            get { return (fLormeFen != null); }
        }
        public bool IsPictureBook
        {
            get { return (fPictureBook != null); }
        }


        private SectionInfo fSectionInfo;
        /// <summary>
        /// The getter builds a default SectionInfo on first read, so callers never get null from it
        /// unless null was assigned. The setter stores a different instance but raises no change
        /// notification, so bindings to it do not refresh on their own.
        /// </summary>
        public SectionInfo SectionInfo
        {
            get
            {
                if (fSectionInfo == null)
                {
                    fSectionInfo = new SectionInfo();
                }

                return fSectionInfo;
            }
            set
            {
                if (fSectionInfo != value)
                {
                    fSectionInfo = value;
                }
            }
        }
        #endregion

        #region some simple strings

        /// <summary>
        /// Returns the ISBN of whichever book is held, or an empty string when neither is held.
        /// NotesListVM receives this value once, when it is first built.
        /// </summary>
        public string ISBN
        {
            get
            {
                if (IsLormeFen)
                {
                    return LormeFen.ISBN;
                }
                else if (IsPictureBook)
                {
                    return PictureBook.ISBN;
                }

                return System.String.Empty;
            }
        }

        /// <summary>
        /// Wraps the current book's URL in a new MVBKFileInfo on every read and asks that object
        /// for the answer. Nothing is cached, and the result is false when no book is held.
        /// </summary>
        public bool IsDictionary
        {
            get
            {
                if (IsLormeFen)
                {
                    var fileInfo = new MVBKFileInfo(LormeFen.URL);
                    return fileInfo.IsDictionary();
                }
                else if (IsPictureBook)
                {
                    var fileInfo = new MVBKFileInfo(PictureBook.URL);
                    return fileInfo.IsDictionary();
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion
        
        #region UI
        /// <summary>
        /// Each PropertyChangedEventArgs is built once per type from a lambda and reused for every
        /// notification, instead of allocating new args on each change. All of these are static
        /// readonly fields, so they are initialized in textual order before any instance exists.
        /// That is why ShowNavigation can use sfNavigationTextChangedEventArgs even though it is
        /// declared further down.
        /// </summary>
        private static readonly PropertyChangedEventArgs sfShowNavigationChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.ShowNavigation);

        private bool fShowNavigation;
        /// <summary>
        /// Also raises a notification for NavigationText, because that label is computed from this
        /// flag and would otherwise go stale in the UI.
        /// </summary>
        public bool ShowNavigation
        {
            get
            {
                return fShowNavigation;
            }
            set
            {
                if (fShowNavigation != value)
                {
                    fShowNavigation = value;

                    NotifyPropertyChanged(sfShowNavigationChangedEventArgs);
                    NotifyPropertyChanged(sfNavigationTextChangedEventArgs);
                }
            }
        }


        private static readonly PropertyChangedEventArgs sfShowToolbarChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.ShowToolbar);

        private bool fShowToolbar;
        /// <summary>
        /// Notifies only on a real change. The protected constructor sets it to true at start-up.
        /// </summary>
        public bool ShowToolbar
        {
            get
            {
                return fShowToolbar;
            }
            set
            {
                if (fShowToolbar != value)
                {
                    fShowToolbar = value;

                    NotifyPropertyChanged(sfShowToolbarChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Picks the resource string for the opposite of the current state. While the navigation
        /// pane is shown, it returns the "HideNavigation" text so that a menu item or button offers
        /// to hide it.
        /// </summary>
        public string NavigationText
        {
            get
            {
                if (ShowNavigation)
                {
                    return UIAssets.GetString("HideNavigation");
                }
                else
                {
                    return UIAssets.GetString("ShowNavigation");
                }
            }
        }
        private static readonly PropertyChangedEventArgs sfNavigationTextChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.NavigationText);

        /// <summary>
        /// Appends the brand name after a dash. A held book titled "Atlas" with brand name "Reader"
        /// gives "Atlas - Reader". With no book held, it gives just the brand name.
        /// </summary>
        public string Title
        {
            get
            {
                if (IsLormeFen)
                {
                    return fLormeFen.Title + " - " + Brand.Instance.BrandName;
                }
                else if (IsPictureBook)
                {
                    return fPictureBook.Title + " - " + Brand.Instance.BrandName;
                }

                return Brand.Instance.BrandName;
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when neither book is held. Icon, LoadContextItems and
        /// the constructors all read the URL from here or from the book directly.
        /// </summary>
        public string URL
        {
            get
            {
                String url = null;
                if (IsLormeFen)
                {
                    url = LormeFen.URL;
                }
                else if (IsPictureBook)
                {
                    url = PictureBook.URL;
                }

                return url;
            }
        }

        /// <summary>
        /// Asks the asset manager for the kind of the current URL, then asks the image resources
        /// for the small icon of that kind. The value is recomputed on every read.
        /// </summary>
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                return ImageResource.Instance.GetIconForKind(MAssetManager.Instance.GetKind(this.URL), IconSize.SMALL);
            }
        }



        /// <summary>
        /// The text is stored in SearchTerms.Smart rather than in a field of its own, so SearchText
        /// and SearchTerms always agree. The setter notifies even when the value is unchanged.
        /// </summary>
        public string SearchText
        {
            get
            {
                return this.SearchTerms.Smart;
            }
            set
            {
                this.SearchTerms.Smart = value;
                NotifyPropertyChanged(sfSearchTextChangedEventArgs);
            }
        }
        private static readonly PropertyChangedEventArgs sfSearchTextChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.SearchText);

        private MSearchTerms fTerms;
        /// <summary>
        /// The getter lazily creates one MSearchTerms instance. The setter never replaces that
        /// instance: it copies the incoming Smart text into it, or sets it to an empty string when
        /// given null. Because of this, references obtained earlier keep seeing updates. Both
        /// SearchTerms and SearchText are then notified, because SearchText reads the same Smart
        /// value.
        /// </summary>
        public MSearchTerms SearchTerms
        {
            get
            {
                if (fTerms == null)
                {
                    fTerms = new MSearchTerms();
                }

                return fTerms;
            }
            set
            {

                if (value == null)
                {
                    this.SearchTerms.Smart = String.Empty;
                }
                else
                {
                    this.SearchTerms.Smart = value.Smart;
                }

                NotifyPropertyChanged(sfSearchTermsChangedEventArgs);
                NotifyPropertyChanged(sfSearchTextChangedEventArgs);
            }
        }
        private static readonly PropertyChangedEventArgs sfSearchTermsChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.SearchTerms);

        public MSearchResults SearchResults { get; set; }


        /// <summary>
        /// Builds a new list on every read from the terms of the shared recent book searches.
        /// Raising the SearchHistory notification, as RefreshHistory and ClearSearchHistory do, is
        /// therefore enough to make a binding re-read the current store.
        /// </summary>
        public List<string> SearchHistory
        {
            get
            {
                List<string> list = new List<string>();
                ArrayList recents = MRecentSearches.Instance.BookSearchList;
                foreach (MRecentSearch item in recents)
                {
                    list.Add(item.fTerms);
                }

                return list;
            }
        }

        /// <summary>
        /// Filled and emptied only by the autocomplete job's event handlers below. Bound views see
        /// each change through the collection's own change events rather than through a property
        /// notification.
        /// </summary>
        private ObservableCollection<string> fSearchSuggestions = new ObservableCollection<string>();
        public ObservableCollection<string> SearchSuggestions
        {
            get
            {
                return this.fSearchSuggestions;
            }
        }
        private static readonly PropertyChangedEventArgs sfSearchHistoryChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.SearchHistory);


        // lazy initializations
        private ObservableCollection<BookDataViewModel> fBookData;
        /// <summary>
        /// Built once, on the first read. For an MLormeFen book the order is table of contents,
        /// then terms only if there are terms, then figures only if there are figures, then notes.
        /// Any other case gets only the table of contents and notes. The first entry becomes the
        /// selection by writing the field directly, so no SelectedDataVM or Status notification is
        /// raised. Until BookData has been read, SelectedDataVM stays null and Status is empty.
        /// </summary>
        public ObservableCollection<BookDataViewModel> BookData
        {
            get
            {
                if (fBookData == null)
                {
                    fBookData = new ObservableCollection<BookDataViewModel>();
                    if (IsLormeFen)
                    {
                        fBookData.Add(TableOfContentsVM);
                        if (TermsListVM != null && TermsListVM.HasTerms)
                        {
                            fBookData.Add(TermsListVM);
                        }

                        if (FigureListVM != null && FigureListVM.HasFigures)
                        {
                            fBookData.Add(FigureListVM);
                        }

                        fBookData.Add(NotesListVM);
                    }
                    else
                    {
                        fBookData.Add(TableOfContentsVM);

                        fBookData.Add(NotesListVM);
                    }

                    if (fBookData.Count > 0)
                    {
                        // fBookData is already assigned by this point, so reading BookData here
                        // returns the list being built instead of starting the construction again.
                        fSelectedDataVM = this.BookData[0];
                    }
                    
                }
                return fBookData;
            }
        }

        private HighlighterListViewModel fHighlightersVM;
        public HighlighterListViewModel HighlightersVM
        {
            get
            {
                if (fHighlightersVM == null)
                {
                    fHighlightersVM = new HighlighterListViewModel();
                }
                return fHighlightersVM;
            }
        }

        // lazy initializations
        private DRMNotifyViewModel fDRMNotifyVM;
        /// <summary>
        /// Built once. For an MLormeFen book, printing and copying are enabled unless the matching
        /// DRM limit is exactly 0. For example, a PrintDRMLimit of 0 gives false and a limit of 5
        /// gives true. For a picture book, both flags keep whatever defaults DRMNotifyViewModel
        /// has.
        /// </summary>
        public DRMNotifyViewModel DRMNotifyVM
        {
            get
            {
                if (fDRMNotifyVM == null)
                {
                    fDRMNotifyVM = new DRMNotifyViewModel();

                    if (IsLormeFen)
                    {
                        fDRMNotifyVM.PrintEnabled = (LormeFen.PrintDRMLimit == 0) ? false : true;
                        fDRMNotifyVM.CopyEnabled = (LormeFen.CopyDRMLimit == 0) ? false : true;
                    }
                }

                return fDRMNotifyVM;
            }
        }

        
        private static readonly PropertyChangedEventArgs sfSelectedDataVMChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.SelectedDataVM);

        private BookDataViewModel fSelectedDataVM;
        /// <summary>
        /// Null and the current value are both ignored, so the selection cannot be cleared through
        /// this setter. A real change also notifies Status, because Status is read from the
        /// selected child.
        /// </summary>
        public BookDataViewModel SelectedDataVM
        {
            get
            {
                return fSelectedDataVM;
            }
            set
            {
                if ((value != null) && (fSelectedDataVM != value))
                {
                    fSelectedDataVM = value;

                    NotifyPropertyChanged( sfSelectedDataVMChangedEventArgs );

                    // also notify the changes that would affect the status text at the bottom of the window
                    NotifyPropertyChanged(sfStatusChangedEventArgs);
                }
            }
        }


        // lazy instantiations
        private TableOfContentsViewModel fTableOfContentsVM;
        /// <summary>
        /// Builds the contents view model for whichever book type is held and subscribes to it. Its
        /// Status changes then reach OnBookDataPropertyChanged, and the other three lazy child
        /// properties follow the same pattern. Subscribing inside the null check means the handler
        /// is attached only once per child.
        /// </summary>
        public TableOfContentsViewModel TableOfContentsVM
        {
            get
            {
                if (fTableOfContentsVM == null)
                {
                    if (IsLormeFen)
                    {
                        fTableOfContentsVM = new LormeFenTOCViewModel(LormeFen);
                    }
                    else
                    {
                        fTableOfContentsVM = new PictureBookTOCViewModel(PictureBook);
                    }

                    fTableOfContentsVM.PropertyChanged += OnBookDataPropertyChanged;
                }

                return fTableOfContentsVM;
            }
        }

        // lazy instantiations
        private NotesListViewModel fNotesListVM;
        /// <summary>
        /// Notes are keyed by the book's ISBN as it is when this is first read, not by the book
        /// object itself.
        /// </summary>
        public NotesListViewModel NotesListVM
        {
            get
            {
                if (fNotesListVM == null)
                {
                    fNotesListVM = new NotesListViewModel(this.ISBN);
                    fNotesListVM.PropertyChanged += OnBookDataPropertyChanged;
                }

                return fNotesListVM;
            }
        }

        // lazy instantiations
        private TermsListViewModel fTermsListVM;
        /// <summary>
        /// TermsListViewModel has one constructor for each book type, and the overload is chosen
        /// here by IsLormeFen. BookData adds this list only when HasTerms is true.
        /// </summary>
        public TermsListViewModel TermsListVM
        {
            get
            {
                if (fTermsListVM == null)
                {
                    if (IsLormeFen)
                    {
                        fTermsListVM = new TermsListViewModel(LormeFen);
                    }
                    else
                    {
                        fTermsListVM = new TermsListViewModel(PictureBook);
                    }

                    fTermsListVM.PropertyChanged += OnBookDataPropertyChanged;
                }

                return fTermsListVM;
            }
        }

        // lazy instantiations
        private FigureListViewModel fFigureListVM;
        /// <summary>
        /// Same pattern as TermsListVM. BookData adds this list only when HasFigures is true.
        /// </summary>
        public FigureListViewModel FigureListVM
        {
            get
            {
                if (fFigureListVM == null)
                {
                    if (IsLormeFen)
                    {
                        fFigureListVM = new FigureListViewModel(LormeFen);
                    }
                    else
                    {
                        fFigureListVM = new FigureListViewModel(PictureBook);
                    }

                    fFigureListVM.PropertyChanged += OnBookDataPropertyChanged;
                }

                return fFigureListVM;
            }
        }


        private static readonly PropertyChangedEventArgs sfStatusChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.Status);

        // bind to footer area in BookView
        public string Status
        {
            // Returns the selected child's Status, or an empty string when nothing is selected
            // yet. It is refreshed when the selection changes and when any subscribed child
            // reports a Status change.
            get
            {
                if (SelectedDataVM == null)
                {
                    return String.Empty;
                }

                return SelectedDataVM.Status;
            }
        }
        private static readonly PropertyChangedEventArgs sfViewIconChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.ViewIcon);

        // bind to ViewMenu icon
        public System.Windows.Media.ImageSource ViewIcon
        {
            // Checks the flags in a fixed order, and the first one that is true decides the icon.
            // Browser and single-page share one icon, reading and facing-pages share another, and
            // when no flag is set the browser icon is used. For example, with IsBrowserView false
            // and IsColumnView true, the column icon is returned.
            get
            {
                if (IsBrowserView || IsSinglePageView)
                {
                    return ImageResource.Instance.BrowserViewMenu32;
                }
                else if (IsColumnView)
                {
                    return ImageResource.Instance.ColumnViewMenu32;
                }
                else if (IsContinuousView)
                {
                    return ImageResource.Instance.ContinuousViewMenu32;
                }
                else if (IsReadingView || IsFacingPagesView)
                {
                    return ImageResource.Instance.ReadingViewMenu32;
                }
                else
                {
                    return ImageResource.Instance.BrowserViewMenu32;
                }
            }
        }

        private static readonly PropertyChangedEventArgs sfIsBrowserViewChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.IsBrowserView);

        private bool fIsBrowserView;
        /// <summary>
        /// Raises the ViewIcon notification only when the flag becomes true. The view commands
        /// clear the other flags first and set the chosen flag last, so the icon is re-read once,
        /// after the new mode is already set.
        /// </summary>
        public bool IsBrowserView
        {
            get
            {
                return fIsBrowserView;
            }
            set
            {
                if (fIsBrowserView != value)
                {
                    fIsBrowserView = value;

                    NotifyPropertyChanged(sfIsBrowserViewChangedEventArgs);

                    if (value)
                    {
                        NotifyPropertyChanged(sfViewIconChangedEventArgs);
                    }
                }
            }
        }

        private static readonly PropertyChangedEventArgs sfIsColumnViewChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.IsColumnView);

        private bool fIsColumnView;
        /// <summary>
        /// Same notify-on-true pattern as IsBrowserView. Setting it to false alone does not refresh
        /// ViewIcon.
        /// </summary>
        public bool IsColumnView
        {
            get
            {
                return fIsColumnView;
            }
            set
            {
                if (fIsColumnView != value)
                {
                    fIsColumnView = value;

                    NotifyPropertyChanged(sfIsColumnViewChangedEventArgs);

                    if (value)
                    {
                        NotifyPropertyChanged(sfViewIconChangedEventArgs);
                    }
                }
            }
        }


        private static readonly PropertyChangedEventArgs sfIsReadingViewChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.IsReadingView);

        private bool fIsReadingView;
        /// <summary>
        /// Same notify-on-true pattern. It shares the reading icon with IsFacingPagesView.
        /// </summary>
        public bool IsReadingView
        {
            get
            {
                return fIsReadingView;
            }
            set
            {
                if (fIsReadingView != value)
                {
                    fIsReadingView = value;

                    NotifyPropertyChanged(sfIsReadingViewChangedEventArgs);

                    if (value)
                    {
                        NotifyPropertyChanged(sfViewIconChangedEventArgs);
                    }
                }
            }
        }

        private static readonly PropertyChangedEventArgs sfIsContinuousViewChangedEventArgs
           = ObservableHelper.CreateArgs<BookViewModel>(x => x.IsContinuousView);

        private bool fIsContinuousView;
        /// <summary>
        /// Picture-book view flag. Only ContinuousViewExecute sets it to true, and the other two
        /// picture-book commands clear it.
        /// </summary>
        public bool IsContinuousView
        {
            get
            {
                return fIsContinuousView;
            }
            set
            {
                if (fIsContinuousView != value)
                {
                    fIsContinuousView = value;

                    NotifyPropertyChanged(sfIsContinuousViewChangedEventArgs);

                    if (value)
                    {
                        NotifyPropertyChanged(sfViewIconChangedEventArgs);
                    }
                }
            }
        }

        private static readonly PropertyChangedEventArgs sfIsFacingPagesViewChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.IsFacingPagesView);

        private bool fIsFacingPagesView;
        /// <summary>
        /// Picture-book view flag. It shares the reading icon, but ViewIcon checks it after the
        /// browser, column and continuous flags.
        /// </summary>
        public bool IsFacingPagesView
        {
            get
            {
                return fIsFacingPagesView;
            }
            set
            {
                if (fIsFacingPagesView != value)
                {
                    fIsFacingPagesView = value;

                    NotifyPropertyChanged(sfIsFacingPagesViewChangedEventArgs);

                    if (value)
                    {
                        NotifyPropertyChanged(sfViewIconChangedEventArgs);
                    }
                }
            }
        }

        private static readonly PropertyChangedEventArgs sfIsSinglePageViewChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.IsSinglePageView);

        private bool fIsSinglePageView;
        /// <summary>
        /// Picture-book view flag. It shares the browser icon and is checked first in ViewIcon
        /// together with IsBrowserView.
        /// </summary>
        public bool IsSinglePageView
        {
            get
            {
                return fIsSinglePageView;
            }
            set
            {
                if (fIsSinglePageView != value)
                {
                    fIsSinglePageView = value;

                    NotifyPropertyChanged(sfIsSinglePageViewChangedEventArgs);

                    if (value)
                    {
                        NotifyPropertyChanged(sfViewIconChangedEventArgs);
                    }
                }
            }
        }

        private static readonly PropertyChangedEventArgs sfContextItemsChangedEventArgs
            = ObservableHelper.CreateArgs<BookViewModel>(x => x.ContextItems);

        private ReadOnlyCollection<MenuItemViewModel> fContextItems;
        /// <summary>
        /// The menu is loaded from the book-rank data the first time it is read. LoadContextItems
        /// writes the field directly, so that first load raises no notification. The private setter
        /// notifies only when a different collection is assigned.
        /// </summary>
        public ReadOnlyCollection<MenuItemViewModel> ContextItems
        {
            get
            {
                if (fContextItems == null)
                {
                    this.LoadContextItems();
                }

                return this.fContextItems;
            }
            private set
            {
                if (this.fContextItems != value)
                {
                    this.fContextItems = value;

                    this.NotifyPropertyChanged(sfContextItemsChangedEventArgs);
                }
            }
        }
        #endregion

        #region Commands
        private RelayCommand fToggleNavigation;
        /// <summary>
        /// All commands here are created lazily and then cached, so a binding always receives the
        /// same ICommand instance.
        /// </summary>
        public System.Windows.Input.ICommand ToggleNavigation
        {
            get
            {
                if (fToggleNavigation == null)
                {
                    fToggleNavigation = (new RelayCommand(param => this.ToggleNavigationExecute()));
                }

                return fToggleNavigation;
            }
        }
        private void ToggleNavigationExecute()
        {
            // Goes through the property so that the ShowNavigation and NavigationText
            // notifications both fire.
            ShowNavigation = !ShowNavigation;
        }


        // View Menu Commands

        private RelayCommand fBrowserViewCommand;
        public System.Windows.Input.ICommand BrowserViewCommand
        {
            get
            {
                if (fBrowserViewCommand == null)
                {
                    fBrowserViewCommand = new RelayCommand( param => this.BrowserViewExecute() );
                }

                return fBrowserViewCommand;
            }
        }
        /// <summary>
        /// Does nothing unless an MLormeFen book is held. It clears the other two book view flags
        /// before setting its own, so the icon notification runs with only the browser flag set in
        /// that group, and ViewChanged comes last. Picture-book flags are left as they are.
        /// </summary>
        private void BrowserViewExecute()
        {
            if (IsLormeFen)
            {
                IsColumnView = false;
                IsReadingView = false;
                
                IsBrowserView = true;

                if (ViewChanged != null)
                {
                    ViewChanged(this, EventArgs.Empty);
                }
            }
        }

        private RelayCommand fColumnViewCommand;
        public System.Windows.Input.ICommand ColumnViewCommand
        {
            get
            {
                if (fColumnViewCommand == null)
                {
                    fColumnViewCommand = new RelayCommand(param => this.ColumnViewExecute());
                }

                return fColumnViewCommand;
            }
        }
        /// <summary>
        /// Same order as BrowserViewExecute: guard on the book type, clear the sibling flags, set
        /// the column flag, then raise ViewChanged.
        /// </summary>
        private void ColumnViewExecute()
        {
            if (IsLormeFen)
            {
                IsBrowserView = false;
                IsReadingView = false;

                IsColumnView = true;

                if (ViewChanged != null)
                {
                    ViewChanged(this, EventArgs.Empty);
                }
            }
        }

        private RelayCommand fReadingViewCommand;
        public System.Windows.Input.ICommand ReadingViewCommand
        {
            get
            {
                if (fReadingViewCommand == null)
                {
                    fReadingViewCommand = new RelayCommand(param => this.ReadingViewExecute());
                }

                return fReadingViewCommand;
            }
        }
        /// <summary>
        /// Same order for the reading mode of an MLormeFen book.
        /// </summary>
        private void ReadingViewExecute()
        {
            if (IsLormeFen)
            {
                IsBrowserView = false;
                IsColumnView = false;

                IsReadingView = true;

                if (ViewChanged != null)
                {
                    ViewChanged(this, EventArgs.Empty);
                }
            }
        }


        private RelayCommand fContinuousViewCommand;
        public System.Windows.Input.ICommand ContinuousViewCommand
        {
            get
            {
                if (fContinuousViewCommand == null)
                {
                    fContinuousViewCommand = new RelayCommand(param => this.ContinuousViewExecute());
                }

                return fContinuousViewCommand;
            }
        }
        /// <summary>
        /// Picture-book counterpart of the MLormeFen view commands. It is guarded by IsPictureBook,
        /// clears the single-page and facing-pages flags, sets continuous, then raises ViewChanged.
        /// </summary>
        private void ContinuousViewExecute()
        {
            if (IsPictureBook)
            {
                IsSinglePageView = false;
                IsFacingPagesView = false;

                IsContinuousView = true;

                if (ViewChanged != null)
                {
                    ViewChanged(this, EventArgs.Empty);
                }
            }
        }

        private RelayCommand fSinglePageViewCommand;
        public System.Windows.Input.ICommand SinglePageViewCommand
        {
            get
            {
                if (fSinglePageViewCommand == null)
                {
                    fSinglePageViewCommand = new RelayCommand(param => this.SinglePageViewExecute());
                }

                return fSinglePageViewCommand;
            }
        }
        /// <summary>
        /// Same order as ContinuousViewExecute, for single-page mode.
        /// </summary>
        private void SinglePageViewExecute()
        {
            if (IsPictureBook)
            {
                IsContinuousView = false;
                IsFacingPagesView = false;

                IsSinglePageView = true;

                if (ViewChanged != null)
                {
                    ViewChanged(this, EventArgs.Empty);
                }
            }
        }


        private RelayCommand fFacingPagesViewCommand;
        public System.Windows.Input.ICommand FacingPagesViewCommand
        {
            get
            {
                if (fFacingPagesViewCommand == null)
                {
                    fFacingPagesViewCommand = new RelayCommand(param => this.FacingPagesViewExecute());
                }

                return fFacingPagesViewCommand;
            }
        }
        /// <summary>
        /// Same order, for facing-pages mode.
        /// </summary>
        private void FacingPagesViewExecute()
        {
            if (IsPictureBook)
            {
                IsContinuousView = false;
                IsSinglePageView = false;

                IsFacingPagesView = true;

                if (ViewChanged != null)
                {
                    ViewChanged(this, EventArgs.Empty);
                }
            }
        }


        private RelayCommand fClearSearchHistoryCommand;
        public System.Windows.Input.ICommand ClearSearchHistoryCommand
        {
            get
            {
                if (fClearSearchHistoryCommand == null)
                {
                    fClearSearchHistoryCommand = new RelayCommand(param => this.ClearSearchHistory());
                }

                return fClearSearchHistoryCommand;
            }
        }
        private void ClearSearchHistory()
        {
            this.SearchHistory.Clear();
            // Clears the stored recent searches under the "book" key. The notification below then
            // makes bindings rebuild SearchHistory from that now-empty store.
            MRecentSearches.Instance.ClearRecentlySearched("book");

            NotifyPropertyChanged(sfSearchHistoryChangedEventArgs);
        }
        #endregion

        /// <summary>
        /// Shared start-up for both public constructors. It turns on the navigation pane and the
        /// toolbar through the setters, so their change notifications are raised during
        /// construction.
        /// </summary>
        protected BookViewModel()
            : base()
        {
            // View state
            ShowNavigation = true;
            ShowToolbar = true;
        }

        /// <summary>
        /// inBook must not be null, because its URL is read right away to create the autocomplete
        /// job. The two job events are wired to the handlers that fill SearchSuggestions.
        /// </summary>
        public BookViewModel(MLormeFen inBook)
            : this()
        {
            fLormeFen = inBook;

            fAutocompleteJob = new MAutocompleteJob(inBook.URL);
            fAutocompleteJob.AddAutocompleteResult += OnAddAutocompleteResult;
            fAutocompleteJob.ClearAutocompleteResults += OnClearAutocompleteResult;
        }

        /// <summary>
        /// Same setup as the MLormeFen constructor, but stores the picture book instead, so
        /// IsPictureBook becomes true.
        /// </summary>
        public BookViewModel(MVBKPictureBook inBook)
            : this()
        {
            fPictureBook = inBook;

            fAutocompleteJob = new MAutocompleteJob(inBook.URL);
            fAutocompleteJob.AddAutocompleteResult += OnAddAutocompleteResult;
            fAutocompleteJob.ClearAutocompleteResults += OnClearAutocompleteResult;
        }


        /// <summary>
        /// Called by the autocomplete job to empty the current suggestion list.
        /// </summary>
        private void OnClearAutocompleteResult(object sender, EventArgs e)
        {
            Trace.WriteLine("OnClearAutocompleteResult");
            this.fSearchSuggestions.Clear();
        }

        /// <summary>
        /// Called by the autocomplete job once per suggestion. Each one is appended in the order it
        /// arrives.
        /// </summary>
        private void OnAddAutocompleteResult(string inResult)
        {
            Trace.WriteLine("OnAddAutocompleteResult: " + inResult);
            fSearchSuggestions.Add(inResult);
        }

        /// <summary>
        /// Reports whether the current search terms are non-empty, as decided by
        /// MSearchTerms.IsEmpty.
        /// </summary>
        public bool HasSearch()
        {
            if (this.SearchTerms.IsEmpty())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set in the public constructors and cleared in OnViewClosed. After the view closes it is
        /// null, so RefreshSuggestions does nothing from then on.
        /// </summary>
        private MAutocompleteJob fAutocompleteJob;

        /// <summary>
        /// Starts the job with the current Smart text. Results come back only through the add and
        /// clear handlers, not as a return value.
        /// </summary>
        public void RefreshSuggestions()
        {
            if (fAutocompleteJob != null)
            {
                fAutocompleteJob.StartJobWithTerms(this.SearchText);
            }
        }

        /// <summary>
        /// Only raises the notification. SearchHistory rebuilds its list whenever a binding reads
        /// it again.
        /// </summary>
        public void RefreshHistory()
        {
            NotifyPropertyChanged(sfSearchHistoryChangedEventArgs);
        }

        //***************************************************************
        // when BookDataViewModel signals changes to its Status property
        //***************************************************************
        // relay it to its parent container
        void OnBookDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to "Status" is relayed. Changes to other properties of the child view
            // models are not forwarded to this object's bindings.
            if (e.PropertyName.Equals( "Status" ))
            {
                NotifyPropertyChanged(sfStatusChangedEventArgs);
            }
        }

        /// <summary>
        /// Builds the context menu from the book-rank entries for the current URL. The result is
        /// wrapped read-only, so the menu cannot be edited through ContextItems.
        /// </summary>
        void LoadContextItems()
        {
            List<MenuItemViewModel> list = new List<MenuItemViewModel>();
            MBookRank items = new MBookRank(this.URL);
            AddBookRankItemsToMenu(items.Items, list);

            this.fContextItems = new ReadOnlyCollection<MenuItemViewModel>(list);
        }

        /// <summary>
        /// Walks the entries recursively, building one menu item for each. The tests run in order:
        /// separator, then a submenu for an entry with children, then an asset command, then a
        /// category command, then plain text. An entry with children therefore becomes a submenu
        /// even if it also has an ID. An ID of 0 counts as valid, since the test is &gt;= 0, while
        /// -1 falls through to the next case.
        /// </summary>
        void AddBookRankItemsToMenu(ArrayList items, List<MenuItemViewModel> list)
        {
            foreach (MBookRank item in items)
            {
                if (item.IsSeparator)
                {
                    list.Add(new MenuItemViewModel());
                }
                else if (item.HasChildren)
                {
                    MenuItemViewModel vm = new MenuItemViewModel(item.Text);
                    List<MenuItemViewModel> childList = new List<MenuItemViewModel>();
                    AddBookRankItemsToMenu(item.Items, childList);
                    vm.Items = new ReadOnlyCollection<MenuItemViewModel>(childList);

                    list.Add(vm);
                }
                else if (item.AssetID >= 0)
                {
                    list.Add(new MenuItemViewModel(item.Text, new ShowAssetCommand(item.AssetID)));
                }
                else if (item.CategoryID >= 0)
                {
                    list.Add(new MenuItemViewModel(item.Text, new ShowCategoryCommand(item.CategoryID)));
                }
                else
                {
                    list.Add(new MenuItemViewModel(item.Text));
                }
            }
        }

        /// <summary>
        /// Closes each child data view model only if BookData was ever built. It then unsubscribes
        /// from the autocomplete job and drops the reference, so late results no longer touch
        /// SearchSuggestions.
        /// </summary>
        protected override void OnViewClosed()
        {
            if (fBookData != null)
            {
                foreach (var item in fBookData)
                {
                    if (item != null)
                    {
                        item.CloseCommand.Execute(null);
                    }
                }
            }

            if (fAutocompleteJob != null)
            {
                fAutocompleteJob.AddAutocompleteResult -= OnAddAutocompleteResult;
                fAutocompleteJob.ClearAutocompleteResults -= OnClearAutocompleteResult;
                fAutocompleteJob = null;
            }
        }
    }
}
