/*
 * Base for the occ-related aspects that holds the raw occ attribute value, which is null when it
 * was not given.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class OccAspect : Aspect
    {
        private string occ;

        internal string Occ
        {
            get
            {
                return occ;
            }
            set
            {
                occ = value;
            }
        }

    }
}
