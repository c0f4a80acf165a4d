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
        /// Parses each member name of T and compares its description with role exactly, case
        /// included, returning the first match; when none matches it returns ArcRole.Linkbase
        /// whatever T is.
        /// </summary>
        public static object GetEnumValue(this string role,Type T)
        {
            string[] Names = Enum.GetNames(T);
            foreach (string str in Names)
            {
                Enum obj = (Enum)(Enum.Parse(T, str));
                if (obj.ToDescriptionString() == role)
                {
                    return obj;
                }
            }
            return ArcRole.Linkbase;
        }
        public static string ToDescriptionString(this Enum val)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
