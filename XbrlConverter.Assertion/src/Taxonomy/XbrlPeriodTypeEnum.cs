/*
 * Period type values, with instant as the zero default.
 */
namespace XbrlConverter.Assertion.Taxonomy
{
    public enum XbrlPeriodTypeEnum
    {
        instant,
        duration
    }
}
