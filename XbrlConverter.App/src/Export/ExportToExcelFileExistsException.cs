/*
 * Exception with the default message that carries a file name in FileName; ProcessExportToExcel
 * rethrows it.
 */
using System;

namespace XbrlConverter.Export
{
    public class ExportToExcelFileExistsException : Exception
    {
        public ExportToExcelFileExistsException(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

}
