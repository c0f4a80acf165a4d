/*
 * Records which file, with an optional description, and which line a loaded object or error refers
 * to. Values are fixed by the constructors; the reader passes a null line for file-level errors.
 */
namespace XbrlConverter.Model
{
    public class CsvReaderSourceRelation
    {
        public CsvReaderSourceRelation(string file, int? lineNumber)
        {
            FileName = file;
            LineNumber= lineNumber;
        }
        public CsvReaderSourceRelation(string file, string fileDescription, int? lineNumber)
        {
            FileName = file;
            FileDescription = fileDescription;
            LineNumber = lineNumber;
        }
        public string FileName { get; private set; }
        public string FileDescription { get; private set; }
        public int? LineNumber { get; private set; }

    }
}
