/*
 * Collects the value and existence assertions that sit alongside a given resource in its extended
 * link, building each one with the same namespace map and DTS. The constructor fills both lists at
 * once, and the setters let callers replace them later.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using System;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Formula
{
    public class AssertionSet : FormulaResource
    {
        #region Members
        List<ExistenceAssertion> existenceAssertions;
        List<ValueAssertion> valueAssertions;
        #endregion

        #region Properties
        public List<ExistenceAssertion> ExistenceAssertions
        {
            get => existenceAssertions; set => existenceAssertions = value;
        }
        public List<ValueAssertion> ValueAssertions
        {
            get => valueAssertions; set => valueAssertions = value;
        }
        #endregion

        #region Constructors

        public AssertionSet(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS _dts) : base(resourceAssertion)
        {
            existenceAssertions = new List<ExistenceAssertion> ();
            valueAssertions = new List<ValueAssertion>();
            // Scans every resource in the parent extended link, not only those joined to this set
            // by arcs; resources with any other local name are skipped, and the name match is
            // case-sensitive.
            foreach (Resource r in resourceAssertion.ExtendedLinkParent.Resources)
            {
                if(r.LocalName.Equals("valueAssertion"))
                {
                    valueAssertions.Add(new ValueAssertion(r, namespaces,_dts));
                }
                if(r.LocalName.Equals("existenceAssertion"))
                {
                    existenceAssertions.Add(new ExistenceAssertion(r, namespaces, _dts));
                }
            }
        }

        #endregion

        #region Methods


        #endregion

    }
}
