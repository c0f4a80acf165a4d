namespace XbrlTaxonomyNet.Utilities
{
    /// <summary>
    /// Gives a zip provider when the taxonomy path is a .zip package file, and a folder provider
    /// otherwise.
    /// </summary>
    public class TaxonomyFileProviderFactory : ITaxonomyFileProviderFactory
    {
        public ITaxonomyFileProvider GetProvider(string fileName)
        {
            if (File.Exists(fileName) && fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return new ZipTaxonomyFileProvider(fileName);
            }
            return new FolderTaxonomyFileProvider();
        }
    }
}
