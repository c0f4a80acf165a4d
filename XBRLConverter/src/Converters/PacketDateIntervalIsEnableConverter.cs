/*
 * WPF value converter that reports a date-interval control as enabled unless the bound value is
 * the Instant period type.
 */
using System;
using System.Windows.Data;
using TaxonomyReader;

namespace XBRLConverter.Converters
{
    public class PacketDateIntervalIsEnableConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not an XsdPeriodType, including null, casts to null and so yields
            // true.
            var xsdPeriodType = value as XsdPeriodType?;
            if (xsdPeriodType == XsdPeriodType.Instant) return false;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the input unchanged, with no conversion back.
            return value;
        }
    }
}
