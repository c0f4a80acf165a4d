/*
 * Exception for a file that could not be deleted. It keeps the name in FileName and the underlying
 * failure as its inner exception.
 */
using System;
using System.Linq;

namespace XbrlConverter.Export
{
    public class ExportToExcelErrorWhenDeletingFileException : Exception
    {
        public ExportToExcelErrorWhenDeletingFileException(string fileName, Exception e) :
            base(String.Concat("Ошибка удаления файла ", fileName), e)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
