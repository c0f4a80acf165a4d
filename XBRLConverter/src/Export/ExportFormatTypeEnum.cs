/*
 * Export format kinds; Decimal is fixed at 1, so Precision is 2 and no member has the value 0.
 */
namespace XBRLConverter.Export
{
    public enum ExportFormatTypeEnum
    {
        Decimal = 1,
        Precision
    }
}
