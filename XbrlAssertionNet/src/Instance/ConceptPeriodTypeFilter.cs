/*
 * Filters facts by the period type declared on their concept in the taxonomy. The constructor
 * fixes the wanted period type, and EvaluateFilter keeps the facts whose concept matches it, or,
 * for a complement filter, the facts whose concept does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Filters;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter;

namespace XbrlAssertionNet.Instance
{
    public class ConceptPeriodTypeFilter : ConceptCoverFilter
    {
        private readonly ConceptPeriodTypeEnum conceptPeriodType;

        public ConceptPeriodTypeFilter(ITaxonomyXBRL taxonomy, conceptPeriodType filterResource,
       Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            // The generated period type value is converted to this library's enum by its name. A
            // name with no matching enum member raises ArgumentException, so an unsupported period
            // type fails when the filter is built, not when facts are evaluated.
            if (Enum.TryParse(filterResource.periodType.ToString(), out ConceptPeriodTypeEnum periodType))
            {
                this.conceptPeriodType = periodType;
            }
            else 
            {
                throw new ArgumentException();
            }
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
            IList<IFactItem> itemList)
        {
            // Items that are not Fact are dropped in both branches. Each kept fact costs one
            // concept lookup by its QName.
            if (!IsComplement)
            { //pass concepts that have PeriodType == PeriodType
                return itemList.Where(p =>
      p is Fact &&
      Taxonomy.GetConceptByQname(((Fact) p).Qname).PeriodType.Equals(conceptPeriodType)).ToList();
            }

            //fail concepts that have PeriodType == PeriodType
            return itemList.Where(p =>
                p is Fact && !Taxonomy.GetConceptByQname(((Fact)p).Qname).PeriodType.Equals(conceptPeriodType)).ToList();
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, conceptPeriodType filterResource,
              Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new ConceptPeriodTypeFilter(taxonomy, filterResource, resource, arc, link, parent);
        }
    }
}
