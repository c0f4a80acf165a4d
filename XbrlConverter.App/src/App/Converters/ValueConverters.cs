using Avalonia.Data.Converters;
using System;
using System.Collections;
using System.Globalization;

namespace XbrlConverter.App.Converters
{
    // Converters the views name as resources (App.axaml, PackageEditControl.axaml).

    /// <summary>
    /// true gives false and back.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;
    }

    /// <summary>
    /// true when the value is set.
    /// </summary>
    public class NullToBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value != null;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// true when the collection has items (a tree node with children).
    /// </summary>
    public class ICollectionHasItemsToBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is ICollection c && c.Count > 0;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// true when the collection is missing or empty (a leaf of the tree).
    /// </summary>
    public class ICollectionHasNoItemsToBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !(value is ICollection c && c.Count > 0);

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The report year for a year field: an unset year shows as the current one.
    /// </summary>
    public class NullToYearConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => (decimal)(value as int? ?? DateTime.Now.Year);

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value == null ? null : (int?)System.Convert.ToInt32(value);
    }

    /// <summary>
    /// An unset text shows as an empty field; the typed text goes back as it is.
    /// </summary>
    public class ZeroByNullConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value ?? string.Empty;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value;
    }
}
