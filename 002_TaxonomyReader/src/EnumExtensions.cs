/*
 * Maps enum members to and from the text of their Description attributes.
 */
using System;
using System.ComponentModel;

namespace TaxonomyReader
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Scans the members of enum type T in GetNames order and returns the first whose
        /// description exactly equals role, case included.
        /// </summary>
        public static object GetEnumValue(string role, Type T)
        {
            foreach (string name in Enum.GetNames(T))
            {
                Enum val = (Enum)Enum.Parse(T, name);
                if (val.ToDescriptionString() == role)
                    return val;
            }
            return ArcRole.Linkbase;
        }

        public static string ToDescriptionString(this Enum val)
        {
            // Finds the field named after the value and reads its DescriptionAttribute. A member
            // without one yields an empty string.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
