/*
 * Exception that records the affected file name in FileName and passes no message to the base.
 */
using System;

namespace XbrlConverter.Model.Xlsx
{
    public class RewritableFileLockedException : Exception
    {
        public RewritableFileLockedException(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
