namespace XbrlConverter.Model
{
    /// <summary>
    /// A file and line of the load input.
    /// </summary>
    public class XbrlDataLoaderSourceFileRelation : IXbrlDataLoaderSourceFileRelation
    {
        public XbrlDataLoaderSourceFileRelation(string fileName, string fileDescription, int? lineNumber)
        {
            FileName = fileName;
            FileDescription = fileDescription;
            LineNumber = lineNumber;
        }

        public string FileName { get; }

        public string FileDescription { get; }

        public int? LineNumber { get; }
    }
}
