/*
 * Exported fact data types, implicitly numbered from 0 (stringItem) to 4 (qnameItem).
 */
namespace XbrlConverter.Export
{
    public enum ExportFactElTypeEnum
    {
        stringItem,
        numberItem,
        dateItem,
        dateTimeItem,
        qnameItem
    }
}
