/*
 * Captures a fact's unit as a comparable aspect. Non-numeric facts store a null unit, so any two
 * non-numeric facts compare equal on this aspect, and hashing folds the unit into the base hash.
 */
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.ImplicitFilter;

    public class FactAspectUnit : FactAspect
    {
        private readonly Unit? unit;

        public FactAspectUnit(Fact fact) : base(AspectCoverAspectEnum.unit)
        {
            if (fact.IsNumeric)
                unit = fact.Unit;
            else
                unit = null;
        }

        public override bool Equals(object? o)
        {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            if (!base.Equals(o)) return false;
            var that = (FactAspectUnit)o;
            return Equals(unit, that.unit);
        }

        public override int GetHashCode()
        {
            var result = base.GetHashCode();
            // A null unit adds 0, which agrees with Equals treating two nulls as equal.
            result = 31 * result + (unit != null ? unit.GetHashCode() : 0);
            return result;
        }
    }
