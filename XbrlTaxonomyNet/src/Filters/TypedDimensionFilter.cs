/*
 * Filters typed-dimension aspects by dimension qname and keeps the resource's test expression in
 * Test.
 */
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlTaxonomyNet.Filters;

public class TypedDimensionFilter : DimensionFilter
    {
        public string Test { get; set; }

        internal TypedDimensionFilter(TaxonomyXBRL taxonomy, XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.typedDimension resource) : base(taxonomy, resource, resource.dimension)
        {
            Test = resource.test;
        }

        /// <summary>
        /// The match depends only on the aspect being a typed dimension whose qname equals
        /// Dimension.Qname.
        /// </summary>
        public override bool CheckAspect(XbrlTaxonomyNet.Aspect.Aspect aspect)
        {
            if (aspect is AspectTypedDimension atd && atd.Dimension == Dimension.Qname)
            {
                return true;
            }

            return false;
        }
    }
