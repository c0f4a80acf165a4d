/*
 * Aspect that carries only a dimension string alongside the inherited Source. It has no
 * constructor of its own, so Dimension is set through its internal setter.
 */
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Aspects
{
    public class DimensionAspect : Aspect
    {
        private string dimension;
        internal string Dimension
        {
            get
            {
                return this.dimension;
            }
            set
            {
                this.dimension = value;
            }
        }
    }
}
