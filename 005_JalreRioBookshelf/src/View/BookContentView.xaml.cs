/*
 * Hosts one open book in a WPF control and connects it to a BookViewModel. When the data context
 * becomes a BookViewModel, InitBookView creates either a DashBookHost (for IsLormeFen) or a
 * PDFBookHost (for IsPictureBook), places it in fBookBorder, and wires host events and
 * navigation-pane list events to the handlers here. Routed command handlers forward copy, print,
 * highlight, speech, font-size and history requests to whichever host was created. Selections in
 * the navigation lists reach the GoTo methods, which record a back bookmark and call ShowSection;
 * host location changes flow back into the table of contents through SetLocation. The flags
 * fNavAction and fSyncAction stop these two directions from feeding each other, initial placement
 * waits for Loaded, and the PersistState given to SetPersistState supplies the saved layout and
 * position.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
    /// <summary>
    ///   <para>UI glue between the book hosts, the navigation pane and the BookViewModel</para>
    /// </summary>
    public partial class BookContentView : UserControl
    {
        /// <summary>
        /// Both history stacks start empty. fLoading and fHostLoading start true so the control's
        /// and the host's Loaded handlers each run their setup once. fNavAction also starts true,
        /// so SetBookmark records nothing until OnBookContentViewLoaded clears it.
        /// </summary>
        public BookContentView()
        {
            InitializeComponent();

            fToolTipMgr = new ToolTipManager();

            fBackStack = new Stack();
            fForwardStack = new Stack();

            fJumpForward = false;
            fNavAction = true;

            fLoading = true;
            fHostLoading = true;

            // DataContextChanged builds the host once a BookViewModel arrives, and Loaded performs
            // the first navigation; both hooks are attached before either event can fire.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler( OnDataContextChanged );
            this.Loaded += new RoutedEventHandler( OnBookContentViewLoaded );
        }

        /// <summary>
        /// ShowNavigation defaults to true; every change is routed through the static
        /// OnShowNavigationChanged to the instance method ShowNavigationChanged.
        /// </summary>
        public static readonly DependencyProperty ShowNavigationProperty =
            DependencyProperty.Register( "ShowNavigation", 
                                         typeof( bool ), 
                                         typeof( BookContentView ),
                                         new PropertyMetadata( true,
                                         new PropertyChangedCallback( OnShowNavigationChanged ) ) );

        public bool ShowNavigation
        {
            get
            {
                return (bool)GetValue( ShowNavigationProperty );
            }
            set
            {
                SetValue( ShowNavigationProperty, value );
            }
        }

        /// <summary>
        /// The static callback only forwards to instances of this control; any other owner is
        /// ignored by the null check.
        /// </summary>
        private static void OnShowNavigationChanged( DependencyObject o, 
                                                     DependencyPropertyChangedEventArgs e )
        {
            BookContentView bCV = o as BookContentView;
            if ( bCV != null)
            {
                bCV.ShowNavigationChanged();
            }
        }
	    
        /// <summary>
        /// Hiding stores the current column width in fCurrentValue, drops MinWidth to 0 and sets
        /// the width to zero; MinWidth has to go first or the 50-pixel minimum would keep the
        /// column open. Showing puts the stored width back and restores MinWidth 50. Example: a
        /// 220-pixel pane that is hidden and shown again returns at 220 pixels.
        /// </summary>
        private void ShowNavigationChanged( )
        {
            if (ShowNavigation)
            {
                fNavColumn.Width = fCurrentValue;
                fNavColumn.MinWidth = 50;
                fNavSplitter.Visibility = Visibility.Visible;
                fNavView.Visibility = Visibility.Visible;
            }
            else
            {
                fCurrentValue = fNavColumn.Width;
                fNavColumn.MinWidth = 0;
                fNavColumn.Width = fZeroLength;
                fNavSplitter.Visibility = Visibility.Collapsed;
                fNavView.Visibility = Visibility.Collapsed;
            }
        }
        
        // if we are created, by MainWindowView as it is being
        // put together, any code running will not be able to
        // find a PresentationSource.  That's why we do things
        // this way.
        private void OnBookContentViewLoaded( object sender, RoutedEventArgs e )
        {
            // WPF can raise Loaded more than once, for example when the control is moved in the
            // tree, so fLoading limits this setup to the first time. Clearing fNavAction lets
            // later jumps record back bookmarks, although GoToInitialLocation sets it again while
            // it runs.
            if (fLoading)
            {
                fLoading = false;
                fNavAction = false;

                // Listening to the tab collection's current-item changes lets OnTabItemChanged
                // resync the table of contents whenever its tab is brought forward.
                fTabs.Items.CurrentChanged += new EventHandler( OnTabItemChanged );

                GoToInitialLocation();

                // The window's Closed event is where the hosts and the pending link are disposed;
                // it is attached here because the window can be found only after the control is
                // loaded.
                Window w = Window.GetWindow( this );
                w.Closed += new EventHandler( OnParentWindowClosed );
            }
        }

        private void OnParentWindowClosed( object sender, EventArgs e )
        {
            // dispose the hosts and the pending link and drop the
            // references so nothing is kept alive after the window closes

            if ( fDashBookHost != null )
            {
                fDashBookHost.Dispose();
                fDashBookHost = null;
            }

            if ( fPictureBookHost != null )
            {
                fPictureBookHost.Dispose();
                fPictureBookHost = null;
            }

            // fLink holds a copy of a link that GoToLink received before loading finished or
            // before a view model existed.
            if (fLink != null)
            {
                fLink.Dispose();
                fLink = null;
            }

            // remove this listener
            fSearch.Suggestions = null;
        }

        /// <summary>
        /// Only the table-of-contents tab triggers SyncTOC; switching to any other tab leaves the
        /// TOC selection as it is.
        /// </summary>
        private void OnTabItemChanged( object sender, EventArgs e )
        {
            if (fTabs.SelectedItem is TableOfContentsViewModel)
            {
                if (fVM != null)
                {
                    fVM.TableOfContentsVM.SyncTOC();
                }
            }
        }

        /// <summary>
        /// fVM takes the new context, or null when the context is not a BookViewModel. InitBookView
        /// builds a host only once, so a later BookViewModel replaces fVM but keeps the host that
        /// already exists.
        /// </summary>
        private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            fVM = this.DataContext as BookViewModel;

            if (fVM != null)
            {
                InitBookView();
            }
        }

        #region UI Related Event Handlers

        /// <summary>
        /// The cover toggle button only flips the cover's visibility through ToggleCover.
        /// </summary>
        private void OnToggleCover( object sender, RoutedEventArgs e )
        {
            ToggleCover();
        }

        /// <summary>
        /// The view model is read from DataContext here rather than from fVM. After
        /// RefreshSuggestions, the same SearchTerms object goes to all four navigation lists. A
        /// non-empty Smart term is added to recent searches, opens the navigation pane, gives the
        /// host its result set and is logged with the hit count. An empty Smart term instead clears
        /// the host's search marks by passing null.
        /// </summary>
        private void OnSearch( object sender, RoutedEventArgs e )
        {
            BookViewModel m = this.DataContext as BookViewModel;
            if (m == null)
                return;

            m.RefreshSuggestions();

            m.TableOfContentsVM.SearchTerms = m.SearchTerms;
            m.NotesListVM.SearchTerms = m.SearchTerms;
            m.FigureListVM.SearchTerms = m.SearchTerms;
            m.TermsListVM.SearchTerms = m.SearchTerms;

            if (m.SearchTerms.Smart.Length > 0)
            {
                MRecentSearches.Instance.AddRecentlySearched( m.SearchTerms.Smart, "book" );
                m.RefreshHistory();
                
                // The view model's ShowNavigation flag is set so the lists holding the results
                // become visible.
                if ( m.ShowNavigation == false )
                {
                    m.ShowNavigation = true;
                }
                
                // Each host takes its own result set from the TOC view model:
                // LormeFenSearchResults for DashBookHost and PictureBookSearchResults for
                // PDFBookHost.
                if (fDashBookHost != null)
                {
                    fDashBookHost.SetSearchResults( m.TableOfContentsVM.LormeFenSearchResults );
                }
                else if (fPictureBookHost != null)
                {
                    fPictureBookHost.SetSearchResults( m.TableOfContentsVM.PictureBookSearchResults );
                }
                
                // The ISBN and the TOC view model's BookHitCount are sent to MLog only when a
                // non-empty search ran.
                MLog.SingleQuery( m.ISBN, m.TableOfContentsVM.BookHitCount );
            }
            else
            {
                // With no search text, both host kinds get null, so stale search marks are
                // removed.
                if (fDashBookHost != null)
                {
                    fDashBookHost.SetSearchResults( null );
                }
                else if (fPictureBookHost != null)
                {
                    fPictureBookHost.SetSearchResults( null );
                }
            }
        }

        /// <summary>
        /// fSyncAction blocks re-entry. Moving the host raises location events that update the TOC,
        /// which could raise LocationChanged again. While the flag is set, OnRenderLocationChanged
        /// and OnPictureBookLocationChanged call SyncChapter instead of SetLocation.
        /// </summary>
        private void OnTOCLocationChanged( object sender, EventArgs e )
        {
            if (fVM == null || fSyncAction)
                return;

            fSyncAction = true;

            // navigation pane location changed

            if (fVM.TableOfContentsVM.CurrentItem != null)
            {
                // Dash path: a plain TOC item jumps to its Location. A search-result item jumps to
                // its Location and, when it is a hit, also scrolls the hit inside that element
                // into view.
                if (fVM.IsLormeFen && (fDashBookHost != null))
                {
                    LormeFenTOCItemViewModel ti = fVM.TableOfContentsVM.CurrentItem as LormeFenTOCItemViewModel;
                    if (ti != null)
                    {
                        GoToElement( ti.Location );
                    }
                    else
                    {
                        TableOfContentsSearchItemViewModel si =
                            fVM.TableOfContentsVM.CurrentItem as TableOfContentsSearchItemViewModel;

                        if (si != null)
                        {
                            GoToElement( si.Location );
                            if ( si.Data.IsSearchHit )
                            {
                                // this is a search results type entry, so scroll it into view
                                fDashBookHost.ScrollToRevealSearchResultInElementID( si.Data.ElementID );
                            }
                        }
                    }
                }
                else if (fPictureBookHost != null)
                {
                    // PDF path: a TOC item carries an MPDFLocation that goes straight to the host,
                    // which skips GoToElement. A search item still goes through GoToElement, which
                    // calls GoToPageIndex for a PDF book.
                    PictureBookTOCItemViewModel ti = fVM.TableOfContentsVM.CurrentItem as PictureBookTOCItemViewModel;
                    if (ti != null)
                    {
                        MPDFLocation loc = ti.Data.GetLocation();
                        fPictureBookHost.GoToLocation( loc );
                    }
                    else
                    {
                        TableOfContentsSearchItemViewModel si =
                            fVM.TableOfContentsVM.CurrentItem as TableOfContentsSearchItemViewModel;

                        if (si != null)
                        {
                            GoToElement( si.Location );
                        }
                    }
                }
            }

            // The flag is cleared only after all host calls have returned, so location events
            // raised during those calls see it set.
            fSyncAction = false;
        }

        /// <summary>
        /// Jumps to the element of the term selected in the terms list; with no selection nothing
        /// happens.
        /// </summary>
        private void OnShowTerm( object sender, EventArgs e )
        {
            if (fVM == null)
                return;

            TermItemViewModel ti = fVM.TermsListVM.CurrentItem;

            if (ti != null)
            {
                GoToElement( ti.GetTermID() );
            }
        }

        /// <summary>
        /// Only CurrentItem changes lead to navigation. A CurrentElementID of -1 is treated as
        /// having no target and is skipped.
        /// </summary>
        private void OnFigurePropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if (fVM == null)
                return;

            if (e.PropertyName.Equals( "CurrentItem" ))
            {
                int EID = fVM.FigureListVM.CurrentElementID;
                if (EID != -1)
                {
                    GoToElement( EID );
                }
            }
        }

        /// <summary>
        /// Navigates when the selected note has an annotation; GoToAnnotation also makes sure the
        /// notes list is the selected pane.
        /// </summary>
        private void OnNotesPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if (fVM == null)
                return;

            if (e.PropertyName.Equals( "CurrentItem" ))
            {
                if (fVM.NotesListVM.CurrentItem != null)
                {
                    MAnnotation a = fVM.NotesListVM.CurrentItem.Annotation;
                    if (a != null)
                    {
                        GoToAnnotation( a );
                    }
                }
            }
        }

        /// <summary>
        /// Links are dispatched by XREF type: POINTER uses the string ID through GoToID, URL goes
        /// to ViewManager.ActivateLink, ELEMENT uses the numeric ElementID through GoToElement, and
        /// every other type is ignored.
        /// </summary>
        private void OnActivateLink( object sender, XREFInfo xi )
        {
            if (fVM == null)
                return;

            switch (xi.GetXREFType())
            {
                case XREFType.POINTER:  // href="#foo"
                GoToID( xi.ID );
                break;

                case XREFType.URL:  // vital.href="http://foo.com/bar"
                    ViewManager.ActivateLink( xi.HREF, null );
                break;

                case XREFType.ELEMENT:     // vital.href="RHO.xml#178"
                GoToElement( xi.ElementID );
                break;

                default:
                break;
            }
        }

        /// <summary>
        /// Only DashBookHost raises this event, because InitBookView subscribes it only for that
        /// host.
        /// </summary>
        private void OnLormeFenSelectionHasChanged( object sender, EventArgs e )
        {
            // Notifies all commands that something relevant
            // to CanExecute may have changed.
            CommandManager.InvalidateRequerySuggested();

            // if we are in the fast highlight mode, and text
            // is selected, we make a highlight.
            
            bool hasSelection = fDashBookHost.HasSelection();
            // Fast mode turns a selection into a highlight only when the host also allows
            // highlights at the moment; otherwise the selection just stays.
            bool wantsHighlightClick = fDashBookHost.AllowHighlights();
            
            if (wantsHighlightClick)
            {
                if ((hasSelection == true) && (IsFastHighlightMode() == true))
                {
                    fDashBookHost.MakeHighlightClick( this, EventArgs.Empty );
                }
            }
        }

        #region Go Back and Go Forward

        #region Go Back and Forward Command Handlers

        /// <summary>
        /// These three pairs of handlers hand off to CanNavBack/NavBack, CanNavForward/NavForward
        /// and CanJump/Jump, and mark each event handled so no ancestor element also answers the
        /// command.
        /// </summary>
        private void CanNavBack( object sender, System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = CanNavBack();
            e.Handled = true;
        }

        private void GoBackExecute( object sender, ExecutedRoutedEventArgs e )
        {
            NavBack();
            e.Handled = true;
        }

        private void CanNavForward( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = CanNavForward();
            e.Handled = true;
        }

        private void GoForwardExecute( object sender, ExecutedRoutedEventArgs e )
        {
            NavForward();
            e.Handled = true;
        }

        /// <summary>
        /// Jump back moves between the last two positions; the direction it takes is kept in
        /// fJumpForward.
        /// </summary>
        private void CanJumpBack( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = CanJump();
            e.Handled = true;
        }

        private void JumpBackExecute( object sender, ExecutedRoutedEventArgs e )
        {
            Jump();
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// The chapter commands are carried out by the TOC view model's own ICommands. Without a
        /// view model they are disabled, and these handlers leave Handled unset.
        /// </summary>
        private void CanPreviousChapter( object sender, System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            if (fVM != null)
            {
                e.CanExecute = fVM.TableOfContentsVM.PrevChapterCommand.CanExecute( null );
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void PreviousChapterExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM != null)
            {
                fVM.TableOfContentsVM.PrevChapterCommand.Execute( null );
            }
        }

        private void CanNextChapter( object sender, System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            if (fVM != null)
            {
                e.CanExecute = fVM.TableOfContentsVM.NextChapterCommand.CanExecute( null );
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void NextChapterExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM != null)
            {
                fVM.TableOfContentsVM.NextChapterCommand.Execute( null );
            }
        }

        #endregion

        #region Application Commands

        // Handles Ctrl+C and Ctrl+Insert
        private void CopyCanExecute( object sender, System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            // Can execute is true iff the active host has a selection
            if (fDashBookHost != null)
            {
                // For a DashBookHost, copy depends only on a selection; Copy DRM limits are
                // reported separately through CopyDRMStateChanged.
                e.CanExecute = fDashBookHost.HasSelection();
            }
            else if (fPictureBookHost != null)
            {
                e.CanExecute = fPictureBookHost.HasSelection();
            }
            else
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        // Handles Ctrl+C and Ctrl+Insert
        private void ApplicationCommandsCopy( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.CopySelectionClick( this, EventArgs.Empty );
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.CopySelectionClick( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Printing is enabled whenever PrintManager reports a valid printer, whatever the host;
        /// ApplicationCommandsPrint does nothing when there is no host.
        /// </summary>
        private void PrintCanExecute( object sender, System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = PrintManager.PrinterValid;
            e.Handled = true;
        }

        /// <summary>
        /// Page setup opens PrintManager's shared dialog, and the dialog's result is ignored here.
        /// </summary>
        private void PageSetupExecute( object sender, ExecutedRoutedEventArgs e )
        {
            PrintManager.PageSetupDlg.ShowDialog();
            e.Handled = true;
        }

        private void ApplicationCommandsPrint( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.Print();
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.Print();
            }

            e.Handled = true;
        }

        // User Command = ctrl + A
        // System Command = Edit Select All
        // Product Command = Select All from app menu
        //
        // CanExecute is true if the search text input has the focus.
        // We do not handle the selectAll event if the text input
        // is empty... the default behavior does what we want.
        private void SelectAllCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fSearch.IsFocused && (fSearch.Text.Length > 0))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
            else
            {
                // FocusManager is asked for the element focused within fNavView. Only a list item
                // whose DataContext is a NoteItemViewModel enables the command; in every other
                // case the event stays unhandled, so default Select All handling applies.
                ListViewItem item = FocusManager.GetFocusedElement( fNavView ) as ListViewItem;

                // if a notes list item is the focussed element,
                // we want to be select all for the notes list.
                if (item != null)
                {
                    NoteItemViewModel ni = item.DataContext as NoteItemViewModel;
                    if (ni != null)
                    {
                        e.CanExecute = true;
                        e.Handled = true;
                    }
                }
            }
        }

        private void ApplicationCommandsSelectAll( object sender, ExecutedRoutedEventArgs e )
        {
            if (fSearch.IsFocused && (fSearch.Text.Length > 0))
            {
                fSearch.Focus();
                fSearch.SelectAll();
                e.Handled = true;
            }
            else
            {
                // CanExecute has already limited this branch to a focused notes list item. The
                // loop climbs the visual tree from that item to its ListView and selects all of
                // its rows. If nothing is focused, p starts as null and the command stays
                // unhandled.
                ListViewItem item = FocusManager.GetFocusedElement( fNavView ) as ListViewItem;

                DependencyObject p = item;
                while ((p != null) && !(p is ListView))
                {
                    p = VisualTreeHelper.GetParent( p );
                }

                ListView l = p as ListView;
                if (l != null)
                {
                    l.SelectAll();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The Find command follows the search box's IsEnabled state; Handled is not set here.
        /// </summary>
        private void SearchCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = fSearch.IsEnabled;
        }

        /// <summary>
        /// If the pane is hidden, it is opened through the view model's ToggleNavigation command
        /// rather than by setting ShowNavigation directly, and then the search box gets focus.
        /// </summary>
        private void SearchCommandExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM != null && (ShowNavigation == false))
            {
                fVM.ToggleNavigation.Execute( null );
            }

            fSearch.Focus();
        }

        /// <summary>
        /// Copying notes requires a view model and a selected note.
        /// </summary>
        private void CopyNotesCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fVM == null)
                e.CanExecute = false;
            else
                e.CanExecute = (fVM.NotesListVM.CurrentItem != null);

            e.Handled = true;
        }

        private void CopyNotesExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM != null)
            {
                fVM.NotesListVM.CopyHighlightsCommand.Execute( null );
            }
        }
        #endregion

        #region Base Commands

        /// <summary>
        /// Shared CanExecute handler for commands that are always available.
        /// </summary>
        private void AlwaysCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// The new outline state is the opposite of the TOC view model's value. It is copied to the
        /// book and the host when a DashBookHost exists, and always to the TOC. Example: with
        /// ShowOutline false, all three become true. For a book that is not LormeFen, the command
        /// does nothing.
        /// </summary>
        private void ShowOutlineExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM == null)
                return;

            if (fVM.IsLormeFen)
            {
                bool newValue = !fVM.TableOfContentsVM.ShowOutline;
                if (fDashBookHost != null)
                {
                    fVM.LormeFen.ShowOutline = newValue;
                    fDashBookHost.ShowOutline = newValue;
                }
                fVM.TableOfContentsVM.ShowOutline = newValue;
            }
        }

        /// <summary>
        /// If the view model is neither kind, CanExecute keeps its default of false.
        /// </summary>
        private void CanShowPageNumbers( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fVM == null)
            {
                e.CanExecute = false;
            }
            else if (fVM.IsLormeFen)
            {
                e.CanExecute = fVM.LormeFen.HasPageNumbers;
            }
            else if (fVM.IsPictureBook)
            {
                e.CanExecute = fVM.PictureBook.HasPageNumbers;
            }

            e.Handled = true;
        }

        /// <summary>
        /// The TOC flag is flipped for both book kinds, but it is pushed to the host only for a
        /// DashBookHost.
        /// </summary>
        private void ShowPageNumbersExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM == null)
                return;

            fVM.TableOfContentsVM.ShowPageNumbers = !fVM.TableOfContentsVM.ShowPageNumbers;
            if (fDashBookHost != null)
            {
                fDashBookHost.ShowPageNumbers = fVM.TableOfContentsVM.ShowPageNumbers;
            }
        }


        private void MakeHighlightCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            // highlight commands are disabled in fast highlight mode,
            // otherwise they need a selection that allows highlights
            if (IsFastHighlightMode())
            {
                e.CanExecute = false;
            }
            else if (fDashBookHost != null)
            {
                bool hasSelection = fDashBookHost.HasSelection();
                bool wantsHighlightClick = fDashBookHost.AllowHighlights();

                // Both a selection and the host's AllowHighlights have to be true; a selection in
                // content that does not allow highlights leaves the command disabled.
                e.CanExecute = (hasSelection == true) && (wantsHighlightClick == true);
            }
            else if (fPictureBookHost != null)
            {
                e.CanExecute = fPictureBookHost.HasSelection();
            }
            else
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void MakeHighlightExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.MakeHighlightClick( this, EventArgs.Empty );
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.MakeHighlightClick( this, EventArgs.Empty );
            }
        }

        private void MakeNoteExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.MakeHighlightWithNoteClick( this, EventArgs.Empty );
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.MakeHighlightWithNoteClick( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// PDF books can always enter fast highlight mode, while Dash books follow AllowHighlights.
        /// Handled is not set.
        /// </summary>
        private void FastHighlightCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                e.CanExecute = fDashBookHost.AllowHighlights();
            }
            else if (fPictureBookHost != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// The command toggles the mode. Leaving fast mode needs no check. Entering it needs an
        /// active highlighter and first clears any existing selection, so only selections made
        /// afterwards become highlights through OnLormeFenSelectionHasChanged. With no active
        /// highlighter, the mode stays off.
        /// </summary>
        private void FastHighlightExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (IsFastHighlightMode())
            {
                SetFastHighlightMode( false );
            }
            else if (fVM != null && (fVM.HighlightersVM.ActiveHighlighter != null))
            {
                if (fDashBookHost != null && fDashBookHost.HasSelection())
                {
                    fDashBookHost.ClearSelection();
                }
                else if (fPictureBookHost != null && fPictureBookHost.HasSelection())
                {
                    fPictureBookHost.ClearSelection();
                }
                
                SetFastHighlightMode( true );
            }
            
            // This causes commands like make highlight and make highlight with note to
            // requery and update their UI to reflect the new state of the
            // SetFastHighlightMode(bool) call.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The pane is opened if needed and then switched to the TOC list. Handled is set only when
        /// a view model exists.
        /// </summary>
        private void ShowTOCExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM != null)
            {
                if (ShowNavigation == false)
                {
                    fVM.ToggleNavigation.Execute( null );
                }
                fVM.SelectedDataVM = fVM.TableOfContentsVM;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern as ShowTOCExecute, but it selects the notes list.
        /// </summary>
        private void ShowNotesExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fVM != null)
            {
                if (ShowNavigation == false)
                {
                    fVM.ToggleNavigation.Execute( null );
                }
                fVM.SelectedDataVM = fVM.NotesListVM;

                e.Handled = true;
            }
        }

        private void StartSpeakExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.StartSpeakClick( this, EventArgs.Empty );
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.StartSpeakClick( this, EventArgs.Empty );
            }

            // This causes commands like make highlight and make highlight with note to
            // requery and update their UI to reflect the new state of the
            // fDashBookHost.IsSpeaking
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Start and stop speaking exclude each other through IsSpeaking. With no host, both are
        /// disabled.
        /// </summary>
        private void StartSpeakCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                e.CanExecute = !fDashBookHost.IsSpeaking;
            }
            else if (fPictureBookHost != null)
            {
                e.CanExecute = !fPictureBookHost.IsSpeaking;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void StopSpeakExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.StopSpeakClick( this, EventArgs.Empty );
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.StopSpeakClick( this, EventArgs.Empty );
            }

            // This causes commands like make highlight and make highlight with note to
            // requery and update their UI to reflect the new state of the
            // fDashBookHost.IsSpeaking
            CommandManager.InvalidateRequerySuggested();
        }

        private void StopSpeakCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                e.CanExecute = fDashBookHost.IsSpeaking;
            }
            else if (fPictureBookHost != null)
            {
                e.CanExecute = fPictureBookHost.IsSpeaking;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Going to an outline works only for a DashBookHost. The dialog's view model is built with
        /// false here and with true in GoToPageExecute. A confirmed, non-null value is trimmed and
        /// passed to GoToOutline.
        /// </summary>
        private void GoToOutlineExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                GoToViewModel vm = new GoToViewModel( false );
                if (ViewManager.ShowGoToDialog( vm ) == true)
                {
                    if (vm.Value != null)
                    {
                        GoToOutline( vm.Value.Trim() );
                    }
                }
            }
        }

        /// <summary>
        /// Works for both host kinds. A cancelled dialog or a null value changes nothing, and
        /// GoToPage also ignores a value that is empty after trimming.
        /// </summary>
        private void GoToPageExecute( object sender, ExecutedRoutedEventArgs e )
        {
            GoToViewModel vm = new GoToViewModel( true );
            if (ViewManager.ShowGoToDialog( vm ) == true)
            {
                if (vm.Value != null)
                {
                    GoToPage( vm.Value.Trim() );
                }
            }
        }

        /// <summary>
        /// Font size changes exist only for DashBookHost; PDF books keep both font commands
        /// disabled.
        /// </summary>
        private void CanLargerFontExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                e.CanExecute = fDashBookHost.CanIncreaseTextSize;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// The requery after resizing lets CanLargerFontExecute and CanSmallerFontExecute pick up a
        /// size limit the host may just have reached.
        /// </summary>
        private void LargerFontExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.IncreaseTextSize();
            }

            e.Handled = true;
            CommandManager.InvalidateRequerySuggested();
        }

        private void CanSmallerFontExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                e.CanExecute = fDashBookHost.CanDecreaseTextSize;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void SmallerFontExecute( object sender, ExecutedRoutedEventArgs e )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.DecreaseTextSize();
            }

            e.Handled = true;
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #endregion

        #region BookViewModel Accessors

        /// <summary>
        /// Returns false when no host exists; otherwise the active host reports the mode.
        /// </summary>
        public bool IsFastHighlightMode()
        {
            bool isInFastMode = false;

            if (fDashBookHost != null)
            {
                isInFastMode = fDashBookHost.IsFastHighlightModeActive();
            }
            else if (fPictureBookHost != null)
            {
                isInFastMode = fPictureBookHost.IsFastHighlightModeActive();
            }

            return isInFastMode;
        }

        /// <summary>
        /// Does nothing when no host exists, so setting the mode before the host is built has no
        /// effect.
        /// </summary>
        public void SetFastHighlightMode( bool value )
        {
            if (fDashBookHost != null)
            {
                fDashBookHost.SetFastHighlightMode( value );
            }
            else if (fPictureBookHost != null)
            {
                fPictureBookHost.SetFastHighlightMode( value );
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs only on the host's first Loaded, guarded by fHostLoading. It pushes the TOC's
        /// page-number and outline settings into the host and the book, places the TOC at the
        /// ItemElementID of a fresh bookmark, and copies the host's three view-mode flags into the
        /// view model.
        /// </summary>
        private void OnDashBookHostLoaded( object sender, RoutedEventArgs e )
        {
            if (fHostLoading && (fVM != null) && (fDashBookHost != null))
            {
                fHostLoading = false;
                fDashBookHost.ShowPageNumbers = fVM.TableOfContentsVM.ShowPageNumbers;
                fVM.LormeFen.ShowOutline = fVM.TableOfContentsVM.ShowOutline;
                fDashBookHost.ShowOutline = fVM.TableOfContentsVM.ShowOutline;
                
                MDashBookmark d = fDashBookHost.MakeBookmark();
                fVM.TableOfContentsVM.SetLocation( d.ItemElementID );

                fVM.IsBrowserView = fDashBookHost.BrowserView;
                fVM.IsColumnView = fDashBookHost.ColumnView;
                fVM.IsReadingView = fDashBookHost.ReadingView;

                // focus is lost
                Keyboard.Focus( fDashBookHost );
                // Keyboard focus and the logical focus of this control's focus scope are both set
                // to the host, so focus goes back to the book when the scope is reactivated.
                FocusManager.SetFocusedElement( FocusManager.GetFocusScope( this ), fDashBookHost );
            }
        }

        /// <summary>
        /// The TOC view model is cast to PictureBookTOCViewModel and given the PDF outline root
        /// before the location is set. The host's print and copy rights are copied into
        /// DRMNotifyVM. Note that the host's ReadingView maps to IsFacingPagesView.
        /// </summary>
        private void OnPictureBookHostLoaded( object sender, RoutedEventArgs e )
        {
            if (fHostLoading && (fVM != null) && (fPictureBookHost != null))
            {
                fHostLoading = false;

                PictureBookTOCViewModel pbTOC = fVM.TableOfContentsVM as PictureBookTOCViewModel;

                pbTOC.SetTOCRoot( fPictureBookHost.GetOutlineRoot() );
                fVM.TableOfContentsVM.SetLocation( fPictureBookHost.GetCurrentLocation() );

                fVM.DRMNotifyVM.PrintEnabled = fPictureBookHost.PrintEnabled;
                fVM.DRMNotifyVM.CopyEnabled = fPictureBookHost.CopyEnabled;

                fVM.IsContinuousView = fPictureBookHost.ContinuousView;
                fVM.IsSinglePageView = fPictureBookHost.SinglePageView;
                fVM.IsFacingPagesView = fPictureBookHost.ReadingView;
            }
        }

        // handle notifications from the books control.  The net effect
        // of all this is to show a tooltip.
        private void OnBookToolTipChanged( object sender, MToolTip tt )
        {
            // A null tooltip clears the text to an empty string. Otherwise the text is trimmed,
            // and it stays null if GetText returns null.
            if (tt == null)
            {
                fToolTipMgr.Text = string.Empty;
                return;
            }

            string dest = tt.GetText();
            if (dest != null)
            {
                dest = dest.Trim();
            }

            fToolTipMgr.Text = dest;
        }

        /// <summary>
        /// Catch search events from book and broadcast them to the application.
        /// </summary>
        private void OnSearchBook( object sender, SearchBookEventArgs sbea )
        {
            // Call this window if this content view has already been loaded
            // otherwise create a new window for the term
            if (fVM != null && fVM.URL.Equals( sbea.URL ))
            {
                // For the book already open here, only the search box text is set from the terms.
                // Any other URL opens a quick lookup instead.
                fSearch.Text = sbea.Terms.Content;
            }
            else
            {
                ViewManager.ShowQuickLookup( sbea.URL, sbea.Terms );
            }
        }

        /// <summary>
        /// The Dash host reports whether the copy limit has been exceeded, and the flag goes into
        /// DRMNotifyVM for display.
        /// </summary>
        private void OnLormeFenCopyDRMChanged( bool inExceeded )
        {
            if (fVM != null)
            {
                fVM.DRMNotifyVM.CopyDRMExceeded = inExceeded;
            }
        }

        /// <summary>
        /// When the move came from OnTOCLocationChanged (fSyncAction set), the TOC only syncs its
        /// chapter, so it does not reselect an item and raise LocationChanged again. Otherwise the
        /// TOC moves to the new location. The command requery then updates back, forward and
        /// chapter buttons.
        /// </summary>
        void OnPictureBookLocationChanged( MPDFLocation inLocation )
        {
            if (fVM != null)
            {
                if (fSyncAction)
                {
                    fVM.TableOfContentsVM.SyncChapter();
                }
                else
                {
                    fVM.TableOfContentsVM.SetLocation( inLocation );
                }

                // Notifies all commands that something relevant
                // to CanExecute may have changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// A negative ItemElementID, for example -1, is never passed to the TOC; otherwise this
        /// follows the same sync rule as the PDF location handler.
        /// </summary>
        private void OnRenderLocationChanged( object sender, MDashBookmark bm )
        {
            if (fVM != null && bm.ItemElementID >= 0)
            {
                if (fSyncAction)
                {
                    fVM.TableOfContentsVM.SyncChapter();
                }
                else
                {
                    fVM.TableOfContentsVM.SetLocation( bm.ItemElementID );
                }

                // Notifies all commands that something relevant
                // to CanExecute may have changed.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// This runs from host to view model: when the user changes the Dash view mode, the view
        /// model's three flags follow it.
        /// </summary>
        private void OnDashBookHostModeChanged( object sender, EventArgs e )
        {
            if (fVM != null)
            {
                fVM.IsBrowserView = fDashBookHost.BrowserView;
                fVM.IsColumnView = fDashBookHost.ColumnView;
                fVM.IsReadingView = fDashBookHost.ReadingView;
            }
        }

        /// <summary>
        /// This runs from view model to host: the first true flag in the order browser, column,
        /// reading is applied. If all three are false, the host is left unchanged.
        /// </summary>
        private void OnDashBookHostChanged( object sender, EventArgs e )
        {
            if (fVM == null || fDashBookHost == null)
                return;

            if (fVM.IsBrowserView)
            {
                fDashBookHost.BrowserView = true;
            }
            else if (fVM.IsColumnView)
            {
                fDashBookHost.ColumnView = true;
            }
            else if (fVM.IsReadingView)
            {
                fDashBookHost.ReadingView = true;
            }
        }

        /// <summary>
        /// Mirrors the PDF host's view mode into the view model, with ReadingView again mapped to
        /// IsFacingPagesView.
        /// </summary>
        private void OnPictureBookViewModeChanged()
        {
            if (fVM != null)
            {
                fVM.IsContinuousView = fPictureBookHost.ContinuousView;
                fVM.IsSinglePageView = fPictureBookHost.SinglePageView;
                fVM.IsFacingPagesView = fPictureBookHost.ReadingView;
            }
        }

        /// <summary>
        /// The changed value is not used; any selection change just makes command availability be
        /// checked again.
        /// </summary>
        private void OnPictureBookSelectionChanged( bool inHasSelectionChanged )
        {
            // Notifies all commands that something relevant
            // to CanExecute may have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The first true flag in the order continuous, facing pages, single page is applied to the
        /// PDF host. If all are false, nothing changes.
        /// </summary>
        private void OnPictureBookViewChanged( object sender, EventArgs e )
        {
            if (fVM == null || fPictureBookHost == null)
                return;

            if (fVM.IsContinuousView)
            {
                fPictureBookHost.ContinuousView = true;
            }
            else if (fVM.IsFacingPagesView)
            {
                fPictureBookHost.ReadingView = true;
            }
            else if (fVM.IsSinglePageView)
            {
                fPictureBookHost.SinglePageView = true;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Created once and cached in fHomeCommand, so every binding gets the same RelayCommand
        /// instance.
        /// </summary>
        public ICommand HomeCommand
        {
            get
            {
                if (fHomeCommand == null)
                    fHomeCommand = new RelayCommand( param => BookHome() );

                return fHomeCommand;
            }
        }

        /// <summary>
        /// Lazily created like HomeCommand; the same pattern holds for the three other
        /// note-ordering commands below.
        /// </summary>
        public ICommand NotesOrderByLastModifiedCommand
        {
            get
            {
                if (fNotesOrderByLastModifiedCommand == null)
                    fNotesOrderByLastModifiedCommand = new RelayCommand( param => ShowNotesOrderByLastModified() );

                return fNotesOrderByLastModifiedCommand;
            }
        }

        /// <summary>
        /// Switches the pane to the notes list before sorting, so the sort is visible. Without a
        /// view model nothing happens; the three other order helpers differ only in the sort
        /// command they run.
        /// </summary>
        private void ShowNotesOrderByLastModified()
        {
            if (fVM != null)
            {
                // always make the user decide to sort the notes view
                fVM.SelectedDataVM = fVM.NotesListVM;

                // set the proper toggle state > sorted by last modified
                fVM.NotesListVM.SortByLastModifiedCommand.Execute( null );
            }

        }

        public ICommand NotesOrderByBookOrderCommand
        {
            get
            {
                if (fNotesOrderByBookOrderCommand == null)
                    fNotesOrderByBookOrderCommand = new RelayCommand( param => ShowNotesOrderByBookOrder() );

                return fNotesOrderByBookOrderCommand;
            }
        }

        private void ShowNotesOrderByBookOrder()
        {
            if (fVM != null)
            {
                // always make the user decide to sort the notes view
                fVM.SelectedDataVM = fVM.NotesListVM;

                // set the proper toggle state > sorted by book order
                fVM.NotesListVM.SortByBookOrderCommand.Execute( null );
            }

        }

        public ICommand NotesOrderByHighlighterCommand
        {
            get
            {
                if (fNotesOrderByHighlighterCommand == null)
                    fNotesOrderByHighlighterCommand = new RelayCommand( param => ShowNotesOrderByHighlighter() );

                return fNotesOrderByHighlighterCommand;
            }
        }

        private void ShowNotesOrderByHighlighter()
        {
            if (fVM != null)
            {
                // always make the user decide to sort the notes view
                fVM.SelectedDataVM = fVM.NotesListVM;

                // set the proper toggle state > sorted by highlighter
                fVM.NotesListVM.SortByHighlighterCommand.Execute( null );
            }
        }

        public ICommand NotesOrderByNoteCommand
        {
            get
            {
                if (fNotesOrderByNoteCommand == null)
                    fNotesOrderByNoteCommand = new RelayCommand( param => ShowNotesOrderByNote() );

                return fNotesOrderByNoteCommand;
            }
        }

        private void ShowNotesOrderByNote()
        {
            if (fVM != null)
            {
                // always make the user decide to sort the notes view
                fVM.SelectedDataVM = fVM.NotesListVM;

                // set the proper toggle state > sorted by note
                fVM.NotesListVM.SortByNoteCommand.Execute( null );
            }
        }

        #endregion Commands

        #region Command Implementations

        #region nav

        // NavBack and NavForward move bookmarks between the back
        // and forward stacks.  Any new location change clears the
        // forward stack.

        private void ShowBookmark( MDashBookmark bm )
        {
            // The bookmark is wrapped in a SectionInfo along with its section element ID, so
            // ShowSection can choose between loading the section and scrolling within it.
            SectionInfo si = new SectionInfo();
            si.SectionID = bm.SectionElementID;
            si.Bookmark = bm;

            ShowSection( si );
        }

        private void SetBookmark()
        {
            // Records the current Dash position just before a jump. Nothing is recorded while
            // fNavAction is set, which covers NavBack, NavForward and GoToInitialLocation, or when
            // no view model exists.
            if (fNavAction || (fVM == null))
                return;

            MDashBookmark bm = fDashBookHost.MakeBookmark();

            // A null or invalid bookmark leaves both stacks unchanged.
            if (bm == null || (bm.IsValid() == false))
                return;

            // when the user performs any location changing function,
            // we clear the pointers to pages that could be navigated
            // forward to.
            fForwardStack.Clear();
            // Any new jump empties the forward stack. Example: with back [A,B], forward [C] and a
            // jump from D, back becomes [A,B,D] and forward becomes empty.
            fBackStack.Push( bm );
        }

        /// <summary>
        /// For a PDF book, history belongs to the host, and fJumpForward is set so the next Jump
        /// goes forward.
        /// </summary>
        private void NavBack()
        {
            if (fPictureBookHost != null)
            {
                fPictureBookHost.Back();
                fJumpForward = true;

                // This causes commands like GoForward and GoBack to requery and
                // update their UI to reflect new back and forward states.
                CommandManager.InvalidateRequerySuggested();
            }
            else
            {
                // Dash path: pop the target, push the current position onto the forward stack,
                // then show the target with fNavAction set, so no SetBookmark reached during the
                // move adds an entry. Example: back [A,B] while at C gives back [A], forward [C],
                // and B is shown.
                if ((fBackStack.Count == 0) || (fVM == null))
                    return;

                MDashBookmark newBM = (MDashBookmark)fBackStack.Pop();

                // force cache of other end of spectrum
                MDashBookmark oldBM = fDashBookHost.MakeBookmark();
                if (oldBM != null && oldBM.IsValid())
                {
                    fForwardStack.Push( oldBM );
                    fJumpForward = true;
                }

                fNavAction = true;

                ShowBookmark( newBM );

                fNavAction = false;
            }
        }

        /// <summary>
        /// PDF history availability comes from the host; Dash history needs a non-empty back stack
        /// and a view model.
        /// </summary>
        private bool CanNavBack()
        {
            if (fPictureBookHost != null)
            {
                return fPictureBookHost.CanGoBack;
            }
            else
            {
                return ((fBackStack.Count > 0) && (fVM != null));
            }
        }

        /// <summary>
        /// Mirror of NavBack. fJumpForward is cleared so the next Jump goes back. Example: back
        /// [A], forward [C] while at B gives back [A,B], forward [], and C is shown.
        /// </summary>
        private void NavForward()
        {
            if (fPictureBookHost != null)
            {
                fPictureBookHost.Forward();
                fJumpForward = false;

                // This causes commands like GoForward and GoBack to requery and
                // update their UI to reflect new back and forward states.
                CommandManager.InvalidateRequerySuggested();
            }
            else
            {
                if (fForwardStack.Count == 0)
                    return;

                MDashBookmark newBM = (MDashBookmark)fForwardStack.Pop();

                // force cache of other end of spectrum
                MDashBookmark oldBM = fDashBookHost.MakeBookmark();
                if (oldBM != null && oldBM.IsValid())
                {
                    fBackStack.Push( oldBM );
                    fJumpForward = false;
                }

                fNavAction = true;

                ShowBookmark( newBM );

                fNavAction = false;
            }
        }

        private bool CanNavForward()
        {
            if (fPictureBookHost != null)
            {
                return fPictureBookHost.CanGoForward;
            }
            else
            {
                return ((fForwardStack.Count > 0) && (fVM != null));
            }
        }

        // anything to go back and forward to

        private void Jump()
        {
            // After NavBack, fJumpForward is true, so Jump goes forward; after NavForward it is
            // false, so Jump goes back. Repeated jumps therefore alternate between two positions.
            // If the preferred direction is not possible, Jump falls back to going back.
            if (fJumpForward == true && CanNavForward())
            {
                NavForward();
            }
            else if (CanNavBack())
            {
                NavBack();
            }
        }

        private bool CanJump()
        {
            // Must use the same rule as Jump so the command is enabled exactly when Jump has
            // something to do.
            return ((fJumpForward == true && CanNavForward()) || CanNavBack());
        }
        #endregion

        /// <summary>
        /// Restore the size and content of the window
        /// </summary>
        public void SetPersistState( PersistState ps )
        {
            // Keeps the PersistState and subscribes to its load and save events.
            // GoToInitialLocation also reads the saved "Bookmark" from fStateInfo when
            // AutoBookmark is on.
            fStateInfo = ps;
            fStateInfo.LoadStateEvent += new PersistStateDelegate( OnRestoreState );
            fStateInfo.SaveStateEvent += new PersistStateDelegate( OnSaveState );
        }

        private void OnSaveState( object sender, EventArgs ea )
        {
            // Without a view model, nothing is written.
            if (fVM == null)
            {
                return;
            }

            fStateInfo.SetValue( "ShowNav", ShowNavigation );
            fStateInfo.SetValue( "ShowToolbar", fVM.ShowToolbar );

            // A hidden pane has a zero-width column, so the width stored before hiding
            // (fCurrentValue) is saved instead. Example: a pane hidden at 220 pixels saves Split1
            // = 220. The cast to int drops any fraction.
            int navWidth = (int)fNavColumn.Width.Value;
            if (navWidth <= 0)
            {
                navWidth = (int)fCurrentValue.Value;
            }

            fStateInfo.SetValue( "Split1", navWidth );
            fStateInfo.SetValue( "ShowPageNumbers", fVM.TableOfContentsVM.ShowPageNumbers );
            fStateInfo.SetValue( "ShowOutline", fVM.TableOfContentsVM.ShowOutline );

            // A Dash book saves its PageConfig string, and its bookmark only when
            // IsValidBookBookmark passes.
            if (fDashBookHost != null)
            {
                fStateInfo.SetValue( "savedpagelayout", fDashBookHost.PageConfig );
                MDashBookmark bookmark = fDashBookHost.MakeBookmark();
                if (bookmark != null && bookmark.IsValidBookBookmark())
                {
                    fStateInfo.SetValue( "Bookmark", bookmark );
                }
            }

            if (fPictureBookHost != null)
            {
                // The PDF layout is saved as one of three names, with ContinuousView checked first
                // and anything else stored as FacingPages. These are names OnRestoreState
                // recognises; a null or empty location is not saved.
                string view = null;
                if (fPictureBookHost.ContinuousView)
                {
                    view = "ContinuousView";
                }
                else if (fPictureBookHost.SinglePageView)
                {
                    view = "SinglePages";
                }
                else
                {
                    view = "FacingPages";
                }

                fStateInfo.SetValue( "savedpagelayout", view );
                MPDFLocation location = fPictureBookHost.GetCurrentLocation();
                if (location != null && !location.IsEmpty())
                {
                    fStateInfo.SetValue( "Bookmark", location );
                }
            }

            // Any visible book tooltip is hidden when state is saved.
            fToolTipMgr.Hide();
        }

        private void OnRestoreState( object sender, EventArgs ea )
        {
            if (fVM == null)
                return;

            // The saved width goes into fCurrentValue, falling back to the current column width.
            // It is applied to the column only while the pane is shown; otherwise
            // ShowNavigationChanged uses it when the pane opens.
            fCurrentValue = new GridLength( fStateInfo.GetIntValue( "Split1", (int)fNavColumn.Width.Value ) );

            if (ShowNavigation)
            {
                fNavColumn.Width = fCurrentValue;
            }

            // The pane state is changed through the view model's toggle only when the saved value
            // differs from the current one, since calling the toggle unconditionally would flip a
            // pane that is already correct.
            bool isShowing = fStateInfo.GetBooleanValue( "ShowNav", true );
            if (isShowing != ShowNavigation)
            {
                fVM.ToggleNavigation.Execute( null );
            }

            fVM.ShowToolbar = fStateInfo.GetBooleanValue( "ShowToolbar", true );

            fVM.TableOfContentsVM.ShowPageNumbers = fStateInfo.GetBooleanValue( "ShowPageNumbers", fVM.TableOfContentsVM.ShowPageNumbers );
            fVM.TableOfContentsVM.ShowOutline = fStateInfo.GetBooleanValue( "ShowOutline", fVM.TableOfContentsVM.ShowOutline );

            // An empty saved layout falls back to a viewer preference: DefaultPageLayout for Dash
            // books and DefaultPictureBookPageLayout for PDF books.
            string viewMode = fStateInfo.GetStringValue( "savedpagelayout", string.Empty );
            if (fDashBookHost != null)
            {
                fDashBookHost.ShowPageNumbers = fVM.TableOfContentsVM.ShowPageNumbers;

                if (string.IsNullOrEmpty( viewMode ))
                {
                    viewMode = MViewerPrefs.Instance.GetStringValue( "DefaultPageLayout", string.Empty );
                }

                fDashBookHost.PageConfig = viewMode;
            }

            if (fPictureBookHost != null)
            {
                // user didn't have anything saved for this book, have
                // them start with what they had last for PictureBooks
                if (string.IsNullOrEmpty( viewMode ))
                {
                    viewMode = MViewerPrefs.Instance.GetStringValue( "DefaultPictureBookPageLayout", string.Empty );

                }

                // SinglePages selects single-page view, ReadingView or FacingPages select facing
                // pages, and any other value, including empty, selects continuous view.
                if (viewMode.Equals( "SinglePages" ))
                {
                    fPictureBookHost.SinglePageView = true;
                }
                else if ( viewMode.Equals( "ReadingView" ) ||
                          viewMode.Equals( "FacingPages" ) )
                {
                    fPictureBookHost.ReadingView = true;
                }
                else
                {
                    // This is the default PictureBook setting
                    fPictureBookHost.ContinuousView = true;
                }
            }
        }

        #endregion Command Handlers

        #region Public Methods

        /// <summary>
        /// Shows the SectionInfo within the DashBookHost
        /// </summary>
        /// <param name="si">The SectionInfo</param>
        public void ShowSection( SectionInfo si )
        {
            // Dash books only.
            if (fVM == null || fDashBookHost == null)
                return;

            try
            {
                // if section ID isn't set, set it to the first section
                if (si.SectionID <= 0)
                {
                    // A SectionID of 0 or less means the first section. Example: SectionID 0 is
                    // shown as section 1.
                    si.SectionID = 1;
                }

                // show notes when an annotation is supposed to come up
                if (si.Annotation != null)
                {
                    // A SectionInfo that carries an annotation brings the notes list forward.
                    if (fVM.SelectedDataVM != fVM.NotesListVM)
                    {
                        fVM.SelectedDataVM = fVM.NotesListVM;
                    }
                }

                // The section is fully reloaded when it differs from the current one, when
                // AnnotationFound is false, or when the bookmark is an XML bookmark. The view
                // model and host both get the new SectionInfo, and the current search results are
                // applied again to it.
                if (fVM.SectionInfo.SectionID != si.SectionID
                    || (si.AnnotationFound == false)
                    || ((si.Bookmark != null) && si.Bookmark.IsXMLBookmark()))
                {
                    // update the view model's section info, the
                    // host's section info, and selecte the correct element
                    fVM.SectionInfo = si;
                    fDashBookHost.SetSection( si );

                    // reset the search highlights
                    fDashBookHost.SetSearchResults( fVM.TableOfContentsVM.LormeFenSearchResults );
                }
                else
                {
                    // scroll to the highlight or the element id specified
                    if (si.ElementID >= 0)
                    {
                        // Same section: scroll within it. The order of preference is ElementID,
                        // then processing instruction, then annotation, then bookmark, and a
                        // negative ID skips its choice. Example: ElementID -1 and
                        // ProcessingInstructionID 5 call ShowProcessingInstruction(5).
                        fDashBookHost.ShowElement( si.ElementID );
                    }
                    else if (si.ProcessingInstructionID >= 0)
                    {
                        fDashBookHost.ShowProcessingInstruction( si.ProcessingInstructionID );
                    }
                    else if (si.Annotation != null)
                    {
                        fDashBookHost.ShowAnnotation( si.Annotation );
                    }
                    else if (si.Bookmark != null)
                    {
                        fDashBookHost.ShowBookmark( si.Bookmark );
                    }
                }

                // allows command buttons to update
                // based upon the contents of UI state
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception e)
            {
                // Exceptions are written to the trace when Constants.TSwitch.TraceError is on and
                // then swallowed, so callers never see a navigation error; the other GoTo methods
                // below handle exceptions the same way.
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        /// <summary>
        /// go to a location specified by an activated hyperlink
        /// </summary>
        /// <param name="inLink">inLink</param>
        public void GoToLink( MVSTILink inLink )
        {
            // Too early to navigate, so a copy of the link is stored in fLink. GoToInitialLocation
            // replays it after fLoading has been cleared, so the replay takes the normal path
            // below.
            if (fLoading || (fVM == null))
            {
                fLink = new MVSTILink( inLink );
                return;
            }

            try
            {
                if (fDashBookHost != null)
                {
                    SectionInfo si = fVM.LormeFen.GetSection( inLink );
                    SectionInfo unresolved = new SectionInfo();

                    // If GetSection returns a value equal to a newly built SectionInfo, nothing is
                    // shown.
                    if (!unresolved.Equals( si ))
                    {
                        ShowSection( si );
                    }
                }
                else if (fPictureBookHost != null)
                {
                    // For PDF books the order of preference is ElementID, annotation, page label,
                    // then PageID, with -1 meaning an ID is not set. Both IDs go through
                    // GoToElement, which treats them as page indexes.
                    if (inLink.ElementID != -1)
                    {
                        GoToElement( inLink.ElementID );
                    }
                    else
                    {
                        MAnnotation a = inLink.Annotation;
                        if (a != null)
                        {
                            GoToAnnotation( a );
                        }
                        else
                        {
                            string s = inLink.Page;
                            if (s != null)
                            {
                                GoToPage( s );
                            }
                            else
                            {
                                int pageID = inLink.PageID;
                                if (pageID != -1)
                                {
                                    GoToElement( pageID );
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        public void GoToElement( int inElementID )
        {
            if (fVM == null)
                return;

            try
            {
                // The branch is chosen by book kind: a LormeFen book records a back bookmark and
                // maps the element to its section; a PDF book uses the number directly as a page
                // index.
                if (fVM.IsLormeFen)
                {
                    SetBookmark();

                    SectionInfo si = fVM.LormeFen.GetSectionForElementID( inElementID );
                    ShowSection( si );
                }
                else if (fPictureBookHost != null)
                {
                    fPictureBookHost.GoToPageIndex( inElementID );
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        /// <summary>
        /// Resolves a string ID, as carried by POINTER links, to a section. It requires a
        /// DashBookHost.
        /// </summary>
        public void GoToID( string inID )
        {
            if (fVM == null || fDashBookHost == null)
                return;

            try
            {
                SetBookmark();

                SectionInfo si = fVM.LormeFen.GetSectionForID( inID );
                ShowSection( si );
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        public void GoToAnnotation( MAnnotation a )
        {
            if (fVM == null)
                return;

            try
            {
                // always open the book in notes
                if (fVM.SelectedDataVM != fVM.NotesListVM)
                    fVM.SelectedDataVM = fVM.NotesListVM;

                // For Dash books, the section is looked up before SetBookmark records the position
                // being left; PDF books let the host find the annotation.
                if (fVM.IsLormeFen)
                {
                    SectionInfo si =
                        fVM.LormeFen.GetSectionForAnnotation( a );

                    SetBookmark();
                    ShowSection( si );
                }
                else if (fPictureBookHost != null)
                {
                    fPictureBookHost.GoToAnnotation( a );
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        public void GoToOutline( string val )
        {
            // Outline navigation needs a DashBookHost and a non-empty value.
            if (fVM == null || fDashBookHost == null || string.IsNullOrEmpty( val ))
                return;

            try
            {
                SectionInfo si =
                    fVM.LormeFen.GetSectionForOutline( val );

                SetBookmark();
                ShowSection( si );
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        public void GoToPage( string val )
        {
            if (fVM == null || string.IsNullOrEmpty( val ))
                return;

            try
            {
                // For Dash books, the page label is mapped to a section here; for PDF books the
                // host resolves the label itself.
                if (fVM.IsLormeFen)
                {
                    SectionInfo si =
                        fVM.LormeFen.GetSectionForPage( val );

                    SetBookmark();
                    ShowSection( si );
                }
                else if (fPictureBookHost != null)
                {
                    fPictureBookHost.GoToPageLabel( val );
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        public void BookHome()
        {
            if (fVM == null)
                return;

            try
            {
                // Dash books show a new SectionInfo, which ShowSection sends to section 1 when its
                // SectionID is 0 or less. PDF books go to page index 0. Both go through the normal
                // history rules, and PDF uses the host's history.
                if (fDashBookHost != null)
                {
                    SetBookmark();
                    ShowSection( new SectionInfo() );
                }
                else if (fPictureBookHost != null)
                {
                    fPictureBookHost.GoToPageIndex( 0 );
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        public void ShowFigure( MFigure fig )
        {
            // dashbook has the book reference
            try
            {
                // Only a DashBookHost can show a figure; for PDF books this call does nothing.
                if (fDashBookHost != null)
                {
                    fDashBookHost.ShowFigure( fig );
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf( Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions );
            }
        }

        #endregion

        #region Private Methods

        private void InitBookView()
        {
            // A control keeps its first host for its whole life. A second BookViewModel does not
            // rebuild the host.
            if (fDashBookHost != null || fPictureBookHost != null)
            {
                return;
            }

            if (fVM != null)
            {
                if (fVM.IsLormeFen)
                {
                    // The cover layout is built from the LormeFen book for Dash books and from
                    // PictureBook for everything else.
                    fCoverView.SimpleLayout = MCoverViewLayout.Create( fVM.LormeFen );
                }
                else
                {
                    fCoverView.SimpleLayout = MCoverViewLayout.Create( fVM.PictureBook );
                }

                // ToggleCover flips whatever visibility fCoverView has at this point and updates
                // the button to match.
                ToggleCover();

                if (fVM.IsLormeFen)
                {
                    // The Dash host is created with MDashViewKind.Book. Besides the shared events,
                    // it subscribes to link activation, which the PDF host does not. The view
                    // model's ViewChanged is sent to the Dash-specific handler.
                    fDashBookHost = new DashBookHost( fVM.LormeFen,
                                                      MDashViewKind.Book );
                    fDashBookHost.Name = "BookContentDashView";

                    fBookBorder.Child = fDashBookHost;

                    fDashBookHost.Loaded += new RoutedEventHandler( OnDashBookHostLoaded );

                    fDashBookHost.HasSelectionChanged += new EventHandler<EventArgs>( OnLormeFenSelectionHasChanged );
                    fDashBookHost.ViewModeChanged += new EventHandler<EventArgs>( OnDashBookHostModeChanged );
                    fDashBookHost.ViewerLocationChanged += new DashBookHost.LocationChangedHandler( OnRenderLocationChanged );
                    fDashBookHost.CopyDRMStateChanged += new DashBookHost.DRMStateChangedHandler( OnLormeFenCopyDRMChanged );
                    fDashBookHost.SearchBook += new EventHandler<SearchBookEventArgs>( OnSearchBook );
                    fDashBookHost.ToolTipChanged += new DashBookHost.ToolTipEventHandler( OnBookToolTipChanged );
                    fDashBookHost.ActivateLink += new DashBookHost.LinkEventHandler( OnActivateLink );

                    fVM.ViewChanged += new EventHandler( OnDashBookHostChanged );
                }
                else if (fVM.IsPictureBook)
                {
                    // The PDF host subscribes to the same kinds of events through its own delegate
                    // types, and ViewChanged is sent to the PDF view-mode handler.
                    fPictureBookHost = new PDFBookHost( fVM.PictureBook );
                    fBookBorder.Child = fPictureBookHost;

                    fPictureBookHost.Loaded += new RoutedEventHandler( OnPictureBookHostLoaded );

                    fPictureBookHost.HasSelectionChanged += new PDFBookHost.HasSelectionChangedHandler( OnPictureBookSelectionChanged );
                    fPictureBookHost.ViewModeChanged += new PDFBookHost.ViewModeChangedHandler( OnPictureBookViewModeChanged );
                    fPictureBookHost.ViewerLocationChanged += new PDFBookHost.LocationChangedHandler( OnPictureBookLocationChanged );
                    fPictureBookHost.CopyDRMStateChanged += new PDFBookHost.DRMStateChangedHandler( OnPictureBookCopyDRMChanged );
                    fPictureBookHost.SearchBook += new PDFBookHost.SearchBookEventHandler( OnSearchBook );
                    fPictureBookHost.ToolTipChanged += new PDFBookHost.ToolTipEventHandler( OnBookToolTipChanged );

                    fVM.ViewChanged += new EventHandler( OnPictureBookViewChanged );
                }

                // These four subscriptions connect the navigation lists to the GoTo methods for
                // either host kind.
                fVM.TableOfContentsVM.LocationChanged += new EventHandler<EventArgs>( OnTOCLocationChanged );
                fVM.FigureListVM.PropertyChanged += new PropertyChangedEventHandler( OnFigurePropertyChanged );
                fVM.TermsListVM.ShowTerm += new EventHandler<EventArgs>( OnShowTerm );
                fVM.NotesListVM.PropertyChanged += new PropertyChangedEventHandler( OnNotesPropertyChanged );
            }
        }

        /// <summary>
        /// Same handling as for the Dash host: the copy-limit state goes into DRMNotifyVM.
        /// </summary>
        private void OnPictureBookCopyDRMChanged( bool inExceeded )
        {
            if (fVM != null)
            {
                fVM.DRMNotifyVM.CopyDRMExceeded = inExceeded;
            }
        }

        /// <summary>
        /// Visibility, image and automation name change together, so the button always names and
        /// shows the action it will perform next; while the cover is visible, it reads HideCover.
        /// </summary>
        private void ToggleCover()
        {
            if (fCoverView.Visibility == Visibility.Collapsed)
            {
                fCoverView.Visibility = Visibility.Visible;
                fToggleCoverImage.Source = ImageResource.Instance.HideCover;
                fToggleCoverImage.SetValue( AutomationProperties.NameProperty, UIAssets.GetString( "HideCover" ) );
                fToggleCoverButton.SetValue( AutomationProperties.NameProperty, UIAssets.GetString( "HideCover" ) );
            }
            else
            {
                fCoverView.Visibility = Visibility.Collapsed;
                fToggleCoverImage.Source = ImageResource.Instance.ShowCover;
                fToggleCoverImage.SetValue( AutomationProperties.NameProperty, UIAssets.GetString( "ShowCover" ) );
                fToggleCoverButton.SetValue( AutomationProperties.NameProperty, UIAssets.GetString( "ShowCover" ) );
            }
        }

        private void GoToInitialLocation()
        {
            // fNavAction is set for the whole placement so it creates no back entry. The pending
            // link wins; otherwise, when AutoBookmark is on, the saved "Bookmark" is used.
            fNavAction = true;
            if (!IsDefaultLocation( fLink ))
            {
                GoToLink( fLink );
            }
            else if (MViewerPrefs.Instance.AutoBookmark)
            {
                if (fDashBookHost != null)
                {
                    MDashBookmark bm = fStateInfo.GetDashBookmark( "Bookmark" );
                    // A saved Dash bookmark is used only if IsValidBookBookmark passes; a saved
                    // PDF location is passed to the host without a check.
                    if (bm.IsValidBookBookmark())
                    {
                        SectionInfo si = new SectionInfo();
                        si.SectionID = bm.SectionElementID;
                        si.Bookmark = bm;
                        ShowSection( si );
                    }
                }
                else if (fPictureBookHost != null)
                {
                    MPDFLocation l = fStateInfo.GetPDFBookmark( "Bookmark" );
                    fPictureBookHost.GoToLocation( l );
                }
            }

            // Never allow the UI to get in a state where it can not navigate...
            // if they didn't give us a reason to be anywhere, we go to the first element, like TOC does
            if (fVM != null && fVM.TableOfContentsVM.CurrentItem == null && fVM.TableOfContentsVM.RootItems != null && fVM.TableOfContentsVM.RootItems.Count > 0)
            {
                // When nothing has selected a TOC item, the first root item is chosen and marked
                // selected, so the TOC always has a current item to navigate from.
                fVM.TableOfContentsVM.CurrentItem = fVM.TableOfContentsVM.RootItems[0];
                fVM.TableOfContentsVM.CurrentItem.IsSelected = true;
            }
            fNavAction = false;
        }

        #endregion

        #region Helper Methods

        // Default link is nil or all members are default...
        private bool IsDefaultLocation( MVSTILink link )
        {
            // find out if any of the accessors have values
            if (link == null)
            {
                return true;
            }
            else if (link.ElementID != -1)
            {
                // Any field that is set makes the link non-default: an ElementID other than -1, a
                // non-empty Page, ID or Outline, a PageID of 0 or more, or an annotation. Example:
                // ElementID -1 with PageID 0 returns false, because page ID 0 counts as set.
                return false;
            }
            else if (!string.IsNullOrEmpty( link.Page ))
            {
                return false;
            }
            else if (link.PageID >= 0)
            {
                return false;
            }
            else if (link.Annotation != null)
            {
                return false;
            }
            else if (!string.IsNullOrEmpty( link.ID ))
            {
                return false;
            }
            else if (!string.IsNullOrEmpty( link.Outline ))
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// UI Automation clients see this control through BookContentViewAutomationPeer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BookContentViewAutomationPeer( this );
        }

        #region Private Fields

        /// <summary>
        /// InitBookView creates at most one of these two hosts, according to the book kind, and
        /// OnParentWindowClosed disposes and clears whichever exists. Most handlers pick their
        /// action by checking which one is non-null.
        /// </summary>
        private DashBookHost fDashBookHost;
        private PDFBookHost fPictureBookHost;

        /// <summary>
        /// Shows the text that book hosts report through ToolTipChanged.
        /// </summary>
        private ToolTipManager fToolTipMgr;

        /// <summary>
        /// History of MDashBookmark values for Dash books only; PDF books use the host's own back
        /// and forward.
        /// </summary>
        private Stack fBackStack;
        private Stack fForwardStack;

        private BookViewModel fVM;

        /// <summary>
        /// Direction for Jump: true after NavBack, false after NavForward.
        /// </summary>
        private bool fJumpForward;
        /// <summary>
        /// While true, SetBookmark records nothing; it is set during initial placement and history
        /// moves.
        /// </summary>
        private bool fNavAction;
        /// <summary>
        /// True while OnTOCLocationChanged moves the host, so host location events only sync the
        /// TOC chapter.
        /// </summary>
        private bool fSyncAction;

        /// <summary>
        /// One-time guards for the control's Loaded handler and the host's Loaded handler.
        /// </summary>
        private bool fLoading;
        private bool fHostLoading;

        /// <summary>
        /// A link stored by GoToLink until GoToInitialLocation can apply it; it is disposed when
        /// the window closes.
        /// </summary>
        private MVSTILink fLink;

        /// <summary>
        /// fCurrentValue keeps the pane width while the pane is hidden or before restore applies
        /// it; fZeroLength is the width used to collapse the pane.
        /// </summary>
        private GridLength fZeroLength = new GridLength( 0.0 );
        private GridLength fCurrentValue;

        /// <summary>
        /// Lazily created commands returned by the public ICommand properties.
        /// </summary>
        private RelayCommand fHomeCommand;
        private RelayCommand fNotesOrderByLastModifiedCommand;
        private RelayCommand fNotesOrderByBookOrderCommand;
        private RelayCommand fNotesOrderByHighlighterCommand;
        private RelayCommand fNotesOrderByNoteCommand;

        /// <summary>
        /// Set by SetPersistState; read by save, restore and GoToInitialLocation.
        /// </summary>
        private PersistState fStateInfo;

        #endregion
    }
}
