/*
 * Wraps a taxonomy linkbase resource for the formula model, passing the taxonomy and parent to
 * FormulaBase and exposing the resource's id, role, title, label and href as read-only properties.
 */
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlAssertionNet
{
    public class FormulaResource : FormulaBase
    {
        private Resource resource;

        public FormulaResource(ITaxonomyXBRL taxonomy, Resource resource, IParentChild parent) : base(taxonomy, parent)
        {
            this.resource = resource;
        }

        public Resource Resource => resource;
        public string Id => resource.id;
        public string Role => resource.role;
        public string Title => resource.title;
        public string Label => resource.label;
        public string Href => resource.href;
    }
}
