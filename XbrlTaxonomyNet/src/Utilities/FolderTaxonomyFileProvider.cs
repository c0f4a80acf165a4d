namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// Reads taxonomy files straight from the file system.
    /// </summary>
    public class FolderTaxonomyFileProvider : ITaxonomyFileProvider
    {
        public Stream GetFileByName(string fileName)
        {
            return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void Dispose()
        {
        }
    }
}
