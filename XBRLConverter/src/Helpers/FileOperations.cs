using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace XBRLConverter.Helpers
{
    /// <summary>
    /// Copies and deletes wait in static lists until CopyDeleteFileNatural runs them together.
    /// Moves happen at once.
    /// </summary>
    public static class FileOperations
    {
        /// <summary>
        /// Unlike the directory check, colon and backslash are forbidden here, because a file name
        /// may not contain path parts.
        /// </summary>
        private static String PROHIBITED_SIGNS = @"*|<>?/"":\\";

        private static List<FileCopyItem> _listAddFileCopyItem = new List<FileCopyItem>();

        private static List<String> _listDelFileCopyItem = new List<String>();

        /// <summary>
        /// Moves at once and keeps the file name. Returns the new full path, or null when the
        /// source is missing or the move throws, for example because the target exists.
        /// </summary>
        public static String MoveFile(FileInfo file, String directory)
        {
            var oldFileName = file.FullName;
            var newFileName = Path.GetFileName(file.FullName);

            if (File.Exists(oldFileName))
            {
                try
                {
                    File.Move(oldFileName, Path.Combine(directory, newFileName));

                    return Path.Combine(directory, newFileName);
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Only queues the copy and returns the path the file will have. A second call for the same
        /// source is not queued again, so the directory from the first call is kept.
        /// </summary>
        public static String CopyFile(FileInfo file, String directory)
        {
            var copyItem = _listAddFileCopyItem.FirstOrDefault(f => f.File.FullName == file.FullName);

            if (copyItem == null) _listAddFileCopyItem.Add(new FileCopyItem() { File = file, Directory = directory });

            return Path.Combine(directory, Path.GetFileName(file.FullName));
        }

        /// <summary>
        /// Queued copies run first, then queued deletes, so a file in both lists is copied before
        /// it is removed. A failed copy is thrown, failed deletes are skipped, and both queues are
        /// cleared.
        /// </summary>
        public static void CopyDeleteFileNatural()
        {
            foreach (var file in _listAddFileCopyItem)
            {
                var oldFileName = file.File.FullName;
                var newFileName = Path.GetFileName(file.File.FullName);

                if (File.Exists(oldFileName))
                {
                    try
                    {
                        // File.Copy without overwrite throws when the target exists. A failed copy
                        // empties both queues, so no queued delete runs after it, and its error
                        // reaches the caller.
                        File.Copy(oldFileName, Path.Combine(file.Directory, newFileName));
                    }
                    catch (Exception ex)
                    {
                        _listAddFileCopyItem.Clear();
                        _listDelFileCopyItem.Clear();
                        throw;
                    }
                }
            }

            _listAddFileCopyItem.Clear();

            foreach (var item in _listDelFileCopyItem)
            {
                if (File.Exists(item))
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            _listDelFileCopyItem.Clear();
        }

        /// <summary>
        /// Each path is queued once. The file is removed only when CopyDeleteFileNatural runs.
        /// </summary>
        public static void DelFile(String filePath)
        {
            if (!_listDelFileCopyItem.Contains(filePath)) _listDelFileCopyItem.Add(filePath);
        }

        public static bool IsDiskFull(System.Exception ex)
        {
            // The low 16 bits of the HRESULT hold the Win32 error code. For example, 0x80070070
            // masks to 0x70, which is 112.
            int hr = Marshal.GetHRForException(ex) & ((1 << 16) - 1);
            return hr == 39 /* ERROR_HANDLE_DISK_FULL */
                || hr == 112 /* ERROR_DISK_FULL */;
        }


        /// <summary>
        /// Проверка имени файла на наличие запрещеннных символов
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Возвращается false, если в имени присутвуют запрещенные символы иначе true</returns>
        public static bool CheckingFilenameForForbiddenCharacters(String fileName)
        {
            return CheckingFilenameForForbiddenCharacters(fileName, String.Empty);
        }

        /// <summary>
        /// Проверка имени файла на наличие запрещеннных символов
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="extension">Расширение файла</param>
        /// <returns>Возвращается false, если в имени присутвуют запрещенные символы иначе true</returns>
        public static bool CheckingFilenameForForbiddenCharacters(String fileName, String extension)
        {
            // Null, empty and blank names pass the check.
            if (String.IsNullOrWhiteSpace(fileName)) return true;

            // Once a matching extension is stripped, forbidden signs inside the extension are not
            // reported.
            if (!String.IsNullOrWhiteSpace(extension) && fileName.EndsWith(extension))
                fileName = fileName.Replace(extension, String.Empty);

            Char sign;

            for (var i = 0; i < PROHIBITED_SIGNS.Length; i++)
            {
                sign = PROHIBITED_SIGNS[i];

                if (fileName.Contains(sign)) return false;
            }

            return true;
        }



        /// <summary>
        /// Замена запрещенных символов в имени файла на указанные
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="substitution">Подстановочное значение</param>
        /// <returns>Возвращается имя файла с замененными запрещенными символами</returns>
        public static String ReplaceForbiddenCharactersInFilename(String fileName, String substitution)
        {
            return ReplaceForbiddenCharactersInFilename(fileName, String.Empty, substitution);
        }

        /// <summary>
        /// Замена запрещенных символов в имени файла на указанные
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="extension">Расширение файла</param>
        /// <param name="substitution">Подстановочное значение</param>
        /// <returns>Возвращается имя файла с замененными запрещенными символами</returns>
        public static String ReplaceForbiddenCharactersInFilename(String fileName, String extension, String substitution)
        {
            // Blank input gives an empty string. A matching extension is stripped and not put back
            // on the result.
            var result = String.Empty;

            if (!String.IsNullOrWhiteSpace(fileName))
            {
                if (!String.IsNullOrWhiteSpace(extension) && fileName.EndsWith(extension))
                    fileName = fileName.Replace(extension, String.Empty);

                var fileLenth = fileName.Length;
                var signLenth = PROHIBITED_SIGNS.Length;
                Char fileSign, prohibitedSign;
                StringBuilder strBuilder = new StringBuilder();
                // Set when the current sign was replaced, so the sign itself is not appended too.
                // Reset before the next sign. For example, "a:b" with "_" gives "a_b".
                bool noReplaceNextSign = true;
                for (var i = 0; i < fileLenth; i++)
                {
                    fileSign = fileName[i];

                    for (var j = 0; j < signLenth; j++)
                    {
                        prohibitedSign = PROHIBITED_SIGNS[j];

                        if (prohibitedSign.Equals(fileSign))
                        {
                            strBuilder.Append(substitution);

                            noReplaceNextSign = false;

                            break;
                        }
                    }

                    if (noReplaceNextSign) strBuilder.Append(fileSign);
                    else noReplaceNextSign = true;

                }

                result = strBuilder.ToString();
            }

            return result;
        }

    }

    
}
