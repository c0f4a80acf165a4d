/*
 * Turns role names into unique sheet names. Any character other than a Latin or Cyrillic letter, a
 * digit or a space is removed, and the rest is cut to 31 characters. A name already taken,
 * ignoring case, is replaced by a shortened prefix plus _1, _2 and so on. Example: "Balance" twice
 * gives "Balance" and then "Balan_1".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XbrlConverter.Model.Forms.Xlsx;

class FormXlsxSheetNameGenerator
{
    public const int MAX_SHEET_NAME_LENGTH = 31; 

    public static List<string> generateSheetNames(List<string> roleNames)
    {
        List<string> sheetNames = new List<string>();
        Dictionary<string, string> liteShName = new Dictionary<string, string>();
        foreach (var rn in roleNames)
        {
            int count = 0;
            string shName;
            do
            {
                shName = createNumeratedSheetName(rn, count);
                count++;
            } while (liteShName.ContainsKey(shName.ToLower()));
            liteShName.Add(shName.ToLower(), shName.ToLower());
            sheetNames.Add(shName);
        }
        return sheetNames;
    }

    private static string createNumeratedSheetName(string rn, int count)
    {
        string regexp = "[^A-Za-zА-Яа-я0-9 ]";
        string firstPart = Regex.Replace(rn, regexp, "");
        int j = firstPart.Length > MAX_SHEET_NAME_LENGTH ? MAX_SHEET_NAME_LENGTH : firstPart.Length;

        if (count == 0)
        {
            return firstPart.Substring(0, j);
        }
        else
        {
            // digit is the number of decimal digits in count. The prefix loses digit + 1
            // characters even when the name is short, so a 31-character name with count 10 keeps
            // 28 characters before "_10".
            int digit = (int)(Math.Log10(count) + 1);
            return $"{firstPart.Substring(0, Math.Max(0, j - 1 - digit))}_{count}";
        }
    }
}
