namespace XbrlConverter.Model
{
    /// <summary>
    /// A file attached to a report package: its name in the package archive and its description
    /// (kept as the zip entry comment).
    /// </summary>
    public class PackageAttachment
    {
        public PackageAttachment(string zipFileName, string description)
        {
            ZipFileName = zipFileName;
            Description = description;
        }

        public string ZipFileName { get; }

        public string Description { get; }
    }
}
