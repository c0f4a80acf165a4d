/*
 * Turns a double into a fixed pixel GridLength for binding to a column or row size, and back
 * again. Both directions throw InvalidOperationException for any other target type or source
 * value, including null.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace XbrlConverter.App.Converters
{
    public class DoubleToGridLengthConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (targetType != typeof(GridLength))
                throw new InvalidOperationException("The target must be a GridLength");

            if (value is double)
            {
                var width = (double)value;
                return new GridLength(width, GridUnitType.Pixel);
            }
            else
            {
                throw new InvalidOperationException("The source must be a double");
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
                throw new InvalidOperationException("The target must be a double");

            if (value is GridLength)
            {
                // Only the numeric Value is returned, so the unit is dropped: a star length of 2*
                // comes back as the bare number 2.
                return ((GridLength)value).Value;
            }
            else
            {
                throw new InvalidOperationException("The source must be a GridLength");
            }
        }
    }
}
