/*
 * Base for match filters on a single dimension aspect. It passes the dimensions aspect to
 * MatchModel and reports which dimension the filter covers. The covered set is fixed in the
 * constructor from the resource's dimension, and the include set returns it only while IsCover
 * holds; nothing is ever excluded.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Xml;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;

namespace XbrlAssertionNet.Filters
{
    public abstract class DimensionMatchModel: MatchModel, IDimensionsCovered, IAspectsCovered
    {
        private readonly XmlQualifiedName dimension;
        private readonly ISet<XmlQualifiedName> dimensionsCovered;


        public DimensionMatchModel(ITaxonomyXBRL taxonomy, dimensionmatchmodel filterResource, Resource resource, Arc arc, XbrlTaxonomyNet.Link link, IParentChild parent) :
            base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.dimensions, parent)
        {
            dimension = filterResource.dimension;
            // A missing dimension gives an empty covered set rather than a set that holds null.
            if (dimension != null)
            {
                dimensionsCovered = ImmutableHashSet.Create(dimension);
            }
            else
            {
                dimensionsCovered = ImmutableHashSet<XmlQualifiedName>.Empty;
            }
        }


        /// <summary>
        /// qname
        /// </summary>
        public XmlQualifiedName Dimension
        {
            get
            {
                return dimension;
            }
        }

        public ISet<XmlQualifiedName> AspectExcludeDimension
        {
            get
            {
                return ImmutableHashSet<XmlQualifiedName>.Empty;
            }
        }

        public ISet<XmlQualifiedName> AspectIncludeDimension
        {
            get
            {
                if (IsCover)
                {
                    return dimensionsCovered;
                }
                return ImmutableHashSet<XmlQualifiedName>.Empty;
            }
        }
    }
}
