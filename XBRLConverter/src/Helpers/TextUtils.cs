/*
 * Picks one of three noun forms for a count. For example, 21 gives one, 23 gives two, and 12 or 25
 * give five.
 */
using System;

namespace XBRLConverter.Helpers
{
    public class TextUtils
    {
        public static string GetNoun(int number, string one, string two, string five)
        {
            int n = Math.Abs(number);

            n %= 100;

            // Covers the teens on the last two digits, so 111 reduces to 11 and takes five.
            if (n >= 5 && n <= 20)
            {
                return five;
            }

            n %= 10;

            if (n == 1)
            {
                return one;
            }

            if (n >= 2 && n <= 4)
            {
                return two;
            }

            return five;
        }
    }
}
