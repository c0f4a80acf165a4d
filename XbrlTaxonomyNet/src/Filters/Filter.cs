/*
 * Base type for filter resources, with a factory that picks the concrete filter from the generated
 * resource type. The base CheckAspect rejects every aspect, so only subclasses that override it
 * can match anything.
 */
using System;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.Utilities;

namespace XbrlTaxonomyNet.Filters;

public class Filter : Resource
    {

        protected Filter(TaxonomyXBRL taxonomy, XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype resource) : base(taxonomy, resource)
        {
        }

        /// <summary>
        /// Explicit and typed dimension resources are supported. Any other resource type raises
        /// NotImplementedException, whose message includes the runtime type.
        /// </summary>
        internal static Filter CreateFilter(TaxonomyXBRL taxonomy, XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype resource)
        {
            if (resource is XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.explicitDimension explicitDimensionResource)
            {
                return new ExplicitDimensionFilter(taxonomy, explicitDimensionResource);
            }
            else if (resource is XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.typedDimension typedDimensionResource)
            {
                return new TypedDimensionFilter(taxonomy, typedDimensionResource);
            }
            else 
                throw new NotImplementedException($"Не реализовано создание фильтра {resource.GetType()}");
        }

        public virtual bool CheckAspect(Aspect.Aspect aspect)
        {
            return false;
        }
    }
