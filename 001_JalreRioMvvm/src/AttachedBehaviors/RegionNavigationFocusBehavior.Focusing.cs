/*
 * A WPF behavior that moves keyboard focus into the element it is attached to when FocusRegion is
 * called, and registers itself in a named group map so it can be reached. Once the element has
 * loaded, it looks up the map for RegionGroupName and adds itself under RegionName; OnDetaching
 * removes that entry again. FocusRegion picks its target in priority order: the deepest focusable
 * descendant when AutoFocusChild is set, else FocusTarget, else the selected or first ListView
 * item, else the element itself. The descendant search walks the visual tree depth-first and never
 * enters nested focus scopes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace JalreRio.Mvvm.AttachedBehaviors
{
    public partial class RegionNavigationFocusBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The group and region names are read both on load and on detach, so they must stay the
        /// same in between for the removal to find the entry.
        /// </summary>
        public static readonly DependencyProperty RegionGroupNameProperty = DependencyProperty.Register( "RegionGroupName", typeof( string ), typeof( RegionNavigationFocusBehavior ), new PropertyMetadata( string.Empty ) );

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.Register( "RegionName", typeof( string ), typeof( RegionNavigationFocusBehavior ), new PropertyMetadata( string.Empty ) );

        /// <summary>
        /// When true, this wins over FocusTarget in FocusRegion, even if FocusTarget is also set.
        /// </summary>
        public static readonly DependencyProperty AutoFocusChildProperty = DependencyProperty.Register( "AutoFocusChild", typeof( bool ), typeof( RegionNavigationFocusBehavior ), new PropertyMetadata( false ) );

        public static readonly DependencyProperty FocusTargetProperty = DependencyProperty.Register( "FocusTarget", typeof( FrameworkElement ), typeof( RegionNavigationFocusBehavior ), new PropertyMetadata( null ) );

        /// <summary>
        /// Automatically focus the first focusable leaf control.
        /// </summary>
        public bool AutoFocusChild
        {
            get { return (bool)GetValue( AutoFocusChildProperty ); }
            set { SetValue( AutoFocusChildProperty, value ); }
        }

        /// <summary>
        /// Explicit FrameworkElement which should be focused.
        /// </summary>
        public FrameworkElement FocusTarget
        {
            get { return GetValue( FocusTargetProperty ) as FrameworkElement; }
            set { SetValue( FocusTargetProperty, value ); }
        }

        /// <summary>
        /// Attempts to focus the requested element.
        /// </summary>
        public void FocusRegion()
        {
            if ( AutoFocusChild )
            {
                // If no focusable descendant exists this is null and nothing gets focus; the later
                // branches are not tried as a fallback.
                IInputElement focusable = GetLeafFocusableChild( AssociatedObject );
                if ( focusable != null )
                {
                    focusable.Focus();
                }
            }
            else if ( FocusTarget != null )
            {
                FocusTarget.Focus();
            }
            else if ( AssociatedObject is ListView )
            {
                ListView lv = (ListView)AssociatedObject;

                int index = lv.SelectedIndex;
                // A SelectedIndex of -1 means nothing is selected, so focus goes to the first item
                // instead.
                if ( index == -1 )
                {
                    index = 0;
                }

                // ContainerFromIndex returns null when no container has been generated for that
                // index, for example on an empty list or an unrealized virtualized item; the
                // ListView itself is then focused.
                ListViewItem item = lv.ItemContainerGenerator.ContainerFromIndex( index ) as ListViewItem;

                if ( item != null )
                {
                    item.Focus();
                }
                else
                {
                    AssociatedObject.Focus();
                }
            }
            else
            {
                AssociatedObject.Focus();
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Registration waits for Loaded, so the map entry exists only after the element is in
            // a loaded tree.
            AssociatedObject.Loaded += OnAssociatedObjecteLoaded;
        }

        private void OnAssociatedObjecteLoaded( object sender, RoutedEventArgs e )
        {
            RegionNavigationMap map = RegionNavigation.Lookup( RegionGroupName );

            map.Add( RegionName, this );

            // Unhooking here means later Loaded events, such as after a reparent, do not add the
            // behavior to the map again.
            AssociatedObject.Loaded -= OnAssociatedObjecteLoaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            RegionNavigationMap map = RegionNavigation.Lookup( RegionGroupName );
            map.Remove( RegionName );
        }

        /// <summary>
        /// Repeatedly takes the first focusable descendant of the last match until none remains.
        /// For Border &gt; Grid &gt; UserControl &gt; TextBox, with only the last two focusable,
        /// pass one yields UserControl, pass two TextBox, pass three null, so TextBox is returned.
        /// </summary>
        IInputElement GetLeafFocusableChild( IInputElement fe )
        {
            IInputElement child = GetFirstFocusableChild( fe );

            IInputElement next = child;
            while ( next != null )
            {
                child = next;
                next = GetFirstFocusableChild( next );
            }

            return child;
        }

        /// <summary>
        /// Returns the first focusable child of the IInputElement.
        /// </summary>
        /// <param name="fe">IInputElement to search for focusable children.</param>
        /// <returns>Returns the first focusable child if any found. Null otherwise.</returns>
        IInputElement GetFirstFocusableChild( IInputElement fe )
        {
            DependencyObject obj = fe as DependencyObject;
            if ( obj != null )
            {
                // Focus scopes and their subtrees are skipped. A match must be an IInputElement
                // that is focusable and enabled, and visible if it is a FrameworkElement. The
                // first match in depth-first pre-order wins.
                return EnumerateVisualTree( obj, c => !FocusManager.GetIsFocusScope( c ) ).Select( vc => new { d = vc, iic = vc as IInputElement } ).Where( c => c.iic != null && c.iic.Focusable && c.iic.IsEnabled && ( !( c.iic is FrameworkElement ) || ( (FrameworkElement)c.iic ).IsVisible ) ).Select( c => c.iic ).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Enumerates the child elements within the visual tree matching an eval Predicate.
        /// </summary>
        IEnumerable<T> EnumerateVisualTree<T>( T start, Predicate<T> eval ) where T : DependencyObject
        {
            // A child that is not a T, or that fails eval, is skipped together with its whole
            // subtree. A null eval yields nothing.
            for ( int i = 0; i < VisualTreeHelper.GetChildrenCount( start ); i++ )
            {
                T child = VisualTreeHelper.GetChild( start, i ) as T;

                if ( child != null )
                {
                    if ( eval != null && eval( child ) )
                    {
                        yield return child;
                        foreach ( T vc in EnumerateVisualTree<T>( child, eval ) )
                        {
                            yield return vc;
                        }
                    }
                }
            }
        }
    }
}
