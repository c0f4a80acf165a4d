/*
 * Turns role names into worksheet names that fit the 31-character limit and are unique when case
 * is ignored, returned in the same order as the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace XBRLConverter.Model.Xlsx
{
    class XlsxSheetNameGenerator
    {
        public const int MAX_SHEET_NAME_LENGTH = 31;
        public static List<String> generateSheetNames(List<String> roleNames)
        {
            List<String> results = new List<string>();
            Dictionary<string, string> processedSheetNames = new Dictionary<string, string>();
            foreach (var rn in roleNames)
            {
                // Tries the plain truncated name first, then adds _1, _2 and so on until the
                // lowercased name is not yet taken.
                int count = 0;
                string newSheetName;
                do
                {
                    newSheetName = createNumeratedSheetName(rn, count);
                    count++;
                } while (processedSheetNames.ContainsKey(newSheetName.ToLower()));
                processedSheetNames.Add(newSheetName.ToLower(), newSheetName.ToLower());
                results.Add(newSheetName);
            }
            return results;
        }
        private static string createNumeratedSheetName(string rn, int count)
        {
            // Keeps only Latin and Cyrillic letters, digits and spaces; truncation happens after
            // this cleaning.
            string toRemove = Regex.Replace(rn, @"[^A-Za-zА-Яа-я0-9 ]", "");
            int subStrLength = toRemove.Length > MAX_SHEET_NAME_LENGTH ? MAX_SHEET_NAME_LENGTH : toRemove.Length;
            if (count == 0)
            {
                return toRemove.Substring(0, subStrLength);
            }
            else
            {
                // Gives the digit count of count, e.g. 12 gives 2. The prefix leaves room for the
                // underscore and digits, so a 40-character cleaned name with count 12 becomes 28
                // characters plus "_12", 31 in total.
                int countLength = (int)(Math.Log10(count) + 1);
                int prefixLength = Math.Max(0, Math.Min(subStrLength, MAX_SHEET_NAME_LENGTH - 1 - countLength));
                return String.Format("{0}_{1}", toRemove.Substring(0, prefixLength), count);
            }
        }
    }
}
