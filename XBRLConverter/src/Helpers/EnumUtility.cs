/*
 * Turns each value of an enum into an object pairing the value with the text of its
 * DescriptionAttribute, for example to fill a list of choices.
 */
using System;
using System.ComponentModel;
using System.Linq;
using XbrlConverter.Model;

namespace XBRLConverter.Helpers
{
    public static class EnumUtility
    {
        public static object[] GetValuesAndDescriptions(Type enumType)
        {
            var Values = Enum.GetValues(enumType).Cast<UpdatePeriodTypeEnum?>();
            // First() throws if any value's member has no DescriptionAttribute.
            var valuesEnumeration = Values.Select(value => new ExchangeEnumTypePeriod
                {
                    Value = value,
                    Description =
                        value.GetType()
                             .GetMember(value.ToString())[0]
                             .GetCustomAttributes(true)
                             .OfType<DescriptionAttribute>()
                             .First().Description,
                });
            return valuesEnumeration.ToArray();
        }
    }

    /// <summary>
    /// One list item: an enum value and the description text shown for it.
    /// </summary>
    public class ExchangeEnumTypePeriod
    {
        public UpdatePeriodTypeEnum? Value { get; set; }

        public string Description { get; set; }
    }
}
