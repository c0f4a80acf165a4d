/*
 * Base for one dimension of a hypercube, holding its concept, qualified name, link and the arc's
 * context element. CreateHypercubeDimension picks the subclass: an explicit dimension when the
 * concept has no typed domain reference, otherwise a typed one.
 */
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class HypercubeDimension
{
    protected ITaxonomyXBRL _taxonomy;
    public Link Link { get; set; }
    public XmlQualifiedName Qname { get; private set; }
    public IConcept Concept { get; private set; }
    public contextElementType ContextElement { get; private set; }

    protected HypercubeDimension(ITaxonomyXBRL taxonomy, Link link, IConcept hcdConcept, contextElementType contextElement)
    {
        _taxonomy = taxonomy;
        this.Qname = hcdConcept.Qname;
        this.Concept = hcdConcept;
        this.Link = link;
        ContextElement = contextElement;
    }

    public virtual bool CheckMember(DimensionMember? member)
    {
        // Subclasses override this; the base rejects every member, the default included.
        return false;
    }

    public static HypercubeDimension CreateHypercubeDimension(ITaxonomyXBRL taxonomy, 
        DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
        Link link, IConcept hcdConcept, contextElementType contextElement)
    {
        // An empty TypedDomainRef, as well as null, selects the explicit kind, which also reads
        // its domain members at construction.
        if(string.IsNullOrEmpty(hcdConcept.TypedDomainRef))
        {
            return new HypercubeExplicitDimension(taxonomy, dimensionMembers, defaultMembers, link, hcdConcept, contextElement);
        }
        else
        {
            return new HypercubeTypedDimension(taxonomy, link, hcdConcept, contextElement);
        }
    }
}
