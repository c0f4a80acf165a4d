/*
 * Keeps facts whose context period satisfies a boolean XPath test read from the filter resource,
 * evaluated with the period's XDM node as the context item. The test text also supplies the
 * variable names this filter depends on, which DependOnVariables gathers lazily. With no such
 * dependency, EvaluateFilter runs the test over the whole list using an empty variable list.
 * Otherwise EvaluateFilter passes the list through, and CheckMatch runs the test per fact with
 * variables built from the dependent values. Unlike the date filters, facts without a context are
 * dropped even when the filter is complemented.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XPath2ExpressionNet;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_period_filter;

namespace XbrlAssertionNet.Filters
{
    public class PeriodFilter : PeriodCoverFilter, IPeriodFilters
    {
        private string test;
        private ISet<XmlQualifiedName> dependOnVariable;

        public PeriodFilter(ITaxonomyXBRL taxonomy, period filterResource, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            test = filterResource.test;
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, period filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new PeriodFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public string Test => test;

        public override ISet<System.Xml.XmlQualifiedName> DependOnVariables
        {
            get
            {
                // First access registers the variables named in Test with the base class, then
                // caches the base set for later calls.
                if (dependOnVariable == null)
                {
                    AddDependOnVariables(Utils.GetVaribles(Taxonomy.NamespaceManager, Test));
                    dependOnVariable = base.DependOnVariables;
                }
                return dependOnVariable;
            }
        }


        /// <summary>
        /// Requires fact.Context to be non-null, and every caller checks this first. The variable
        /// names are taken from Test again here, and VariableSet resolves their values from the
        /// instance document and the supplied variables.
        /// </summary>
        private bool CheckTest(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, Fact fact, IList<IExpressionVariable> variables)
        {
            var variableSet = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager, Test);
            var vals = VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, variableSet, variables, false);
            return xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, vals, fact.Context.Period.XdmNode);
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            if (IsDependOnFactVariables)
            {
                return itemList;
            }

            if (!IsComplement)
            {
                return itemList.Where(p =>
                {
                    if (p is Fact fact && fact.Context != null)
                    {
                        return CheckTest(xpath2ExpressionEvaluator, fact, new List<IExpressionVariable>());
                    }
                    return false;
                }).ToList();
            }
            else
            {
                return itemList.Where(p =>
                {
                    if (p is Fact fact && fact.Context != null)
                    {
                        return !CheckTest(xpath2ExpressionEvaluator, fact, new List<IExpressionVariable>());
                    }
                    return false;
                }).ToList();
            }
        }

        /// <summary>
        /// 0 - 0 = 0
        /// 0 - 1 = 1 
        /// 1 - 0 = 1
        /// 1 - 1 = 0
        /// </summary>
        public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
        {
            if (!IsDependOnFactVariables)
            {
                return true;
            }

            // Turns the dependent variable values into expression variables, which CheckTest
            // passes to VariableSet alongside the names found in Test.
            var filterValirables = GetExpressionVarsFromCombination(dependentVariableValues);
           
            if (itemToFilter is Fact fact && fact.Context != null)
            {
                var matched = CheckTest(xpath2ExpressionEvaluator, fact, filterValirables);
                return IsComplement? !matched : matched;

            }
            // Non-Fact items and facts without a context are rejected whether or not the filter is
            // complemented.
            return false;
        }
    }
}
