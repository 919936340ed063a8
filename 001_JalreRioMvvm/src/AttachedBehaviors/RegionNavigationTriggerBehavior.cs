/*
 * Handles F6 and Shift+F6 on the attached element to move keyboard focus forward or back through
 * an ordered list of region names, wrapping at both ends. Names are resolved through the group's
 * RegionNavigationMap from RegionNavigation.Lookup, and only regions that are registered, still
 * alive and visible can take focus. The search starts next to whichever listed region currently
 * holds keyboard focus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Input;

namespace JalreRio.Mvvm.AttachedBehaviors {
	public class RegionNavigationTriggerBehavior : Behavior<FrameworkElement> {
		public static readonly DependencyProperty RegionGroupNameProperty = 
			DependencyProperty.Register("RegionGroupName", typeof(string), typeof(RegionNavigationTriggerBehavior), new PropertyMetadata(string.Empty));
		/// <summary>
		/// Each behavior sets its own List in its constructor, so markup can add items to
		/// Regions without assigning a new list.
		/// </summary>
		public static readonly DependencyProperty RegionsProperty =
            DependencyProperty.Register("Regions", typeof(List<string>), typeof(RegionNavigationTriggerBehavior), new PropertyMetadata(new List<string>()));

        public string RegionGroupName {
			get { return GetValue(RegionGroupNameProperty) as string; }
			set { SetValue(RegionGroupNameProperty, value); }
		}

        public List<string> Regions {
			get { return GetValue(RegionsProperty) as List<string>; }
			set { SetValue(RegionsProperty, value); }
		}

        #region Constructor
		public RegionNavigationTriggerBehavior() : base() {
			SetValue(RegionsProperty, new List<string>());
		}
		#endregion Constructor

        #region Behavior
		protected override void OnAttached() {
			base.OnAttached();
			// Paired with the removal in OnDetaching, so the element stops calling into a detached
			// behavior.
			base.AssociatedObject.KeyDown += OnKeyDown;
		}

		protected override void OnDetaching() {
			base.OnDetaching();
            base.AssociatedObject.KeyDown -= OnKeyDown;
		}
        #endregion Behavior

        #region Keydown
        /// <summary>
        /// Modifiers must equal Shift or None exactly, so Ctrl+F6 or Alt+Shift+F6 pass through
        /// unhandled; e.Handled is set whenever a move is tried, even if no region gets focus.
        /// </summary>
        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.F6) {
                if (Keyboard.Modifiers == ModifierKeys.Shift) {// If shift + F6 put focus onto the previous region
                    FocusPrevious();
                    e.Handled = true;
                } else if (Keyboard.Modifiers == ModifierKeys.None) {// If F6 put focus onto next region
                    FocusNext();
                    e.Handled = true;
                }
            }
        }

        private void FocusPrevious() {
            if (Regions.Count < 1)
                return;
            int pos = FocusedRegionIndex();
            // With no focused region the backward walk begins at the last entry.
            if (pos < 0)
                pos = Regions.Count - 1;
            else
                pos = PrevRegionPos(pos);
            RegionNavigationMap map = RegionNavigation.Lookup(RegionGroupName);
            string nextRegionName = string.Empty;
            int cnt = 0;
            // cnt caps the walk at Regions.Count checks, so each position is tried once and the
            // focused region itself comes last; if none qualifies, focus stays where it is.
            while (cnt < Regions.Count) {
                cnt++;
                if (map.ContainsKey(Regions[pos])) {
                    RegionNavigationFocusBehavior ntBehavior = map[Regions[pos]];
                    if (ntBehavior != null && ntBehavior.IsVisible()) {
                        nextRegionName = Regions[pos];
                        break;
                    }
                }
                pos = PrevRegionPos(pos);
            }
            if (!string.IsNullOrEmpty(nextRegionName))
                map[nextRegionName].FocusRegion();
        }

        private void FocusNext() {
            if (Regions.Count < 1)
                return;
            int pos = FocusedRegionIndex();
            // Trace with Regions A, B, C and focus in B: pos starts at 2 (C); if C is missing or
            // hidden it wraps to 0 (A), then 1 (B), and the loop ends. With nothing focused the
            // walk begins at A.
            if (pos < 0)
                pos = 0;
            else
                pos = NextRegionPos(pos);
            RegionNavigationMap map = RegionNavigation.Lookup(RegionGroupName);
            string nextRegionName = string.Empty;
            int cnt = 0;
            while (cnt < Regions.Count) {
                cnt++;
                if (map.ContainsKey(Regions[pos])) {
                    RegionNavigationFocusBehavior ntBehavior = map[Regions[pos]];
                    if (ntBehavior != null && ntBehavior.IsVisible()) {
                        nextRegionName = Regions[pos];
                        break;
                    }
                }
                pos = NextRegionPos(pos);
            }
            if (!string.IsNullOrEmpty(nextRegionName))
                map[nextRegionName].FocusRegion();
        }

        /// <summary>
        /// Returns the index of the first listed region holding keyboard focus, or -1 when none
        /// does, including when Regions is empty; reading the map also drops collected entries.
        /// </summary>
        private int FocusedRegionIndex() {
            RegionNavigationMap map = RegionNavigation.Lookup(RegionGroupName);

            int index = -1;
            for (int x = 0; x < Regions.Count; x++) {
                if (map.ContainsKey(Regions[x])) {
                    RegionNavigationFocusBehavior ntBehavior = map[Regions[x]];
                    if (ntBehavior != null && ntBehavior.HasKeyboardFocus()) {
                        index = x;
                        break;
                    }

                }
            }
            return index;
        }

        /// <summary>
        /// Wraps past the end to 0; with three regions, 2 becomes 0.
        /// </summary>
        private int NextRegionPos(int currentPos) {
            int nextPos = currentPos + 1;
            if (nextPos >= Regions.Count)
                nextPos = 0;
            return nextPos;
        }
        /// <summary>
        /// Wraps before 0 to the last index; with three regions, 0 becomes 2.
        /// </summary>
        private int PrevRegionPos(int currentPos) {
            int nextPos = currentPos - 1;
            if (nextPos < 0)
                nextPos = Regions.Count - 1;
            return nextPos;
        }
        #endregion Keydown
	}
}
