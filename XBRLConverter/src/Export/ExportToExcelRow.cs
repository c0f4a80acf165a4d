/*
 * One mutable row reused across the whole tree walk: hierarchy labels keyed by level, a row index
 * and the current fact.
 */
using System.Collections.Generic;

namespace XBRLConverter.Export
{
    public class ExportToExcelRow
    {
        public readonly Dictionary<int, string> HierarchyLevels = new Dictionary<int, string>();

        public int Index { get; set; }
        public IExportFact Fact { get; set; }
    }
}
