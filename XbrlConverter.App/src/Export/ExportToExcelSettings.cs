using System.Collections.Generic;
using XbrlConverter.Model;

namespace XbrlConverter.Export
{
    /// <summary>
    /// настройки для экспорта в эксель
    /// </summary>
    public class ExportToExcelSettings
    {
        
        /// <summary>
        /// Target folder for the exported workbook.
        /// </summary>
        public string ExportFolder { get; set; }

        /// <summary>
        /// Максимальное количество строк в Excel
        /// при 2021 Excel 2013+: 1 048 576 строк; 16 384 столбца
        /// </summary>
        public int RowsMaxCount { get; set; }

        /// <summary>
        // иерархия, количество столбцов для показа в отчете
        /// </summary>
        public int HierarchyLevelsMaxCount { get; set; }

        /// <summary>
        /// Periods for the first value, the additional value and the remaining values of each fact.
        /// </summary>
        public ContextPeriod CurrentContextPeriod { get; set; }
        public ContextPeriod CurrentAdditionalContextPeriod { get; set; }
        public List<ContextPeriod> OtherContextPeriods { get; set; } 

        public int ExportRoleNameMaxLength { get; set; }

        /// <summary>
        /// Whether cells get the numeric formats; Overwrite controls replacing an existing file.
        /// </summary>
        public bool UseFormat { get; set; }
        public ReplaceForbiddenCharacters OnReplaceForbiddenCharacters { get; set; }
        public bool Overwrite { get; set; }
    }
}
