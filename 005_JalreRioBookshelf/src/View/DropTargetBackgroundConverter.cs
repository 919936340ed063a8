/*
 * Maps a boolean to a background brush: true gives the system highlight brush and false a
 * transparent one; conversion works in one direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace JalreRio.Bookshelf.View
{
	sealed public
	class DropTargetBackgroundConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			// Any target type other than Brush throws, and the value must be a boxed bool or the
			// cast fails.
			if ( targetType != typeof(Brush) )
				throw new InvalidOperationException("The target must be of type bool");

			if ( (bool)value == true )
				return SystemColors.HighlightBrush;
			else
				return Brushes.Transparent;
		}


		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}
}
