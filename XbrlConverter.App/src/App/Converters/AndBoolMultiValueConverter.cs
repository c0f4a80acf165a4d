/*
 * Combines several bound values into one bool by logical AND, returning false as soon as any value
 * is a false bool and true otherwise.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace XbrlConverter.App.Converters
{
    class AndBoolMultiValueConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a bool");
            }

            // Values that are not bool, such as null or an unset binding, are skipped, so an empty
            // list or one with no bools yields true.
            foreach (var value in values)
            {
                if (value is bool)
                {
                    bool boolValue = (bool)value;
                    if (boolValue == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
