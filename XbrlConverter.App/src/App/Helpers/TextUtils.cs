/*
 * Chooses one of three word forms from a number's last two digits, ignoring sign.
 */
using System;

namespace XbrlConverter.App.Helpers
{
  /// <summary>
  /// Воспоомогательные методы для работы с текстом
  /// </summary>
  public class TextUtils
  {
    public static string GetNoun(int number, string one, string two, string five)
    {
      int n = Math.Abs(number);
      n %= 100;
      // Example: 111 gives 11, which takes the five form here, although 11 % 10 would give one.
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
