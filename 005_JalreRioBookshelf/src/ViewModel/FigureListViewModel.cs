/*
 * Presents a book's figures as a bindable list of item view models, with a scope selector, a
 * per-item context menu and commands to open or copy the selected figure. A figure manager built
 * from the book holds the scope and filter state. LoadList re-filters the manager from the current
 * search terms, releases the old items and adds new ones; it runs at construction and again
 * whenever the scope or the search terms change. Selecting an item rebuilds the context menu from
 * the manager's outline for that item, and closing the view releases the items and disposes the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    public class FigureListViewModel : BookDataViewModel
    {
        /// <summary>
        /// Provides filtering, scope, figure lookup and outlines for the whole view model; it is
        /// disposed in OnViewClosed.
        /// </summary>
        private MFigureManager              fMgr;
        private string                      fISBN;
        /// <summary>
        /// Built lazily on the first read of ScopeList and never rebuilt after that.
        /// </summary>
        private ReadOnlyCollection<OptionViewModel<int>> fScopeList;
        /// <summary>
        /// Static cached event args, so each notification reuses one instance instead of allocating
        /// a new one.
        /// </summary>
        private static readonly PropertyChangedEventArgs sfCurrentScopeChangedEventArgs = ObservableHelper.CreateArgs<FigureListViewModel>(x => x.CurrentScope );
        private OptionViewModel<int>        fCurrentScope;
        private static readonly PropertyChangedEventArgs sfCurrentScopeNameChangedEventArgs = ObservableHelper.CreateArgs<FigureListViewModel>(x => x.CurrentScopeName );
        /// <summary>
        /// The same collection instance is kept for the object's lifetime; it is cleared and
        /// refilled rather than replaced, so bindings to Figures stay attached.
        /// </summary>
        private ObservableCollection<FigureItemViewModel> fFigures;
        private static readonly PropertyChangedEventArgs sfCurrentItemChangedEventArgs = ObservableHelper.CreateArgs<FigureListViewModel>(x => x.CurrentItem);
        private FigureItemViewModel         fCurrentItem;
        private static readonly PropertyChangedEventArgs sfContextItemsChangedEventArgs = ObservableHelper.CreateArgs<FigureListViewModel>(x => x.ContextItems );
        private ReadOnlyCollection<MenuItemViewModel> fContextItems;
        private static readonly PropertyChangedEventArgs sfStatusChangedEventArgs = ObservableHelper.CreateArgs<FigureListViewModel>( x => x.Status );
        private RelayCommand fShowFigureCommand;
        private RelayCommand fCopyFigureCommand;

        public FigureListViewModel( MLormeFen inBook ) : base()
        {
            fISBN = inBook.ISBN;
            // The manager must exist before LoadList runs, because LoadList filters through it and
            // reads its figure count.
            fMgr = new MFigureManager(inBook);
            fFigures = new ObservableCollection<FigureItemViewModel>();
            LoadList();
        } 
        
        /// <summary>
        /// This overload never creates a manager, so fMgr stays null: the list stays empty,
        /// CurrentElementID returns -1, LoadList and OnViewClosed skip the manager, and ScopeList
        /// stays empty. Setting CurrentScope would still dereference it.
        /// </summary>
        public FigureListViewModel( MVBKPictureBook inBook ) : base()
        {
            fISBN = inBook.ISBN;
            fFigures = new ObservableCollection<FigureItemViewModel>();
        }

        public override string Title
        {
            get { return UIAssets.GetString( "Figures" ); }
        }

        public override string ISBN
        {
            get { return fISBN; }
        }

        public override ImageSource Icon
        {
            get { return ImageResource.Instance.FigureTab; }
        }

        public bool HasFigures
        {
            get { return Figures.Count > 0; }
        }
        
        public ReadOnlyCollection<OptionViewModel<int>> ScopeList
        {
            get 
            {
                // The first read also sets fCurrentScope to the first entry, directly, without
                // notifications, without setting the manager's ScopeID and without reloading the
                // list.
                if (fScopeList == null)
                {
                    LoadScopeList();
                }
                
                return fScopeList; 
            }
        }

        public OptionViewModel<int> CurrentScope
        {
            get { return fCurrentScope; }
            set 
            { 
                // A null value is ignored, so the scope cannot be cleared, and selecting the
                // current instance again does not trigger a reload.
                if (value != null && fCurrentScope != value)
                {
                    fCurrentScope = value;
                    NotifyPropertyChanged(sfCurrentScopeChangedEventArgs);
                    NotifyPropertyChanged(sfCurrentScopeNameChangedEventArgs);
                    // ScopeID is set before LoadList so that the rebuilt list reflects the newly
                    // chosen scope.
                    fMgr.ScopeID = fCurrentScope.GetValue();
                    LoadList();
                }
            }
        }

        public string CurrentScopeName
        {
            get 
            {
                // Empty until a scope has been chosen or ScopeList has been read.
                if (fCurrentScope != null)
                {
                    return fCurrentScope.DisplayName;
                }
                return String.Empty;
            }
        }

        public ObservableCollection<FigureItemViewModel> Figures
        {
            get { return fFigures; }
        }

        public FigureItemViewModel CurrentItem
        {
            get { return fCurrentItem; }
            set
            { 
                // Every change, including a change to null, rebuilds the context menu; null leaves
                // it empty.
                if (fCurrentItem != value)
                {
                    fCurrentItem = value;
                    NotifyPropertyChanged(sfCurrentItemChangedEventArgs);
                    RefreshContextItems();
                }
            }
        }

        public int CurrentElementID
        {
            get
            {
                // -1 signals that there is no selection or no manager.
                if (CurrentItem == null || fMgr == null)
                {
                    return -1;
                }

                // ItemIndex is the 1-based index assigned in LoadList, cast to uint for the
                // manager.
                return fMgr.ElementID((uint)CurrentItem.ItemIndex);
            }
        }

        public ReadOnlyCollection<MenuItemViewModel> ContextItems
        {
            get { return fContextItems; }
            private set
            {
                if (fContextItems != value)
                {
                    fContextItems = value;
                    NotifyPropertyChanged(sfContextItemsChangedEventArgs);
                }
            }
        }
        
        public override String Status
        {
            get 
            {
                // Only Content decides the message here; Smart terms are not shown. For example, 3
                // figures found for the search "cell" gives BookFigureSearchStatus2 formatted with
                // 3 and "cell", while exactly one figure picks the singular form.
                if ( String.IsNullOrEmpty( SearchTerms.Content ) )
                {
                    if ( Figures.Count == 1 )
                        return UIAssets.GetString( "BookFigureStatus1" );
                    else
                        return String.Format( UIAssets.GetString( "BookFigureStatus2" ), Figures.Count );
                }
                else
                {
                    if ( Figures.Count == 1 )
                        return String.Format( UIAssets.GetString( "BookFigureSearchStatus1" ), SearchTerms.Content );
                    else
                        return String.Format( UIAssets.GetString( "BookFigureSearchStatus2" ), Figures.Count, SearchTerms.Content );
                }
            }
        }

        public ICommand ShowFigureCommand
        {
            get
            {
                if (fShowFigureCommand == null)
                {
                    fShowFigureCommand = new RelayCommand(param => this.ShowFigure());
                }
                return fShowFigureCommand;
            }
        }

        /// <summary>
        /// Chooses the window in order: movie if the figure has a movie and QuickTime can open it,
        /// else markup if it has a markup form, else image. A movie figure that cannot be opened
        /// therefore falls through to the markup or image window.
        /// </summary>
        private void ShowFigure()
        {
            try
            {
                if (CurrentItem != null)
                {
                    MFigure lFig = fMgr.MakeFigure((uint)CurrentItem.ItemIndex);
                    if (lFig.HasMovie() && MQuickTime.CanOpenMovieFigure( fMgr.Book, lFig))
                    {
                        ViewManager.ShowMovieWindow( fMgr.Book, lFig );
                    }
                    else if (lFig.HasMarkupRepresentation())
                    {
                        ViewManager.ShowXMLFigureWindow(fMgr.Book, lFig);
                    }
                    else
                    {
                        ViewManager.ShowImageWindow(fMgr.Book, lFig);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced; the user gets no message.
                Trace.WriteLineIf( Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions );
            }
        }

        public ICommand CopyFigureCommand
        {
            get
            {
                if (fCopyFigureCommand == null)
                {
                    fCopyFigureCommand = new RelayCommand(param => this.CopyFigure());
                }
                return fCopyFigureCommand;
            }
        }

        private void CopyFigure()
        {
            try
            {
                if (CurrentItem != null)
                {
                    MFigure lFig = fMgr.MakeFigure((uint)CurrentItem.ItemIndex);
                    System.Drawing.Image lImg = lFig.GetImage(fMgr.Book);
                    // Passing true asks the clipboard to keep the image after the application
                    // exits.
                    System.Windows.Clipboard.SetDataObject(lImg, true);
                    // The figure is disposed only after its image has been placed on the
                    // clipboard.
                    lFig.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf( Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions );
            }
        }
 
        protected override void ApplySearchTerms()
        {
            // Reloading applies the new search terms to the manager's filter before Status is
            // refreshed.
            LoadList();
            NotifyPropertyChanged(sfStatusChangedEventArgs);
        }

        private void LoadList()
        {
            // Old items release their figures before new items are created.
            ClearList();

            if (fMgr != null)
            {
                // Smart terms take precedence over Content; when both are empty, the empty string
                // resets the filter.
                if (SearchTerms.Smart.Length > 0)
                {
                    fMgr.Filter(SearchTerms.Smart);
                }
                else if (SearchTerms.Content.Length > 0)
                {
                    fMgr.Filter(SearchTerms.Content);
                }
                else
                {
                    fMgr.Filter(String.Empty);
                }

                // FigureCount is read after filtering, so it counts only the matches; the indices
                // run from 1 to FigureCount inclusive, e.g. 3 matches create items 1, 2 and 3.
                for (int i = 1; i <= fMgr.FigureCount; ++i)
                {
                    fFigures.Add(new FigureItemViewModel(fMgr, i, SearchTerms));
                }
            }

            // Raised even without a manager, so the empty status text is still shown.
            NotifyPropertyChanged(sfStatusChangedEventArgs);
        }

        private void ClearList()
        {
            // Each item releases its figure before Clear drops the references to it.
            foreach (FigureItemViewModel ivm in fFigures)
            {
                ivm.ReleaseFigure();
            }
            fFigures.Clear();
        }

        private void LoadScopeList()
        {
            List<OptionViewModel<int>> lScopeList = new List<OptionViewModel<int>>();

            // Without a manager an empty table is used, giving an empty scope list and no current
            // scope.
            SortedDictionary<int, string> lScopeTable = (fMgr != null) ? fMgr.GetScope() : new SortedDictionary<int, string>();

            // A SortedDictionary enumerates its keys in ascending order, so the options are
            // ordered by scope ID and the lowest ID becomes the default.
            foreach (int lScopeID in lScopeTable.Keys)
            {
                lScopeList.Add( new OptionViewModel<int>( lScopeTable[lScopeID], lScopeID ) );
            }

            fScopeList = new ReadOnlyCollection<OptionViewModel<int>>( lScopeList );

            if (fScopeList.Count > 0)
            {
                fCurrentScope = fScopeList[0];
            }
        }

        private void RefreshContextItems()
        {
            List<MenuItemViewModel> lItems = new List<MenuItemViewModel>();

            if (CurrentItem != null)
            {
                // The outline maps element IDs to titles, sorted by ID; each entry becomes a menu
                // item that shows that element in the book.
                SortedDictionary<int, string> lOutline = fMgr.GetOutline( (uint)CurrentItem.ItemIndex );
                
                foreach (int lElementID in lOutline.Keys)
                {
                    lItems.Add( new MenuItemViewModel( lOutline[lElementID], new ShowElementCommand( fMgr.Book.URL, lElementID) ) );
                }
                    
                // A separator is added only when outline entries exist, so it never sits at the
                // top of the menu.
                if (lItems.Count > 0)
                {
                    lItems.Add( new MenuItemViewModel() );
                }

                // Tables and figures use the same two commands; only the menu labels differ.
                if (fMgr.IsTable((uint)CurrentItem.ItemIndex))
                {
                    lItems.Add(new MenuItemViewModel(UIAssets.GetString("ShowTableInNewWindow"), ShowFigureCommand));
                    lItems.Add(new MenuItemViewModel(UIAssets.GetString("CopyTable"), CopyFigureCommand));
                }
                else
                {
                    lItems.Add(new MenuItemViewModel(UIAssets.GetString("ShowFigure"), ShowFigureCommand));
                    lItems.Add(new MenuItemViewModel(UIAssets.GetString("CopyFigure"), CopyFigureCommand));
                }
            }

            // A new collection is assigned on every call, so the reference always changes and the
            // setter raises its notification.
            ContextItems = new ReadOnlyCollection<MenuItemViewModel>(lItems);
        }

        protected override void OnViewClosed()
        {
            // Releasing the items before disposing the manager keeps the manager alive while each
            // item releases its figure.
            ClearList();

            if (fMgr != null)
            {
                fMgr.Dispose();
            }
        }
    }
}
