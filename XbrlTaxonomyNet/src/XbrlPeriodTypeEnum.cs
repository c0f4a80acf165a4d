/*
 * Period type of a concept: instant (0) or duration (1).
 */
namespace XbrlTaxonomyNet
{
    public enum XbrlPeriodTypeEnum {
        instant, duration
    }
}
