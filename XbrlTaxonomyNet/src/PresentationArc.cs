/*
 * Presentation arc node that adds the arc's preferred label role to the data Arc keeps.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlTaxonomyNet
{
    public class PresentationArc : Arc
    {
        public PresentationArc(TaxonomyXBRL taxonomy, presentationArc arc) :
            base(taxonomy, arc)
        {
            preferedLabel = arc.preferredLabel;
        }

        public string preferedLabel { get; private set; }
    }
}
