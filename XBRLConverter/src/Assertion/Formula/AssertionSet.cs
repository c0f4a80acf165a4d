/*
 * Collects the value and existence assertions held in one extended link. The constructor scans the
 * resources of the link that holds the given resource. It builds one assertion object for each
 * matching resource and passes the namespace map and DTS through to each.
 */
namespace XBRLConverter.Assertion.Formula
{
    using System.Collections.Generic;
    using Linkbase;
    using Taxonomy;

    public class AssertionSet : FormulaResource
    {
        private List<ExistenceAssertion> existenceAssertions;
        private List<ValueAssertion> valueAssertions;

        public List<ExistenceAssertion> ExistenceAssertions
        {
            get
            {
                return this.existenceAssertions;
            }

            set
            {
                this.existenceAssertions = value;
            }
        }

        public List<ValueAssertion> ValueAssertions
        {
            get
            {
                return this.valueAssertions;
            }

            set
            {
                this.valueAssertions = value;
            }
        }

        public AssertionSet(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS _dts)
            : base(resourceAssertion, null)
        {
            this.existenceAssertions = new List<ExistenceAssertion>();
            this.valueAssertions = new List<ValueAssertion>();
            // Matching is by exact local name, so resources of any other kind, and names that
            // differ only in case, are skipped. Each list keeps the order in which the link yields
            // its resources.
            foreach (Resource res in resourceAssertion.ExtendedLinkParent.Resources)
            {
                if (res.LocalName.Equals("valueAssertion"))
                {
                    this.valueAssertions.Add(new ValueAssertion(res, namespaces, _dts));
                }

                if (res.LocalName.Equals("existenceAssertion"))
                {
                    this.existenceAssertions.Add(new ExistenceAssertion(res, namespaces, _dts));
                }
            }
        }
    }
}
