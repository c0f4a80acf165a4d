/*
 * A search hit naming a table cell; SetCurrent marks or unmarks that cell as the selected result,
 * so Header must be set first.
 */
using GalaSoft.MvvmLight;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
	public class TableSearchResult
	{
		public string Name { get; set; }

		public string Id { get; set; }

		public ITableCell Header { get; set; }

		public void SetCurrent(bool isCurrent)
		{
			Header.IsSelectedFoundCell = isCurrent;
		}
	}
}
