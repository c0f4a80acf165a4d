/*
 * Picks a border brush from up to three bound values: the text at index 0, a kind number given as
 * a string at index 1, and a bool flag at index 2. Red marks an empty text where the kind and flag
 * call for it, Gray is used otherwise, and LightGray is the fallback for every other case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Avalonia.Data.Converters;
using Avalonia.Media;

namespace XbrlConverter.App.Converters
{
    public class BorderColorConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count > 0)
            {
                var text = values[0] == null || values[0] is Avalonia.UnsetValueType ? "" : values[0]?.ToString();

                var type = 0;
                // Index 1 must be a string holding an integer, or the cast or int.Parse throws; a
                // missing or null entry leaves kind 0.
                if (values.Count > 1 && values[1] != null)
                {
                    type = int.Parse((string)values[1]);
                }

                bool value = true;
                if (values.Count > 2 && values[2] is not Avalonia.UnsetValueType)
                {
                    value = (bool)values[2];
                }
                
                // Example: kind "4", flag false and empty text give Red; kind "3" with flag false
                // falls through to LightGray.
                switch (type)
                {
                    case 0:
                    case 1:
                    case 2:
                        if (value == true)
                        {
                            return string.IsNullOrEmpty(text) ? Brushes.Red : Brushes.Gray;
                        }
                        break;
                    case 3:
                        if (value == true)
                        {
                            return Brushes.Gray;
                        }
                        break;
                    case 4:
                        if (value == false)
                        {
                            return string.IsNullOrEmpty(text) ? Brushes.Red : Brushes.Gray;
                        }
                        break;
                }
            }

            return Brushes.LightGray;
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
