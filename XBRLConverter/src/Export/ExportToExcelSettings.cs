/*
 * Settings handed to each ExportToExcelController: the output folder, row and hierarchy-level
 * limits, context periods, the maximum role name length, the format and overwrite flags, and the
 * callback that replaces forbidden characters in file names.
 */
using System.Collections.Generic;
using XBRLConverter.Model;
using XBRLConverter.Helpers;

namespace XBRLConverter.Export
{
    public class ExportToExcelSettings
    {
        public string ExportFolder { get; set; }
        public int RowsMaxCount { get; set; }
        public int HierarchyLevelsMaxCount { get; set; }

        public ContextPeriod CurrentContextPeriod { get; set; }
        public ContextPeriod CurrentAdditionalContextPeriod { get; set; }
        public List<ContextPeriod> OtherContextPeriods { get; set; }
        public int ExportRoleNameMaxLength { get; set; }

        public bool UseFormat { get; set; }

        public bool Overwrite { get; set; } = false;

        public ReplaceForbiddenCharacters OnReplaceForbiddenCharacters { get; set; }
    }

}
