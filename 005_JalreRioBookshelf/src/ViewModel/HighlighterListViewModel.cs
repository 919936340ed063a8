/*
 * Keeps a bindable list of the user's own highlighters and tracks which one is active, mirroring
 * that choice to and from the viewer preferences. The list is rebuilt from the marker store at
 * construction and after every marker add, change or remove notification. Each rebuild creates
 * fresh view models and reselects the one whose ID matches the store's active marker. Selection
 * flows both ways: setting ActiveHighlighter writes its ID into the preferences, and a preference
 * selection event looks that ID up in the list and sets ActiveHighlighter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;


using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm.WeakEvents;


namespace JalreRio.Bookshelf.ViewModel
{
    /// <summary>
    /// All the status information about a highlighter.
    /// </summary>
    public class HighlighterListViewModel : ViewModelBase
    {
        private   ObservableCollection<HighlighterViewModel> fHighlighters  = new ObservableCollection<HighlighterViewModel>();

        private static readonly PropertyChangedEventArgs sfActiveHighlighterChangedEventArgs     = ObservableHelper.CreateArgs<HighlighterListViewModel>(x => x.ActiveHighlighter);
        private HighlighterViewModel    fActiveHighlighter  = null;

        private static readonly PropertyChangedEventArgs sfActiveHighlighterNameChangedEventArgs     = ObservableHelper.CreateArgs<HighlighterListViewModel>(x => x.ActiveHighlighterName);

        public HighlighterListViewModel()
        {
            LoadList();
            
            // Each handler is wrapped by MakeWeak, together with a lambda that removes the wrapper
            // from the same event. All three marker events simply rebuild the whole list.
            MarkersObserver.Instance.MarkerAdded   +=  EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterAdded, (eh) => MarkersObserver.Instance.MarkerAdded -= eh);
            MarkersObserver.Instance.MarkerChanged += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterChanged, (eh) => MarkersObserver.Instance.MarkerChanged -= eh);
            MarkersObserver.Instance.MarkerRemoved += EventHandlerUtils.MakeWeak<MarkerEventArgs>(OnHighlighterRemoved, (eh) => MarkersObserver.Instance.MarkerRemoved -= eh);

            PreferencesObserver.Instance.MarkerSelected += EventHandlerUtils.MakeWeak<System.EventArgs>(OnHighlighterSelected, (eh) => PreferencesObserver.Instance.MarkerSelected -= eh);
        }

        void OnHighlighterRemoved(Object sender, MarkerEventArgs mea)
        {
            LoadList();
        }
        void OnHighlighterChanged(Object sender, MarkerEventArgs mea)
        {
            LoadList();
        }
        void OnHighlighterAdded(Object sender, MarkerEventArgs mea)
        {
            LoadList();
        }
        /// <summary>
        /// When another party selects a highlighter in the preferences,
        /// go find the requested one in our list and do the property change. 
        /// however, if current one is the same, no work to do
        /// </summary>
        void OnHighlighterSelected(Object sender, System.EventArgs e)
        {
        	string aid = MViewerPrefs.Instance.ActiveMarkerID;
        	// Nothing changes if the active highlighter already carries the preferred ID. If no
        	// listed highlighter has that ID, the loop ends without changing the active one.
        	if (this.ActiveHighlighter != null && this.ActiveHighlighter.Highlighter.ID.Equals(aid))  {
        		return;
        	}
        	foreach(HighlighterViewModel hm in Highlighters)  {
        		if (hm.Highlighter.ID.Equals(aid))  {
        			this.ActiveHighlighter = hm;
        			break;
        		}
        	}
        }

        #region properties

        public ObservableCollection<HighlighterViewModel> Highlighters
        {
            get
            {
                return fHighlighters;
            }
        }

        /// <summary>
        /// The view model of the active highlighter.
        /// </summary>
        public HighlighterViewModel ActiveHighlighter
        {
            get { return fActiveHighlighter; }
            set
            {
                // Null is ignored, so this setter never clears the active highlighter, and
                // assigning the same instance does nothing. Both properties are notified because
                // ActiveHighlighterName derives from the active highlighter.
                if (value != null && fActiveHighlighter != value)
                {
                    fActiveHighlighter = value;
                    this.NotifyPropertyChanged(sfActiveHighlighterChangedEventArgs);
                    this.NotifyPropertyChanged(sfActiveHighlighterNameChangedEventArgs);

                    MViewerPrefs.Instance.ActiveMarkerID = fActiveHighlighter.Highlighter.ID;
                }
            }
        }

        /// <summary>
        /// Gets the name of the active highlighter, or String.Empty if there is no active highlighter.
        /// </summary>
        public string ActiveHighlighterName
        {
            get
            {
                if (fActiveHighlighter == null)
                    return string.Empty;

                return fActiveHighlighter.Label;
            }
        }

        #endregion

        #region helper methods

        void LoadList()
        {
            // Clearing first means every rebuild replaces all view models. The matched one is
            // therefore a new instance, so the setter sees a change, notifies again and rewrites
            // the preference ID.
            fHighlighters.Clear();
            ArrayList lm = MMarker.GetMarkers();
            HighlighterViewModel hvm;
            
            foreach (MMarker mm in lm)
            {
                // Markers failing IsMine are left out, so such a marker cannot become active here
                // even when it is the store's active marker.
                if (mm.IsMine)
                {
                    hvm = new HighlighterViewModel(mm);
                    this.fHighlighters.Add(hvm);
                    if (MMarker.ActiveMarker != null  &&  MMarker.ActiveMarker.ID.Equals(mm.ID))
                        this.ActiveHighlighter = hvm;
                }
            }
        }

        #endregion

    }
}
