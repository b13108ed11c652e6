/*
 * Shows the target as Visible only when the bound value equals the converter parameter, and as
 * Collapsed otherwise, including for null; values are never written back to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dratezo.McNext.RevitPlugin.Converters
{
    /// <summary>A converter for string to <see cref="Visibility"/></summary>
    public class VisibilityConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equality uses the value's own Equals, so a string parameter never matches a
            // non-string value.
            if (value != null && value.Equals(parameter))
            {
                return System.Windows.Visibility.Visible;
            }

            return System.Windows.Visibility.Collapsed;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
