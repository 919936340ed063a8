using System;
using System.Windows;
using System.Windows.Data;

namespace JalreRio.Controls.Data
{
    /// <summary>
    /// Maps true to Visible and false to Collapsed. A parameter of Collapsed inverts the mapping.
    /// </summary>
    public sealed class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires a bool. Null throws NullReferenceException, and other types throw
            // InvalidCastException.
            var boolValue = (bool)value;

            // inverse condition if visibility mode is collapsed
            if (IsVisibilityInverted(parameter))
                boolValue = !boolValue;

            return (boolValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var visibilityValue = (Visibility)value;

            // Hidden and Collapsed both read back as false before any inversion.
            var boolValue = visibilityValue == Visibility.Visible;

            // inverse condition if visibility mode is collapsed
            if (IsVisibilityInverted(parameter))
                boolValue = !boolValue;

            return boolValue;
        }
        #endregion


        #region Private Methods

        private bool IsVisibilityInverted(object parameter)
        {
            // Only Collapsed inverts. Visible, Hidden or no parameter keep the direct mapping.
            return (GetVisibilityMode(parameter) == Visibility.Collapsed);
        }

        private Visibility GetVisibilityMode(object parameter)
        {
            // use Visible as default visibility mode
            var visiblityMode = Visibility.Visible;

            // if a converter parameter is supplied check whether it specifies a valid visibility mode
            if (parameter != null)
            {
                // check whether a enum value has been passed as parameter
                if (parameter is Visibility)
                    visiblityMode = (Visibility)parameter;
                else
                {
                    // try to parse enum value if string has been passed as parameter
                    try
                    {
                        // Parsing ignores case, so "collapsed" works the same as
                        // Visibility.Collapsed.
                        visiblityMode = (Visibility)Enum.Parse(typeof(Visibility), parameter.ToString(), true);
                    }
                    catch (FormatException ex)
                    {
                        throw new FormatException("Invalid Visibility value specified for the ConverterParameter. Use Visible or Collapsed.", ex);
                    }
                }
            }

            return visiblityMode;
        }

        #endregion
    }
}
