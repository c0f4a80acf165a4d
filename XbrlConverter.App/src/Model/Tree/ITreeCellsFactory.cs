/*
 * Creates the value cells that tree nodes hold.
 */
namespace XbrlConverter.Model.Tree
{
    public interface ITreeCellsFactory
    {
        ITableCellValue GetTableCellValue();
    }
}
