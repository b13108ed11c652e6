using System;
using System.Globalization;
using System.Windows.Data;

namespace Dratezo.McNext.RevitPlugin.Converters
{
    /// <summary>
    /// A converter for booleans to a string value. Converts true to parameter or default.
    /// </summary>
    public class PointDescriptionConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Yields true when the bound value equals the parameter, and null when the value is
            // null. Equals uses the bound value's type, so a string parameter matches only a
            // string value.
            return value?.Equals(parameter);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a checked control writes back. Unchecking does nothing, so the value set by the
            // newly checked option is kept.
            if (value == null || !value.Equals(true))
            {
                return Binding.DoNothing;
            }

            return parameter;
        }
    }
}
