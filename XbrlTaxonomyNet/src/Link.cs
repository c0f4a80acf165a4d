/*
 * Wraps a deserialized XLink extended link as a tree node, copying its type, role and title once
 * in the constructor so later changes to the source object are not reflected.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Extended link wrapper. InformationProvider.ListTables returns its role as the table key.
    /// </summary>
    public class Link : GenericElement
    {
        public Link(TaxonomyXBRL taxonomy, extendedType plink) :
            base(taxonomy, plink)
        {
            Items = Items;
            type = plink.type;
            role = plink.role;
            title = plink.title;
            link = plink;
        }

        public object[] Items { get; private set; }

        public typeType type { get; private set; }

        public string role { get; private set; }

        public string Role => role;

        public string title { get; private set; }

        /// <summary>
        /// Holds the same object as ElementObject; GetOpenAspects tests its runtime type to pick
        /// definition links.
        /// </summary>
        public extendedType link { get; private set; }
    }
}
