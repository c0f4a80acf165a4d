/*
 * Exception that only records a file name in FileName and passes no message to the base.
 */
using System;

namespace XbrlConverter.Model.Xlsx
{
    public class RewritableFileOpenException : Exception
    {
        public RewritableFileOpenException(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
