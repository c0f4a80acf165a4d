/*
 * Binds a string holding a date in yyyy-MM-dd form to a nullable DateTime, and formats a DateTime
 * back into the same form; other target or source types throw InvalidOperationException.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace XbrlConverter.App.Converters
{
    public class StringToDateConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (targetType != typeof(DateTime?))
                throw new InvalidOperationException("The target must be a DateTime");

            if (value == null)
            {
                return null;
            }

            if (value is string)
            {
                // The text must match the format exactly under the invariant culture; any other
                // text, such as an empty string or one with a time part, gives null instead of an
                // error.
                if (DateTime.TryParseExact((string)value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateValue) == false)
                {
                    return null;
                }

                return dateValue;
            }
            else
            {
                throw new InvalidOperationException("The source must be a String");
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (targetType != typeof(string))
                throw new InvalidOperationException("The target must be a String");

            // A cleared date becomes an empty string, which Convert in turn maps back to null.
            if (value == null)
            {
                return "";
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd");
            }
            else
            {
                throw new InvalidOperationException("The source must be a DateTime");
            }
        }
    }
}
