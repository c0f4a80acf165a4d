using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The base implementation keeps no model fact and never reports a match; subclasses override
    /// both members.
    /// </summary>
    public abstract class VariableDependentFilter : Filter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableDependentFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="dts">The dts.</param>
        public VariableDependentFilter(Resource resource, DTS dts) : base(resource, dts)
        {
        }
        public string Variable { get; protected set;}

        public virtual void SetModelFact(FactItem modelFact)
        {
            
        }

        public virtual bool CheckMatch(FactItem currentFact)
        {
            return false;
        }
    }
}
