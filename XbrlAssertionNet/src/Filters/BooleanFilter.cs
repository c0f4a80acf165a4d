/*
 * Groups child filters for the and/or filter classes. On construction it follows the
 * boolean-filter arcs out of its own resource and turns each target into a Filter, kept in
 * traversal order. The two static factories build an AndFilter or an OrFilter from the matching
 * parsed element. Dependency questions are answered by asking the children and caching the first
 * answer, so the children must be complete before the first query.
 */
using System.Collections.Generic;
using System.Xml;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_boolean_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;

namespace XbrlAssertionNet.Filters
{
    public abstract class BooleanFilter : Filter
    {
        /// <summary>
        /// Filled by readFilters during construction. SubFilters returns this same list, so changes
        /// made through it are seen by the dependency checks only if they happen before those
        /// checks first run and cache.
        /// </summary>
        private List<Filter> subFilters = new List<Filter>();

        public BooleanFilter(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link, IParentChild parent)
            : base(taxonomy, resource, arc, link, parent)
        {
            // Runs inside the base constructor chain, before any subclass constructor body. Each
            // child is built with `this` as its parent.
            readFilters();
        }

        private void readFilters()
        {
            Utils.TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2008/boolean-filter", (taxonomyXBRL, resource, arc, link, parentChild) =>
            {
                // A target can itself be a boolean filter, so nested groups are built recursively
                // during construction.
                Filter filter = Filter.CreateFilter(taxonomyXBRL, resource, arc, link, parentChild);
                subFilters.Add(filter);
            }, this);
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, andFilter filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new AndFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, orFilter filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new OrFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public List<Filter> SubFilters
        {
            get
            {
                return subFilters;
            }
        }

        /// <summary>
        /// Null means not yet computed; after the first read it holds the cached answer.
        /// </summary>
        private bool? isDependOnFactVariable = null;

        private bool isDependOnVariableSet = false;

        public override bool IsDependOnFactVariables
        {
            get
            {
                if (isDependOnFactVariable == null)
                {
                    // Starts false, so a filter with no children reports no dependency.
                    isDependOnFactVariable = false;
                    foreach (Filter filter in SubFilters)
                    {
                        isDependOnFactVariable = isDependOnFactVariable.Value || filter.IsDependOnFactVariables;
                        // Stops at the first child that depends. For example, children answering
                        // false, true, false end the loop at the second child and cache true.
                        if (isDependOnFactVariable.Value)
                        {
                            break;
                        }
                    }
                }
                return isDependOnFactVariable.Value;
            }
        }

        public override System.Collections.Generic.ISet<XmlQualifiedName> DependOnVariables
        {
            get
            {
                if (!isDependOnVariableSet)
                {
                    // The flag is set before the merge loop. A re-entrant call during the loop
                    // therefore returns the partly filled base set instead of merging again.
                    isDependOnVariableSet = true;
                    foreach (Filter filter in SubFilters)
                    {
                        AddDependOnVariables(filter.DependOnVariables);
                    }
                }
                return base.DependOnVariables;
            }
        }
    }
}
