using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalreRio.Mvvm.AttachedBehaviors {
	/// <summary>
	/// Attached properties that keep GridView columns within per-column min and max widths and,
	/// when SpringColumnWidths is true, stretch the columns so together they fill the ListView's
	/// width.
	/// </summary>
	public static class ListViewBehavior {
		public static double GetMinColumnWidth(GridViewColumn col) { return (double)col.GetValue(MinColumnWidthProperty); }
		public static void SetMinColumnWidth(GridViewColumn col, double value) { col.SetValue(MinColumnWidthProperty, value); }
		/// <summary>
		/// NaN is the default and means "no limit"; setting NaN leaves both the hooks and the
		/// current width as they are.
		/// </summary>
		public static readonly DependencyProperty MinColumnWidthProperty = DependencyProperty.RegisterAttached(
			"MinColumnWidth", typeof(double), typeof(ListViewBehavior),
			new UIPropertyMetadata(double.NaN, OnMinColumnWidthChanged));
		/// <summary>
		/// Hooking PropertyChanged here means the limit is enforced on every later width change,
		/// not only when the limit is set.
		/// </summary>
		private static void OnMinColumnWidthChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
			GridViewColumn col = depObj as GridViewColumn;
			double newVal = (double)e.NewValue; if (col == null || double.IsNaN(newVal)) return;
			// remove then add to make sure no multiple event hooking
			(col as INotifyPropertyChanged).PropertyChanged -= OnColumnWidthChanged;
			(col as INotifyPropertyChanged).PropertyChanged += OnColumnWidthChanged;
			// if the actual width is smaller than min width, update it to min width
			if (col.Width < newVal) col.Width = newVal;
		}
		public static double GetMaxColumnWidth(GridViewColumn col) { return (double)col.GetValue(MaxColumnWidthProperty); }
		public static void SetMaxColumnWidth(GridViewColumn col, double value) { col.SetValue(MaxColumnWidthProperty, value); }
		public static readonly DependencyProperty MaxColumnWidthProperty = DependencyProperty.RegisterAttached(
			"MaxColumnWidth", typeof(double), typeof(ListViewBehavior),
			new UIPropertyMetadata(double.NaN, OnMaxColumnWidthChanged));
		private static void OnMaxColumnWidthChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
			GridViewColumn col = depObj as GridViewColumn; double newVal = (double)e.NewValue;
			if (col == null || double.IsNaN(newVal)) return;
			// remove then add to make sure no multiple event hooking
			(col as INotifyPropertyChanged).PropertyChanged -= OnColumnWidthChanged;
			(col as INotifyPropertyChanged).PropertyChanged += OnColumnWidthChanged;
			// if the actual width is greater than max width, update it to max width
			if (col.Width > newVal) col.Width = newVal;
		}
		public static ListView GetListViewParent(GridViewColumn col) { return (ListView)col.GetValue(ListViewParentProperty); }
		public static void SetListViewParent(GridViewColumn col, ListView value) { col.SetValue(ListViewParentProperty, value); }
		/// <summary>
		/// Records which ListView a column was hooked for, so MonitorColumns can skip columns
		/// already tied to the same list and a width change can find the list to re-spread.
		/// </summary>
		public static readonly DependencyProperty ListViewParentProperty = DependencyProperty.RegisterAttached(
			"ListViewParent", typeof(ListView), typeof(ListViewBehavior), new UIPropertyMetadata(null));
		public static bool GetSpringColumnWidths(ListView lv) { return (bool)lv.GetValue(SpringColumnWidthsProperty); }
		public static void SetSpringColumnWidths(ListView lv, bool value) { lv.SetValue(SpringColumnWidthsProperty, value); }
		public static readonly DependencyProperty SpringColumnWidthsProperty = DependencyProperty.RegisterAttached(
			"SpringColumnWidths", typeof(bool), typeof(ListViewBehavior),
			new UIPropertyMetadata(false, OnSpringColumnWidthsChanged));
		/// <summary>
		/// SizeChanged is removed before the check, so repeated true values still leave exactly one
		/// SizeChanged handler.
		/// </summary>
		private static void OnSpringColumnWidthsChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
			ListView lv = depObj as ListView;
			if (lv == null) return;
			// remove then add to make sure no multiple event hooking
			lv.SizeChanged -= OnListViewSizeChanged;
			if ((bool)e.NewValue) {
				lv.SizeChanged += OnListViewSizeChanged;
				lv.Loaded += OnListViewLoaded;
			}
		}

		/// <summary>
		/// Column hooks are made on every Loaded, using whatever columns the GridView holds at that
		/// moment.
		/// </summary>
		private static void OnListViewLoaded(object sender, RoutedEventArgs e) {
			var lv = sender as ListView;
			if (lv != null)
				MonitorColumns(lv);
		}

		/// <summary>
		/// A resize of the list re-spreads all columns; no column is treated as the one being
		/// resized.
		/// </summary>
		private static void OnListViewSizeChanged(object sender, SizeChangedEventArgs e) {
			ListView lv = sender as ListView;
			if (lv != null)
			{
				GridView view = lv.View as GridView ;
				if (view != null)
					UpdateColumnWidths(view, null, ListViewBehavior.GetWidth(lv));
			}
		}

		// get monitoring property changed for all columns of specified ListView
		private static void MonitorColumns(ListView lv) {
			GridView view = lv.View as GridView;	
			if (view != null) {
				foreach (GridViewColumn col in view.Columns) {
					ListView parentLv = GetListViewParent(col);
					// Columns tied to another list, or to none, are rehooked and tied to this
					// list; columns already tied to this list are left alone.
					if (parentLv == null || parentLv != lv) {
						// remove then add to make sure no multiple event hooking
						(col as INotifyPropertyChanged).PropertyChanged -= OnColumnWidthChanged;
						(col as INotifyPropertyChanged).PropertyChanged += OnColumnWidthChanged; 
						SetListViewParent(col, lv);
					}
				}
			}
		}

		// check min/max column width at every column width change
		private static void OnColumnWidthChanged(object sender, PropertyChangedEventArgs e) {
			GridViewColumn col = sender as GridViewColumn;
			if (e.PropertyName == "ActualWidth") {	
				double max = GetMaxColumnWidth(col);
				double min = GetMinColumnWidth(col);
				if (!double.IsNaN(max) && col.ActualWidth > max)
					SetColumnWidth(col, max);
				else if (!double.IsNaN(min) && col.ActualWidth < min)
					SetColumnWidth(col, min);

				// After clamping, the other columns are re-spread only when this column's list has
				// SpringColumnWidths on.
				ListView lv = GetListViewParent(col);
				if (lv != null && GetSpringColumnWidths(lv)) {
					GridView view = lv.View as GridView;
					if (view != null)
						UpdateColumnWidths(view, col, ListViewBehavior.GetWidth(lv));
				}
			}
		}

		/// <summary>
		/// Width the columns can use: the list's ActualWidth less the vertical scroll bar while it
		/// is shown, e.g. 500 - 17 = 483. If no bar element is found, 20 px is assumed.
		/// </summary>
		private static double GetWidth(ListView lv) {
			double width = lv.ActualWidth;
			// Expects the list template to have a Decorator whose direct child is the
			// ScrollViewer; with other templates nothing is subtracted.
			var border = VisualTreeHelper.GetChild(lv, 0) as Decorator;
			if (border != null) {
				var scroll = border.Child as ScrollViewer;
				if (scroll != null && scroll.ComputedVerticalScrollBarVisibility == Visibility.Visible) {
					System.Windows.Controls.Primitives.ScrollBar vs = GetVerticalScrollBar(scroll);
					if (vs != null)
						width -= Math.Max(vs.Width, vs.ActualWidth);
					else
						width = lv.ActualWidth - 20.0;
				}
			}
			return width;
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first ScrollBar with Vertical
		/// orientation, or null.
		/// </summary>
		private static System.Windows.Controls.Primitives.ScrollBar GetVerticalScrollBar(object obj) {
			DependencyObject depObj = obj as DependencyObject;
			if (depObj == null)
				return null;
			System.Windows.Controls.Primitives.ScrollBar s = depObj as System.Windows.Controls.Primitives.ScrollBar;
			if (s != null && s.Orientation == System.Windows.Controls.Orientation.Vertical)
				return s;
			int childCount = VisualTreeHelper.GetChildrenCount(depObj);
			for (int i = 0; i < childCount; i++) {
				DependencyObject o = VisualTreeHelper.GetChild(depObj, i);
				s = GetVerticalScrollBar(o);
				if (s != null && s.Orientation == System.Windows.Controls.Orientation.Vertical)
					return s;
			}
			return null;
		}

		// remove then add to make sure no multiple event hooking, and may get changed property event every updating actual width
		private static void SetColumnWidth(GridViewColumn col, double newWidth) {
			(col as INotifyPropertyChanged).PropertyChanged -= OnColumnWidthChanged;
			// The handler is unhooked while Width is written, so any PropertyChanged raised
			// synchronously by this write does not run the clamp and re-spread again.
			col.Width = newWidth;
			(col as INotifyPropertyChanged).PropertyChanged += OnColumnWidthChanged;
		}

		// get a parent GridView info for the specified GridViewColumn
		private static GridView GetGridViewForColumn(GridViewColumn col) {
			DependencyObject parent = col as DependencyObject;

			while (parent != null) {
				if (parent is System.Windows.Media.Visual || parent is System.Windows.Media.Media3D.Visual3D)
					parent = VisualTreeHelper.GetParent(parent);
				else
					parent = LogicalTreeHelper.GetParent(parent);
				if (parent is GridView)
					return (GridView)parent;
			}
			return null;
		}

		// update widths of all columns to fill entire ListView
		private static void UpdateColumnWidths(GridView view, GridViewColumn resizeCol, double newWidth) {
			// Spreads the gap between the available width and the sum of ActualWidths. With no
			// resized column, all columns share it. Otherwise the columns after the resized one
			// share it, or the columns before it when it is the last. Any leftover then goes to
			// the other columns from last to first, and finally to the resized column.
			int cols = view.Columns.Count;
			if (cols < 1)
				return;
			// Example: 3 columns in a 600 px list leave 594 px to share.
			newWidth -= 2 * cols; // even with no margin, there are ~2 px padding build in
			// calc the new total widths
			int resizeColIndex = -1;
			double newTotal = 0.0;
			double[] newWidths = new double[cols];
			for (int i = 0; i < cols; i++) {
				if (view.Columns[i] == resizeCol)
					resizeColIndex = i;
				newWidths[i] = view.Columns[i].ActualWidth;
				newTotal += newWidths[i];
			}
			// A positive delta grows columns; a negative one shrinks them.
			double delta = newWidth - newTotal;
			// no change? done
			if (delta == 0.0)
				return;

			// divide delta into all the column change
			if (resizeColIndex < 0) {
				for (int i = 0; i < cols; i++) {
					// current shared width neede, but can not less than 4px width
					double sharedWidth = delta / (cols - i);
					double newCurr = newWidths[i] + sharedWidth;
					double min = GetMinColumnWidth(view.Columns[i]);
					double max = GetMaxColumnWidth(view.Columns[i]);

					if (!double.IsNaN(min) && newCurr < min)
						newCurr = min;
					else if (!double.IsNaN(max) && newCurr > max)
						newCurr = max;
					// The 4 px floor is applied after min/max, so it overrides a MaxColumnWidth
					// below 4.
					if (newCurr < 4)
						newCurr = 4;
					// debit
					delta -= (newCurr - newWidths[i]);
					newWidths[i] = newCurr;
				}
			} else if (resizeColIndex + 1 == cols) {
				// process all columns before the changed column
				for (int n = resizeColIndex; n > 0; n--) {
					// n counts the columns still to process; i walks down from just before the
					// resized column to column 0.
					int i = n - 1;
					// current shared width neede, but can not less than 4px width
					double sharedWidth = delta / (n);
					double newCurr = newWidths[i] + sharedWidth;
					double min = GetMinColumnWidth(view.Columns[i]);
					double max = GetMaxColumnWidth(view.Columns[i]);
					if (!double.IsNaN(min) && newCurr < min)
						newCurr = min;
					else if (!double.IsNaN(max) && newCurr > max)
						newCurr = max;
					if (newCurr < 4)
						newCurr = 4;
					// debit
					delta -= (newCurr - newWidths[i]);
					newWidths[i] = newCurr;
				}
			} else {
				// process all columns after the changed column
				for (int n = cols - resizeColIndex - 1; n > 0; n--) {
					// i = cols - n walks the columns after the resized one from left to right.
					// Example: with 5 columns and column 1 resized, n = 3, 2, 1 gives i = 2, 3, 4.
					int i = cols - n;
					// current shared width neede, but can not less than 4px width
					double sharedWidth = delta / (n);
					double newCurr = newWidths[i] + sharedWidth;
					double min = GetMinColumnWidth(view.Columns[i]);
					double max = GetMaxColumnWidth(view.Columns[i]);
					if (!double.IsNaN(min) && newCurr < min)
						newCurr = min;
					else if (!double.IsNaN(max) && newCurr > max)
						newCurr = max;
					if (newCurr < 4)
						newCurr = 4;
					// debit
					delta -= (newCurr - newWidths[i]);
					newWidths[i] = newCurr;
				}
			}
			// might get extra from min or max width limits, try more
			for (int i = cols - 1; i >= 0 && delta != 0.0; i--) {
				// The whole leftover is offered to each other column, from last to first, until
				// one absorbs it.
				if (i == resizeColIndex)
					continue;
				double newCurr = newWidths[i] + delta;
				double min = GetMinColumnWidth(view.Columns[i]);
				double max = GetMaxColumnWidth(view.Columns[i]);
				if (!double.IsNaN(min) && newCurr < min) {
					newCurr = min;
				} else if (!double.IsNaN(max) && newCurr > max) {
					newCurr = max;
				}
				if (newCurr < 4)
					newCurr = 4;
				// debit
				delta -= (newCurr - newWidths[i]);
				newWidths[i] = newCurr;
			}
			// seems more work to do, apply to the column if exists
			if (resizeColIndex >= 0 && delta != 0.0) {
				double newCurr = newWidths[resizeColIndex] + delta;
				double min = GetMinColumnWidth(view.Columns[resizeColIndex]);
				double max = GetMaxColumnWidth(view.Columns[resizeColIndex]);
				if (!double.IsNaN(min) && newCurr < min)
					newCurr = min;
				else if (!double.IsNaN(max) && newCurr > max)
					newCurr = max;
				newCurr = Math.Max(newCurr, 4);
				delta -= (newCurr - newWidths[resizeColIndex]);
				newWidths[resizeColIndex] = newCurr; // got nowhere to give
			}

			// final apply to the widths
			for (int i = 0; i < cols; i++) {
				// Columns whose Width already equals the result are not written again.
				if (view.Columns[i].Width != newWidths[i])
					SetColumnWidth(view.Columns[i], newWidths[i]);
			}
		}
	}
}
