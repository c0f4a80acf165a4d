/*
 * Turns role names into sheet names that stay unique when compared without regard to case, one per
 * role and in the same order. Each name is filtered and cut to 31 characters. On a clash the
 * generator tries numbered variants ending in _1, _2 and so on until one is free.
 */
using System.Text.RegularExpressions;

namespace XbrlConverter.Model.Xlsx
{
    class XlsxSheetNameGenerator
    {
        public const int MAX_SHEET_NAME_LENGTH = 31;

        /// <summary>
        /// Generates list of unique sheet names
        /// </summary>
        public static List<string> generateSheetNames(List<string> roleNames)
        {
            List<string> result = new List<string>();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string rn in roleNames)
            {
                int i = 0;
                string sheetName;
                do
                {
                    sheetName = createNumeratedSheetName(rn, i);
                    i++;
                } while (dictionary.ContainsKey(sheetName.ToLower()));
                dictionary.Add(sheetName.ToLower(), sheetName.ToLower());
                result.Add(sheetName);
            }
            return result;
        }

        /// <summary>
        /// Filters rolename
        /// removes symbols that cannot be part of sheet name and trims rolename
        /// </summary>
        private static string createNumeratedSheetName(string rn, int count)
        {
            // Keeps only Latin and Cyrillic letters in these ranges, digits and spaces, and drops
            // every other character before the name is cut.
            string filteredRoleName = Regex.Replace(rn, "[^A-Za-zА-Яа-я0-9 ]", "");
            int trueNameLength = filteredRoleName.Length > MAX_SHEET_NAME_LENGTH ? MAX_SHEET_NAME_LENGTH : filteredRoleName.Length;
            if (count == 0)
            {
                return filteredRoleName.Substring(0, trueNameLength);
            } 
            else
            {
                // This is the digit count of the suffix number, so 9 gives 1 and 10 gives 2. The
                // prefix is cut to leave room for the underscore and digits, so a long name gives
                // 29 characters plus "_1", which is 31.
                int suffixLength = (int)(Math.Log10(count) + 1);
                int prefixLength = Math.Min(filteredRoleName.Length, MAX_SHEET_NAME_LENGTH - 1 - suffixLength);
                return $"{filteredRoleName.Substring(0, prefixLength)}_{count}";
            }
        }
    }
}
