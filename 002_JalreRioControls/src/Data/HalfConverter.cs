using System;
using System.Windows.Data;

namespace JalreRio.Controls.Data
{
    /// <summary>
    /// Internal, so it can only be used from XAML inside this assembly.
    /// </summary>
    internal class HalfConverter : IValueConverter
    {
        /// <summary>
        /// Multiplies a value by 0.5. For use in data bindings.
        /// </summary>
        /// <param name="value">A value to be halved.</param>
        /// <param name="targetType">type to be converted to.</param>
        /// <param name="parameter">not used.</param>
        /// <param name="culture">CultureInfo (ignored).</param>
        /// <returns>The value multiplied by 0.5</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert halves and ConvertBack doubles, so 10 becomes 5 and goes back to 10. With an
            // int target, 7 becomes 3 because the cast truncates 3.5, and 3 goes back as 6.
            return Convert(value, targetType, 0.5f);
        }

        /// <summary>
        /// Doubles a value.
        /// </summary>
        /// <param name="value">A value to be doubled.</param>
        /// <param name="targetType">type to be converted to.</param>
        /// <param name="parameter">not used.</param>
        /// <param name="culture">CultureInfo (ignored).</param>
        /// <returns>The value multiplied by 2</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType, 2.0f);
        }

        private static object Convert(object value, Type targetType, float param)
        {
            //may not be the greatest way to do the conversion, but it works.
            double output;

            // For integer and float sources the multiplication is done in float before widening to
            // double. 16,777,217 therefore halves to 8,388,608, not 8,388,608.5.
            if (value is sbyte)
                output = (sbyte)value * param;
            else if (value is byte)
                output = (byte)value * param;
            else if (value is short)
                output = (short)value * param;
            else if (value is ushort)
                output = (ushort)value * param;
            else if (value is int)
                output = (int)value * param;
            else if (value is uint)
                output = (uint)value * param;
            else if (value is long)
                output = (long)value * param;
            else if (value is ulong)
                output = (ulong)value * param;
            else if (value is float)
                output = (float)value * param;
            else if (value is double)
                output = (double)value * param;
            else if (value is decimal)
                output = System.Convert.ToDouble(value) * param;
            else
                throw new ArgumentException("Unsupported source type", "value");

            // The target type must match exactly, so Nullable or object targets throw. Casts to
            // integer types truncate toward zero.
            if (targetType.Equals(typeof(sbyte)))
                return (sbyte)output;
            else if (targetType.Equals(typeof(byte)))
                return (byte)output;
            else if (targetType.Equals(typeof(short)))
                return (short)output;
            else if (targetType.Equals(typeof(ushort)))
                return (ushort)output;
            else if (targetType.Equals(typeof(int)))
                return (int)output;
            else if (targetType.Equals(typeof(uint)))
                return (uint)output;
            else if (targetType.Equals(typeof(long)))
                return (long)output;
            else if (targetType.Equals(typeof(ulong)))
                return (ulong)output;
            else if (targetType.Equals(typeof(float)))
                return (float)output;
            else if (targetType.Equals(typeof(double)))
                return output;
            else if (targetType.Equals(typeof(decimal)))
                return (decimal)output;
            else
                throw new ArgumentException("Unsupported target type", "targetType");
        }
    }
}
