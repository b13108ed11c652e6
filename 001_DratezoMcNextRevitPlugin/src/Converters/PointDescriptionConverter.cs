/*
 * Links a bound value to a true/false target: Convert gives true when the value equals the
 * converter parameter, and null when the value is null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dratezo.McNext.RevitPlugin.Controls;

namespace Dratezo.McNext.RevitPlugin.Converters;

public class PointDescriptionConverter : IValueConverter
{
    public object Convert(object value,
                          Type targetType,
                          object parameter,
                          CultureInfo culture
    )
    {
        return value?.Equals(parameter);
    }

    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture
    )
    {
        // A false target returns Binding.DoNothing, so only a target set to true writes its
        // parameter back to the source.
        return value != null && value.Equals(true) ? parameter : Binding.DoNothing;
    }
}
