/*
 * Creates value cells, header cells of a given item type, and Z-axis headers.
 */
namespace XbrlConverter.Model;

public interface ITableCellsFactory
{
    ITableCellValue GetTableCellValue();

    ITableCellHeader GetTableCellHeader(TableCellItemTypeEnum tableCellItemType);

    AxisZHeaders GetAxisZHeaders();

    AxisZHeader GetAxisZHeader();

}
