using System;
using System.IO;

namespace XbrlConverter.App.Helpers
{
  public static class DirectoryOperations
  {
    /// <summary>
    /// Максимальная длина пути к папке (если у вас включены длинные пути - тогда 32000)
    /// </summary>
    public const int MAX_LENGTH_PATH_STRING_TO_DIRECTORY = 248;

    /// <summary>
    /// Проверяет существует ли каталог
    /// </summary>
    /// <param name="path">Полный путь к дирректории</param>
    /// <param name="needCreate">Если параметр является true создаёт каталог если каталога не существует, если false возвращает только значение того, находится ли в заданном пути существующий каталог. </param>
    public static bool CheckExistsDirectory(string path, bool needCreate)
    {
      // Relative paths resolve against the current directory. Null or empty input throws here.
      string dir = Path.GetFullPath(path);
      bool isDirExists = Directory.Exists(dir);
      // Existence is checked again after creating, so the result reflects the folder as it
      // actually is.
      if (!isDirExists & needCreate) { Directory.CreateDirectory(dir); isDirExists = Directory.Exists(dir); }
      return isDirExists;
    }

    /// <summary>
    /// Проверяет path на запрещенные символы
    /// </summary>
    /// <param name="path">Путь к дирректории</param>
    /// <param name="character">Некорректный символ</param>
    public static bool CheckingDirectoryPathForForbiddenCharacters(string path, out char character)
    {
      character = '\0';
      // A null, empty or blank path counts as valid.
      if (string.IsNullOrWhiteSpace(path)) return true;

      foreach (var c in PROHIBITED_SIGNS)
      {
        if (path.Contains(c))
        {
          character = c;
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Separators and colon are not listed, so full paths pass. The first forbidden character in
    /// this order is reported.
    /// </summary>
    static string PROHIBITED_SIGNS = "*|<>?\"";

  }
}
