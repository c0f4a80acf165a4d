/*
 * Wraps an XLink resource, copies its identifying attributes and builds an href that points at it
 * within its file.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;

namespace XbrlTaxonomyNet
{
    public class Resource : GenericElement, ILabeledElement, IIdElement, IHrefElement
    {
        private string _href;

        public Resource(TaxonomyXBRL taxonomy, resourceType resource) : base(taxonomy, resource)
        {
            id                  = resource.id;
            type                = resource.type;
            role                = resource.role;
            title               = resource.title;
            label               = resource.label;
        }

        public string id { get; private set; }

        public typeType type { get; private set; }

        public string role { get; private set; }

        public string title { get; private set; }

        public string label { get; private set; }

        public string href
        {
            get
            {
                // The href is built on first read from the owning TaxonomyFile's full name and the
                // id, so file F and id r1 give "F#r1". The resource must already be under a file,
                // and the value is then fixed.
                if (_href == null)
                {
                    var file = this.GetParentOfType<TaxonomyFile>();
                    _href = file.FullName + "#" + id;
                }

                return _href;
            }
        }
    }
}
