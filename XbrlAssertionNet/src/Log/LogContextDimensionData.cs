/*
 * Describes one context dimension for logging: the axis concept and its coordinate, with a flag
 * telling explicit members from typed ones.
 */
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.Log
{
    public class LogContextDimensionData
    {

        public AxisTypeEnum AxisType { get; }
        public LogConceptData AxisConcept { get; }
        public LogConceptData AxisCoordinate { get; }


        public LogContextDimensionData(DimensionMember dimensionMember, ITaxonomyXBRL taxonomyXBRL)
        {
            AxisConcept = new LogConceptData(dimensionMember.Dimension, taxonomyXBRL);

            if (dimensionMember is DimensionExplicitMember dimensionExplicitMember)
            {
                AxisType = AxisTypeEnum.EXPLICIT;
                AxisCoordinate = new LogConceptData(dimensionExplicitMember.Member, taxonomyXBRL);
            }
            else if (dimensionMember is DimensionTypedMember typedMember)
            {
                AxisType = AxisTypeEnum.TYPED;
                // A typed member's value is passed as the label, so the domain's label is looked
                // up only when that value is null.
                AxisCoordinate = new LogConceptData(typedMember.Domain, typedMember.Value, taxonomyXBRL);
            }
            else
            {
                // Any other member kind is rejected with ArgumentException.
                throw new ArgumentException();
            }
        }
    }
}
