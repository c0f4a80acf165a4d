/*
 * Matches facts on the non-dimensional part of their segment. Each context is copied and its
 * xbrldi explicit and typed members are removed. The first xbrli:segment of the copy is compared
 * structurally with the segments of the facts bound to the named variable. A candidate is kept
 * when any one of them compares equal, inverted by Complement, and the copying leaves the loaded
 * contexts unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchNonXDTSegmentFilter : MatchFilter, IAspectCoverFilter
    {
        private static readonly XNamespace dimensionInstanceNamespace = "http://xbrl.org/2006/xbrldi";
        private static readonly XNamespace instanceNamespace = "http://www.xbrl.org/2003/instance";

        private List<string> aspectCovered;

        public MatchNonXDTSegmentFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "non-XDT-segment" };
                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            this.namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> outputItems = new List<FactItem>();
            foreach (FactItem finding in itemsToFilter)
            {

                // Looking up the variable throws when it has no bound items.
                List<FactItem> variableValue = variableSet.variableItems[this.Variable];
                XElement cloneFindingSegment = new XElement(finding.ContextRef.ContextElement);
                cloneFindingSegment.Descendants(dimensionInstanceNamespace + "explicitMember").Remove();
                cloneFindingSegment.Descendants(dimensionInstanceNamespace + "typedMember").Remove();
                // A context with no segment yields null here, and two nulls compare equal in
                // DeepEquals, so contexts without a segment match each other. A segment emptied by
                // the removal does not equal a missing one.
                XElement findingSegment = cloneFindingSegment.Descendants(instanceNamespace + "segment").FirstOrDefault();
                bool matched = false;
                for (int i = 0; i < variableValue.Count; i++)
                {
                    XElement cloneValueSegment = new XElement(variableValue[i].ContextRef.ContextElement);
                    cloneValueSegment.Descendants(dimensionInstanceNamespace + "explicitMember").Remove();
                    cloneValueSegment.Descendants(dimensionInstanceNamespace + "typedMember").Remove();
                    XElement valueSegment = cloneValueSegment.Descendants(instanceNamespace + "segment").FirstOrDefault();
                    // DeepEquals also compares attributes and child elements in order, so the same
                    // content in a different order does not match.
                    if (XNode.DeepEquals(findingSegment, valueSegment))
                    {
                        matched = true;
                        break;
                    }
                }
                if (matched != Complement)
                    outputItems.Add(finding);
            }
            return outputItems;
        }
    }
}
