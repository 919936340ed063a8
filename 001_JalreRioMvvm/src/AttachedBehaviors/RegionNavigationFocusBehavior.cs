using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace JalreRio.Mvvm.AttachedBehaviors {
	/// <summary>
	/// On attach, registers its element under RegionName in its group's map, so the trigger
	/// behavior can find and focus it; on detach, removes it.
	/// </summary>
	public class RegionNavigationFocusBehavior : Behavior<FrameworkElement> {
		public static readonly DependencyProperty RegionGroupNameProperty =
			DependencyProperty.Register("RegionGroupName", typeof(string), typeof(RegionNavigationFocusBehavior), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty RegionNameProperty =
			DependencyProperty.Register("RegionName", typeof(string), typeof(RegionNavigationFocusBehavior), new PropertyMetadata(string.Empty));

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

		public void FocusRegion() {
			// Focusing, and the focus and visibility queries below, run on the element's thread;
			// calls from another thread block on Dispatcher.Invoke.
			if (AssociatedObject.Dispatcher.CheckAccess()) {
				if (AssociatedObject is Control)
					((Control)AssociatedObject).Focus();
				else 
					AssociatedObject.Focus();

			} else {
				AssociatedObject.Dispatcher.Invoke(
				(Action)(() => {
					if (AssociatedObject is Control)
						((Control)AssociatedObject).Focus();
					else 
						AssociatedObject.Focus();
				})
				);
			}
		}

		public bool HasKeyboardFocus() {
            if (AssociatedObject.Dispatcher.CheckAccess())
                return AssociatedObject.IsKeyboardFocusWithin;
            else {
                return (bool)AssociatedObject.Dispatcher.Invoke((Func<bool>)(() => {
                    return AssociatedObject.IsKeyboardFocusWithin;
                }));
            }
		}
		public bool IsVisible() {
            if (AssociatedObject.Dispatcher.CheckAccess())
                return AssociatedObject.IsVisible;
            else {
                return (bool)AssociatedObject.Dispatcher.Invoke((Func<bool>)(() => {
                    return AssociatedObject.IsVisible;
                }));
            }
		}

		#region Behavior
		protected override void OnAttached() {
			base.OnAttached();
			// Registration uses the group and region names in effect at attach time; changing them
			// later does not move the entry.
			RegionNavigationMap map = RegionNavigation.Lookup(RegionGroupName);
			map.Add(RegionName, this);
		}

		protected override void OnDetaching() {
			base.OnDetaching();

            // Removal uses the names in effect at detach; if they changed since attach, the
            // original entry stays until its weak reference is collected.
            RegionNavigationMap map = RegionNavigation.Lookup(RegionGroupName);
            map.Remove(RegionName);

		}
		#endregion
	}
}
