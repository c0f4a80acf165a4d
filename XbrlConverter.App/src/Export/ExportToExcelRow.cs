/*
 * One export row: its position, the fact it shows and its hierarchy labels keyed by level number;
 * the readonly dictionary can be filled but never replaced.
 */
using System.Collections.Generic;

namespace XbrlConverter.Export
{
    public class ExportToExcelRow
    {
        public int Index { get; set; }
        /// <summary>
        /// ячейки
        /// </summary>
        public IExportFact Fact { get; set; }
        /// <summary>
        /// иерархия
        /// </summary>
        public readonly Dictionary<int, string> HierarchyLevels = new Dictionary<int, string>();

    }
}
