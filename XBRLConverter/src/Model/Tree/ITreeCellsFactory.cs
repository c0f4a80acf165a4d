/*
 * Declares a factory with a single method that supplies an ITableCellValue instance.
 */
using XBRLConverter.Instance;
using TaxonomyReader;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model.Tree
{
    public interface ITreeCellsFactory
    {
        ITableCellValue GetTableCellValue();
    }
}
