/*
 * Base class for the aspect classes that derive from it: it holds the optional source string and
 * the formula XML namespace that subclasses use to find child elements.
 */
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class Aspect
    {
        private string source;
        internal string Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
            }
        }
        internal XNamespace formula = "http://xbrl.org/2008/formula";

    }
}
