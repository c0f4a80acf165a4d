/*
 * Returns a file provider for a given file name.
 */
namespace XbrlTaxonomyNet.Utilities
{
    public interface ITaxonomyFileProviderFactory
    {
        ITaxonomyFileProvider GetProvider(string fileName);
    }
}
