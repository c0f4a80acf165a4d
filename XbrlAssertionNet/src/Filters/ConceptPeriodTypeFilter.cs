/*
 * Keeps facts whose concept, looked up in the taxonomy by the fact's QName, has the configured
 * period type. IsComplement inverts the test, and items that are not Fact are never kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter;

using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Filters
{
    public class ConceptPeriodTypeFilter : ConceptCoverFilter
    {
        private readonly ConceptPeriodTypeEnum conceptPeriodType;

        public ConceptPeriodTypeFilter(ITaxonomyXBRL taxonomy, conceptPeriodType filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
            : base(taxonomy, resource, arc, link, parent)
        {
            ConceptPeriodTypeEnum cpt;
            // Converts the parsed XML enum into ConceptPeriodTypeEnum by member name. A name that
            // has no counterpart fails the parse and the constructor throws.
            if (Enum.TryParse(filterResource.periodType.ToString(),out cpt))
            {
                conceptPeriodType = cpt;
            } else
            {
                throw new ArgumentException();
            }
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            if (!IsComplement)
            {
                // The concept is looked up again for every fact on every call; nothing is cached
                // between evaluations.
                return itemList.Where(p => p is Fact && Taxonomy.GetConceptByQname(((Fact)p).Qname).PeriodType.Equals(conceptPeriodType)).ToList();
            }
            else
            {
                return itemList.Where(p => p is Fact && !Taxonomy.GetConceptByQname(((Fact)p).Qname).PeriodType.Equals(conceptPeriodType)).ToList();
            }
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, conceptPeriodType filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new ConceptPeriodTypeFilter(taxonomy, filterResource, resource, arc, link, parent);
        }
    }
}
