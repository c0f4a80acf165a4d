/*
 * Holds a precondition resource: its test expression, taken from the extendedPrecondition element,
 * and the arc that links it. Any other element type makes the constructor throw ArgumentException.
 */
using System;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlAssertionNet
{
    public class Precondition : FormulaResource
    {
        private readonly string test;
        private readonly Arc arc;

        public Precondition(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, IParentChild parent) : base(taxonomy, resource, parent)
        {
            this.arc = arc;

            extendedPrecondition extNsPr = resource.ElementObject as extendedPrecondition;
            if (extNsPr != null)
                test = extNsPr.test;
            else
                throw new ArgumentException();
        }

        public Arc Arc => arc;
        public string Test => test;
    }
}
