/*
 * Adds up the bound values that are doubles and returns the total as a double; nulls, unset values
 * and other numeric types such as int are skipped, so an empty list yields 0.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace XbrlConverter.App.Converters
{
    class SumDoubleMultiValueConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
                throw new InvalidOperationException("The target must be a double");

            double result = 0;
            foreach (var value in values)
            {
                if (value is double)
                {
                    var val = (double)value;
                    result = result + val;
                }
            }

            return result;
        }
    }
}
