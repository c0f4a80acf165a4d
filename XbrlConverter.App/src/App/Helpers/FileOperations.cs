using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace XbrlConverter.App.Helpers
{
  /// <summary>
  /// CopyFile and DelFile only queue work, and CopyDeleteFileNatural carries it out. The queues are
  /// static, shared app-wide, and have no locking.
  /// </summary>
  public static class FileOperations
  {
    /// <summary>
    /// Перемещает файл в новую папку. 
    /// Когда файл перемещается, все его содержимое перемещается, сохраняя его имя файла, но необязательно сохраняя разрешения и ACL.
    /// </summary>
    /// <param name="file">Файл который нужно переместить</param>
    /// <param name="directory">Полное имя нового местоположения для перемещаемого файла.</param>
    /// <returns></returns>
    public static string MoveFile(FileInfo file, string directory)
    {
      string sourcePath = file.FullName;
      string fileName = Path.GetFileName(file.FullName);

      if (File.Exists(sourcePath))
      {
        try
        {
          // File.Move does not overwrite, so an existing target gives null, like any other
          // failure.
          File.Move(sourcePath, Path.Combine(directory, fileName));
          return Path.Combine(directory, fileName);
        }
        catch (Exception) { return null; }
      }
      return null;
    }

    /// <summary>
    /// Includes slash, colon and backslash, so any full path fails the filename check.
    /// </summary>
    static string PROHIBITED_SIGNS = "*|<>?/\":\\\\";

    static List<FileCopyItem> _listAddFileCopyItem = new List<FileCopyItem>();
    static List<string> _listDelFileCopyItem = new List<string>();

    /// <summary>
    /// Запись в очередь файлов для копирования по имени из последней сессии
    /// </summary>
    /// <param name="file">Какой имя файла скопировать в каталог</param>
    /// <param name="directory">Каталог для скопированного файла</param>
    /// <returns>Полное имя файла для присвоения в настройки</returns>
    public static string CopyFile(FileInfo file, string directory)
    {
      // Queued by full source path. A later call for the same file keeps the first target folder.
      var addedfile = _listAddFileCopyItem.FirstOrDefault(f => f.File.FullName == file.FullName);
      if (addedfile == null)
        _listAddFileCopyItem.Add(new FileCopyItem { File = file, Directory = directory });

      // Returns the target path at once; the file is there only after CopyDeleteFileNatural
      // succeeds.
      return Path.Combine(directory, Path.GetFileName(file.FullName));
    }

    /// <summary>
    /// Фактическая активность операции "Копирование файлов" и "Удаление файлов"
    /// </summary>
    public static void CopyDeleteFileNatural()
    {
      // Copies run before deletions, so a file queued for both is copied before it is removed.
      // File.Copy does not overwrite. A failed copy empties both queues, so no queued deletion
      // runs after it, and its error reaches the caller; deletion errors are swallowed.
      foreach (var addCopyFile in _listAddFileCopyItem)
      {
        string sourcePath = addCopyFile.File.FullName;
        string fileName = Path.GetFileName(addCopyFile.File.FullName);

        if (File.Exists(sourcePath))
        {
          try { File.Copy(sourcePath, Path.Combine(addCopyFile.Directory, fileName)); }
          catch (Exception) { _listAddFileCopyItem.Clear(); _listDelFileCopyItem.Clear(); throw; }
        }
      }
      // Both queues are emptied even when items failed, so failed work is not retried.
      _listAddFileCopyItem.Clear();

      foreach (var filePath in _listDelFileCopyItem)
      {
        if (File.Exists(filePath))
        {
          try { File.Delete(filePath); }
          catch (Exception) { }
        }
      }
      _listDelFileCopyItem.Clear();
    }

    /// <summary>
    /// Запись в очередь "Удаление файлов"
    /// </summary>
    /// <param name="filePath">Полное системное имя файла</param>
    public static void DelFile(string filePath)
    {
      // Duplicates are matched by exact, case-sensitive string.
      if (!_listDelFileCopyItem.Contains(filePath))
        _listDelFileCopyItem.Add(filePath);
    }

    /// <summary>
    /// Определяет закончилось ли пространство на дисках
    /// </summary>
    public static bool IsDiskFull(Exception ex)
    {
      const int HR_ERROR_HANDLE_DISK_FULL = 0x27;
      const int HR_ERROR_DISK_FULL = 0x70;
      // Keeps the low 16 bits, the Win32 error code; for example 0x80070070 becomes 0x70.
      int hr = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
      return hr == HR_ERROR_HANDLE_DISK_FULL || hr == HR_ERROR_DISK_FULL;
    }

    /// <summary>
    /// Проверяет имя файла на запрещенные знаки
    /// </summary>
    /// <param name="fileName">Имя проверяемого файла</param>
    public static bool CheckingFilenameForForbiddenCharacters(string fileName)
    {
      return CheckingFilenameForForbiddenCharacters(fileName, string.Empty);
    }

    /// <summary>
    /// Проверяет исходя из расширения имя файла на запрещенные знаки
    /// </summary>
    /// <param name="fileName">Имя проверяемого файла</param>
    /// <param name="extension">Расширение файла необходимое к проверке ('.xdnb', '.xml')</param>
    public static bool CheckingFilenameForForbiddenCharacters(string fileName, string extension)
    {
      // A null or blank name counts as valid.
      if (string.IsNullOrWhiteSpace(fileName)) return true;

      // Replace removes every occurrence of the extension text, so "a.xml.xml" with ".xml" becomes
      // "a".
      if (!string.IsNullOrWhiteSpace(extension) && fileName.EndsWith(extension))
      {
        fileName = fileName.Replace(extension, string.Empty);
      }

      foreach (var c in PROHIBITED_SIGNS)
      {
        if (fileName.Contains(c))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Заменяет запрещённые знаки на подставляемый знак в имени файла
    /// </summary>
    /// <param name="fileName">Имя проверяемого файла</param>
    public static string ReplaceForbiddenCharactersInFilename(string fileName, string substitution)
    {
      return ReplaceForbiddenCharactersInFilename(fileName, string.Empty, substitution);
    }

    /// <summary>
    /// Заменяет запрещённые символы на подставляемый знак в имени файла
    /// </summary>
    /// <param name="fileName">Имя проверяемого файла</param>
    /// <param name="extension">Расширение файла необходимое к проверке ('.xdnb', '.xml')</param>
    public static string ReplaceForbiddenCharactersInFilename(string fileName, string extension, string substitution)
    {
      // Null or blank input yields an empty string.
      string str = string.Empty;

      if (!string.IsNullOrWhiteSpace(fileName))
      {
        if (!string.IsNullOrWhiteSpace(extension) && fileName.EndsWith(extension))
        {
          fileName = fileName.Replace(extension, string.Empty);
        }

        int length = fileName.Length;
        int countProhibetSigns = PROHIBITED_SIGNS.Length;
        char fileNameChar;
        char prohibetSigns;
        // Tracks whether the current character was replaced. It resets after each replacement, so
        // "a:b" with "_" gives "a_b". The substitution may be empty or longer than one character.
        bool startZnak = true;

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < length; i++)
        {
          fileNameChar = fileName[i];

          for (int j = 0; j < countProhibetSigns; j++)
          {
            prohibetSigns = PROHIBITED_SIGNS[j];
            if (prohibetSigns.Equals(fileNameChar))
            {
              sb.Append(substitution);
              startZnak = false;
              break;
            }
          }

          if (startZnak)
            sb.Append(fileNameChar);
          else
            startZnak = true;

        }

        str = sb.ToString();
      }

      return str;
    }
  }
}
