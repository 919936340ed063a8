/*
 * Wraps one navigation tree item as a view model for the collections tree and builds child view
 * models with itself as parent. A marker item shows a 16×16 color swatch as its image. It
 * subscribes through a weak handler, which is given a callback to detach itself, and redraws the
 * swatch when the marker observer reports a change to a marker with the same ID. Edit mode is a
 * bindable flag that raises change notification only when its value actually changes.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf.ViewModel
{
    public class CollectionItemViewModel : NavTreeItemViewModel
    {
        /// <summary>
        /// One cached args instance is reused for every IsInEditMode notification, so no new args
        /// object is built per change.
        /// </summary>
        static readonly System.ComponentModel.PropertyChangedEventArgs sfIsInEditModeChangedEventArgs = ObservableHelper.CreateArgs<CollectionItemViewModel>(x => x.IsInEditMode);

        bool fIsInEditMode = false;

        public CollectionItemViewModel( MNavTreeItem item )
            : this( item, null )
        {
        }

        public CollectionItemViewModel( MNavTreeItem item,
                                        NavTreeItemViewModel parent )
            :
            base( item, parent )
        {
            // Only marker items subscribe, so other items never refresh their image on marker
            // changes.
            if( item.IsMarkerItem )
            {
                MarkersObserver.Instance.MarkerChanged
                    +=
                    EventHandlerUtils.MakeWeak<MarkerEventArgs>( OnHighlighterChanged,
                                                                eh => MarkersObserver.Instance.MarkerChanged -= eh );
            }

            // Drops are accepted only on bookshelf collections.
            AllowDrop = fItem.IsBookshelfCollection;
        }

        public bool IsWelcomeCollection
        {
            get
            {
                // Compares the title with the localized "Welcome" string using ordinal,
                // case-sensitive equality.
                return Title.Equals( UIAssets.GetString( "Welcome" ) );
            }
        }

        public bool IsInEditMode
        {
            get
            {
                return fIsInEditMode;
            }

            set
            {
                if( value != fIsInEditMode )
                {
                    fIsInEditMode = value;
                    NotifyPropertyChanged( sfIsInEditModeChangedEventArgs );
                }
            }
        }

        public override void LoadChildren()
        {
            try
            {
                if( fItem.HasChildren )
                {
                    // Old child view models are discarded first, so repeated loads rebuild the
                    // list rather than appending duplicates.
                    fChildren.Clear();
                    foreach( MNavTreeItem child in fItem.Items )
                    {
                        fChildren.Add( new CollectionItemViewModel( child, this ) );
                    }
                }
            }
            catch( Exception ex )
            {
                // Errors are traced and swallowed, so the children added before the failure stay
                // in the list.
                System.Diagnostics.Trace.WriteLine( "LoadChildren error: " + ex.ToString() );
            }
        }

        protected override void LoadImage()
        {
            if( fItem.IsMarkerItem )
            {
                Image = GetHighlighterImage();
            }
            else
            {
                base.LoadImage();
            }
        }

        void OnHighlighterChanged( object sender, MarkerEventArgs mea )
        {
            // Markers are matched by ID, not by reference, so any instance carrying the same ID
            // triggers a redraw.
            if( mea.Marker != null && fItem.Marker != null
                && mea.Marker.ID == fItem.Marker.ID )
            {
                Image = GetHighlighterImage();
            }
        }

        BitmapSource GetHighlighterImage()
        {
            BitmapSource retVal = null;
            MMarker marker = fItem.Marker;

            if( marker != null )
            {
                // If there is no marker or the swatch isn't a Bitmap, the method returns null and
                // the image ends up empty.
                Bitmap colorBox = marker.GetColorBox( 16, 16, 0, 0 ) as System.Drawing.Bitmap;
                if (colorBox != null)
                {
                    retVal = ImageResource.BitmapToBitmapSource(colorBox);
                }
            }

            return retVal;
        }
    }
}
