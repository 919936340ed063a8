using System;
using System.Windows.Data;

namespace JalreRio.Controls.Data
{
    /// <summary>
    /// Reverses a Boolean. For use in data bindings.
    /// </summary>
    public sealed class NotBoolConverter : IValueConverter
    {
        /// <summary>
        /// Converts a Boolean to its inverse value.
        /// </summary>
        /// <param name="value">A Boolean value to be converted.</param>
        /// <param name="targetType">bool</param>
        /// <param name="parameter">This parameter is ignored.</param>
        /// <param name="culture">CultureInfo (ignored).</param>
        /// <returns>The inverse of value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target must be exactly bool. A Nullable<bool> target, such as
            // CheckBox.IsChecked, throws here.
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be of type bool");
            }

            // Null or any non-bool value is rejected.
            if (!(value is bool))
            {
                throw new ArgumentException("Unsupported conversion");
            }

            return !(bool)value;
        }

        /// <summary>
        /// Converts the inverse of a Boolean back to the Boolean.
        /// </summary>
        /// <param name="value">A Boolean value to have its value inversed.</param>
        /// <param name="targetType">bool</param>
        /// <param name="parameter">This parameter is ignored.</param>
        /// <param name="culture">CultureInfo (ignored).</param>
        /// <returns>The inverse of value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be of type bool");
            }

            if (!(value is bool))
            {
                throw new ArgumentException("Unsupported conversion");
            }

            // Negating again makes a two-way binding round-trip: true shows as false and writes
            // back as true.
            return !(bool)value;
        }
    }
}
