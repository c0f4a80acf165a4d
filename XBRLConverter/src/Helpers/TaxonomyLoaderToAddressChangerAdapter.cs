/*
 * Adapts a TaxonomyLoader to IAddressChanger, so code that only needs to rewrite addresses can use
 * the loader's meta-info mapping from HTTP addresses to local ones.
 */
using TaxonomyReader;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Helpers
{
    public class TaxonomyLoaderToAddressChangerAdapter : IAddressChanger
    {
        private TaxonomyLoader _taxonomyLoader;
        public TaxonomyLoaderToAddressChangerAdapter(TaxonomyLoader taxonomyLoader)
        {
            _taxonomyLoader = taxonomyLoader;
        }

        public string ChangeHttpAddressToLocal(string httpAddress)
        {
            return _taxonomyLoader.ChangeHttpAddressesToLocalFromMetaInfo(httpAddress);
        }
    }
}
