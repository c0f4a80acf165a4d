/*
 * Holds the numerator and denominator of a divide unit. Each part is stored as a measure QName
 * together with the measure's node, both obtained from Unit.GetMeasureQname. Only the measure
 * QNames take part in equality and hashing, so two divides from different nodes with the same
 * measures are equal.
 */
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public class Divide
    {
        private readonly XdmNode xdmNode;
        private readonly QName unitNumerator;
        private readonly XdmNode unitNumeratorMeasureXdmNode;
        private readonly QName unitDenominator;
        private readonly XdmNode unitDenominatorMeasureXdmNode;

        
        public Divide(XdmNode xdmNode)
        {
            this.xdmNode = xdmNode;

            // Children other than a numerator or a denominator are ignored. A part that never
            // appears stays null, and if a part repeats, the last occurrence wins.
            var childAxis = xdmNode.EnumerateAxis(XdmAxis.Child);
            while (childAxis.MoveNext())
            {
                var childNode = childAxis.Current;
                QName qName = childNode.NodeName;
                if (Unit.UnitNumeratorQName.Equals(qName))
                {
                    (QName mesure, XdmNode measureXdmNode) = Unit.GetMeasureQname(childNode);
                    unitNumerator = mesure;
                    unitNumeratorMeasureXdmNode = measureXdmNode;
                }
                else if (Unit.UnitDenominatorQName.Equals(qName))
                {
                    (QName mesure, XdmNode measureXdmNode) = Unit.GetMeasureQname(childNode);
                    unitDenominator = mesure;
                    unitDenominatorMeasureXdmNode = measureXdmNode;
                }
            }
        }

        public XdmNode XdmNode => xdmNode;

        public QName UnitNumerator => unitNumerator;


        public XdmNode UnitNumeratorMeasureXdmNode => unitNumeratorMeasureXdmNode;
  

        public QName UnitDenominator => unitDenominator;

        public XdmNode UnitDenominatorMeasureXdmNode => unitDenominatorMeasureXdmNode;

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (!(obj is Divide other)) return false;
            // The static Equals treats two null measures as equal, so two divides that both lack a
            // part still compare equal on it.
            return Equals(unitNumerator, other.unitNumerator) && Equals(unitDenominator, other.unitDenominator);
        }

        public override int GetHashCode()
        {
            // Uses the same two QNames as Equals, 31 per step and 0 for null, so equal divides
            // hash alike.
            int result = unitNumerator != null ? unitNumerator.GetHashCode() : 0;
            result = 31 * result + (unitDenominator != null ? unitDenominator.GetHashCode() : 0);
            return result;
        }
    }
}
