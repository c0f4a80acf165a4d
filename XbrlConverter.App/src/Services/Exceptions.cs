/*
 * Four exception types, each storing the taxonomy version, file name or folder name it concerns in
 * a property that only its constructors set, so a catch block can report or act on that value.
 * Only TaxonomyVersionIsNotLoadedException also has a constructor without a message, which leaves
 * the base Exception's default message.
 */
using System;

namespace XbrlConverter.Services
{
    public class TaxonomyVersionIsNotLoadedException : Exception
    {
        public string Version { get; private set; }

        public TaxonomyVersionIsNotLoadedException(string version)
        {
            Version = version;
        }

        public TaxonomyVersionIsNotLoadedException(string message, string version)
            : base(message)
        {
            Version = version;
        }
    }

    public class FileAlreadyExistsException : Exception
    {
        public string FileName { get; private set; }

        public FileAlreadyExistsException(string message, string fileName)
            : base(message)
        {
            FileName = fileName;
        }

    }

    public class FileFromPackageFolderException : Exception
    {
        public string FileName { get; private set; }

        public FileFromPackageFolderException(string message, string fileName)
            : base(message)
        {
            FileName = fileName;
        }
    }
    public class FolderIsNotEmptyException : Exception
    {
        public string FolderName { get; private set; }

        public FolderIsNotEmptyException(string message, string folderName)
            : base(message)
        {
            FolderName = folderName;
        }
    }
}
