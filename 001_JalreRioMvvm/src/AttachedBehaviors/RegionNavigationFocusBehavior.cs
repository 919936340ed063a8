/*
 * Marks an element as a focus region and lets callers on any thread ask, through the element's own
 * dispatcher, whether it is visible or holds keyboard focus.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace JalreRio.Mvvm.AttachedBehaviors {
	public partial class RegionNavigationFocusBehavior : Behavior<FrameworkElement> {
		object tslocker = new object();

		/// <summary>
		/// get/set the RegionGroupNameProperty value
		/// </summary>
		public string RegionGroupName {
			get { lock (tslocker) { return GetValue(RegionGroupNameProperty) as string; } }
			set { lock (tslocker) { SetValue(RegionGroupNameProperty, value); } }
		}

		/// <summary>
		/// get/set the RegionNameProperty value
		/// </summary>
		public string RegionName {
			get { lock (tslocker) { return GetValue(RegionNameProperty) as string; } }
			set { lock (tslocker) { lock (tslocker) { SetValue(RegionNameProperty, value); } } }
		}

		/// <summary>
		/// Off the element's UI thread, Dispatcher.Invoke blocks the caller until the UI thread
		/// reads IsKeyboardFocusWithin, which is true when focus is on the element or any
		/// descendant.
		/// </summary>
		public bool HasKeyboardFocus() {
            if (AssociatedObject.Dispatcher.CheckAccess())
                return AssociatedObject.IsKeyboardFocusWithin;
            else {
                return AssociatedObject.Dispatcher.Invoke(() => {
                    return AssociatedObject.IsKeyboardFocusWithin;
                });
            }
		}
		/// <summary>
		/// Same thread check as HasKeyboardFocus, reading IsVisible on the element's own dispatcher
		/// thread.
		/// </summary>
		public bool IsVisible() {
            if (AssociatedObject.Dispatcher.CheckAccess())
                return AssociatedObject.IsVisible;
            else {
                return AssociatedObject.Dispatcher.Invoke(() => {
                    return AssociatedObject.IsVisible;
                });
            }
		}

	}
}
