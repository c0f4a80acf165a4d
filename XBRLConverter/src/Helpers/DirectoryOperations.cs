/*
 * Checks whether a directory exists and can create it on request. It also scans a path for a fixed
 * set of forbidden characters.
 */
using System;
using System.IO;
using System.Linq;

namespace XBRLConverter.Helpers
{
    public static class DirectoryOperations
    {
        public const int MAX_LENGTH_PATH_STRING_TO_DIRECTORY = 248;
        static String PROHIBITED_SIGNS = @"*|<>?/""";

        public static bool CheckExistsDirectory(string path, bool needCreate)
        {
            // GetFullPath resolves a relative path against the process's current directory. It
            // throws on null or invalid input before any existence check.
            var fullPath = Path.GetFullPath(path);
            var existsFolder = Directory.Exists(fullPath);

            if (!existsFolder && needCreate)
            {
                Directory.CreateDirectory(fullPath);

                // Checked again after creation, so the result reflects the disk rather than
                // assuming creation worked.
                existsFolder = Directory.Exists(fullPath);
            }

            return existsFolder;
        }


        /// <summary>
        /// Null or whitespace counts as valid. On the first match, the character is reported and
        /// false is returned. Colon and backslash are not in the set, so drive letters and Windows
        /// separators pass.
        /// </summary>
        public static bool CheckingDirectoryPathForForbiddenCharacters(String path, out Char character)
        {
            character = default(char);

            if (String.IsNullOrWhiteSpace(path)) return true;

            Char sign;

            for (var i = 0; i < PROHIBITED_SIGNS.Length; i++)
            {
                sign = PROHIBITED_SIGNS[i];

                if (path.Contains(sign))
                {
                    character = sign;

                    return false;
                }
            }

            return true;
        }

    }
}
