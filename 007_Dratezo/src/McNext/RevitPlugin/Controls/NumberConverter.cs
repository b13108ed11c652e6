using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dratezo.McNext.RevitPlugin.Controls
{
    /// <summary>
    /// A converter between integers and their text or combo box item. Falls back to zero.
    /// </summary>
    public class NumberConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-int value, including null, displays as "0".
            if (value is int)
            {
                return value.ToString();
            }

            return "0";
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ComboBoxItem comboBoxItem)
            {
                // A combo box item is replaced by its content, so the selected entry's text is
                // what gets parsed.
                value = comboBoxItem.Content;
            }

            // Parsing uses the current culture. Unparseable text becomes 0 instead of raising a
            // validation error.
            if (int.TryParse(value.ToString(), out var x))
            {
                return x;
            }
            
            return 0;
        }
    }
}
