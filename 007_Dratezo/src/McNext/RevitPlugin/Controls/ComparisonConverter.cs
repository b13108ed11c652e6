using System;
using System.Globalization;
using System.Windows.Data;

namespace Dratezo.McNext.RevitPlugin.Controls
{
    /// <summary>
    /// A converter for booleans to a control's value. Converts true to parameter or default.
    /// </summary>
    public class ComparisonConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True when the bound value matches the parameter, null when the value is null.
            // Comparison uses the value's own type, so the parameter's type must match.
            return value?.Equals(parameter);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes the parameter back only when the control becomes checked. Unchecking leaves
            // the source untouched.
            if (value == null || !value.Equals(true))
            {
                return Binding.DoNothing;
            }

            return parameter;
        }
    }
}
