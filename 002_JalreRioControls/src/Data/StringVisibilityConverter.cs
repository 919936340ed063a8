/*
 * Shows an element only when the bound string has text, for one-way bindings. Convert casts the
 * value to String, so a null or empty string counts as having no text. The converter parameter
 * picks how an element without text is hidden: only a parameter resolving to Hidden keeps its
 * layout space, and anything else gives Collapsed. The parameter is read fresh on each call, so
 * nothing is shared between conversions.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace JalreRio.Controls.Data
{
    public class StringVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast means a bound value of any non-string type throws here instead of
            // being treated as empty.
            bool hasVal = !(String.IsNullOrEmpty((String)value));

            // A parameter of Visible also lands in the Collapsed branch, since only Hidden is
            // tested for.
            if (IsVisibilityHidden(parameter))
            {
                return hasVal ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                return hasVal ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no way to rebuild a string from a Visibility, so two-way bindings fail
            // here.
            throw new NotSupportedException();
        }
        #endregion


        #region Private Methods

        private bool IsVisibilityHidden(object parameter)
        {
            return (GetVisibilityMode(parameter) == Visibility.Hidden);
        }

        private Visibility GetVisibilityMode(object parameter)
        {
            // Collapsed is the mode when no parameter is given.
            Visibility visiblityMode = Visibility.Collapsed;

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
                        // Parsing ignores case, so "hidden" selects Hidden mode.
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
