/*
 * Shows a marker that belongs to someone else, with its highlight color, its rating and a
 * "published by" caption, and lets the user change the rating or unsubscribe. SetCategory accepts
 * a selection only when it holds exactly one nav tree item whose marker exists and is not the
 * user's own. SetHighlighter then copies that marker's values into the bindable properties. The
 * constructor subscribes weakly to the shared MarkersObserver, so later changes to a marker with
 * the same ID refresh the view. Setting Rating writes the new value back to the current marker
 * when the two differ.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using JalreRio.Bookshelf.Base;

using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

#endregion

namespace JalreRio.Bookshelf.ViewModel
    {
    #region GuestHighlighterViewModel Class

    public class GuestHighlighterViewModel : ViewModelBase
        {
        #region Fields

        /// <summary>
        /// The current marker. It stays null until SetCategory succeeds, and every handler and
        /// command checks for null before using it.
        /// </summary>
        private MMarker fMarker;
        /// <summary>
        /// Event args are created once per type and reused for every HighlightColor notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs sfHighlightColorChangedEventArgs = ObservableHelper.CreateArgs<GuestHighlighterViewModel>(x => x.HighlightColor);
        private Color fHighlightColor;

        private static readonly PropertyChangedEventArgs sfRatingChangedEventArgs = ObservableHelper.CreateArgs<GuestHighlighterViewModel>(x => x.Rating);
        private int fRating;

        private static readonly PropertyChangedEventArgs sfPublishedByChangedEventArgs = ObservableHelper.CreateArgs<GuestHighlighterViewModel>(x => x.PublishedBy);
        private string fPublishedBy;

        private RelayCommand fUnsubscribeCommand;

        #endregion

        #region Constructors

        public GuestHighlighterViewModel()
            {
            // The handler is wrapped weakly so the long-lived observer's event does not need to
            // keep this view model reachable. The lambda gives the wrapper a way to detach itself
            // from MarkerChanged.
            MarkersObserver.Instance.MarkerChanged += EventHandlerUtils.MakeWeak<MarkerEventArgs>(this.OnHighlighterChanged, eh => MarkersObserver.Instance.MarkerChanged -= eh);
            }

        #endregion

        #region Properties

        public Color HighlightColor
            {
            get
                {
                return fHighlightColor;
                }
            private set
                {
                fHighlightColor = value;
                NotifyPropertyChanged(sfHighlightColorChangedEventArgs);
                }
            }

        public int Rating
            {
            get
                {
                return fRating;
                }
            set
                {
                // With the check at 76, this avoids both redundant notifications and writing a
                // value back to the marker it came from. For example, when SetHighlighter copies
                // fMarker.Rating into Rating, the marker already holds that value, so nothing is
                // written back.
                if (fRating != value)
                    {
                    fRating = value;
                    NotifyPropertyChanged(sfRatingChangedEventArgs);
                    if ((fMarker != null) && (fMarker.Rating != value))
                        {
                        fMarker.Rating = value;
                        }
                    }
                }
            }

        public string PublishedBy
            {
            get
                {
                return fPublishedBy;
                }
            private set
                {
                fPublishedBy = value;
                NotifyPropertyChanged(sfPublishedByChangedEventArgs);
                }
            }

        public ICommand UnsubscribeCommand
            {
            get
                {
                if (fUnsubscribeCommand == null)
                    {
                    // The command is created lazily on first access, and its parameter is ignored.
                    fUnsubscribeCommand = new RelayCommand(Param => OnUnsubscribe());
                    }
                return fUnsubscribeCommand;
                }
            }


        #endregion

        #region Category Support Methods

        /// <summary>
        /// Returns true only when the selection was taken. For example, an ArrayList of two items,
        /// a non-tree item, a tree item without a marker, or the user's own marker all return false
        /// and leave the current marker unchanged.
        /// </summary>
        public bool SetCategory(ArrayList categories)
            {
            if ((categories == null) || (categories.Count != 1))
                {
                return false;
                }

            MNavTreeItem item = categories[0] as MNavTreeItem;
            if (item == null)
                {
                return false;
                }

            if (item.Marker == null)
                {
                return false;
                }

            if (item.Marker.IsMine)
                {
                return false;
                }

            SetHighlighter(item.Marker);
            return true;
            }

        private void SetHighlighter(MMarker marker)
            {
            fMarker = marker;
            // Rating is set through the property so listeners are notified. No write-back happens,
            // because the value equals fMarker.Rating.
            Rating = fMarker.Rating;

            // The owner is passed as the single format argument to the localized "PublishedBy"
            // string.
            PublishedBy = String.Format(UIAssets.GetString("PublishedBy"), fMarker.Owner);

            SetColors();
            }

        private void SetColors()
            {
            if (fMarker != null)
                {
                MColor hc = fMarker.HighlightColor;
                // Only the R, G and B channels of the marker color are used, and Color.FromRgb
                // makes the result fully opaque.
                HighlightColor = Color.FromRgb(hc.R, hc.G, hc.B);
                }
            }
        #endregion

        #region Events

        private void OnHighlighterChanged(object sender, MarkerEventArgs mea)
            {
            // MarkerChanged is raised for any marker, so only an event for the marker with the
            // same ID is applied. The event's marker instance then replaces fMarker.
            if ((fMarker != null) && (mea.Marker != null) && fMarker.ID.Equals(mea.Marker.ID))
                {
                SetHighlighter(mea.Marker);
                }
            }

        #endregion

        #region Commands

        private void OnUnsubscribe()
            {
            // When there is no marker, or the marker is not subscribed, the command does nothing.
            if ((fMarker != null) && fMarker.IsSubscribed)
                {
                fMarker.Unsubscribe();
                }
            return;
            }
        #endregion
        }

    #endregion
    }
