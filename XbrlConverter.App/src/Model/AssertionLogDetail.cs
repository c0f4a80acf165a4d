using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Log;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model
{
    /// <summary>
    /// One variable of a checked assertion: the fact it was bound to and the report cell and
    /// tables that hold that fact.
    /// </summary>
    [ExcelTab("Связанные элементы")]
    public class AssertionLogDetail
    {
        private readonly IDataService data;
        private readonly MainViewModel mvm;
        private TableIndexerXbrlCell cellIndex;

        public AssertionLogDetail(IDataService data, MainViewModel mvm)
        {
            this.data = data;
            this.mvm = mvm;
        }

        public string AssertionId { get; set; }

        [ExcelColumn("Переменная", 150)]
        public string VariableName { get; set; }

        [ExcelColumn("Показатель", 300)]
        public string ConceptName { get; set; }

        [ExcelColumn("Период", 150)]
        public string Period { get; set; }

        [ExcelColumn("Аналитика", 300)]
        public string AnaliticalBreakdown { get; set; }

        [ExcelColumn("Значение", 150)]
        public string Value { get; set; }

        [ExcelColumn("Единица измерения", 100)]
        public string UnitName { get; set; }

        public LogConceptData LogConcept { get; set; }

        public LogContextData LogContext { get; set; }

        /// <summary>
        /// The key of the report cell holding the variable's fact, built the way TableCellValue
        /// builds its own; null without a concept or context.
        /// </summary>
        public TableIndexerXbrlCell CellIndex => cellIndex ??= GetCellIndex(false);

        /// <summary>
        /// The report tables holding the concept with these dimensions; null when none does.
        /// </summary>
        public List<AssertionLogTable> Tables
        {
            get
            {
                var key = GetCellIndex(true);
                if (key != null && data.ConceptContextToTableIndex.Index.TryGetValue(key, out HashSet<TableIndexerTable> tables))
                {
                    return tables.Select(t => new AssertionLogTable(t, mvm)).ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// With forTables the typed values and dates are left out, as the table index keys them.
        /// </summary>
        private TableIndexerXbrlCell GetCellIndex(bool forTables)
        {
            if (LogConcept == null || LogContext == null)
            {
                return null;
            }
            var builder = TableIndexerXbrlContext.Builder.Create();
            foreach (var axis in LogContext.ContextAxis)
            {
                var dimension = new XmlQualifiedName(axis.AxisConcept.ConceptName, axis.AxisConcept.ConceptNamespace);
                if (axis.AxisType == AxisTypeEnum.EXPLICIT)
                {
                    builder.AddDimensionMember(new DimensionExplicitMember(dimension, axis.AxisCoordinate.ConceptQname));
                }
                else
                {
                    builder.AddDimensionMember(new DimensionTypedMember(dimension, forTables ? "test" : axis.AxisCoordinate.Label));
                }
            }
            if (forTables)
            {
                return new TableIndexerXbrlCell(LogConcept.ConceptQname, builder.Build());
            }
            return new TableIndexerXbrlCell(LogConcept.ConceptQname, builder.Build(),
                LogContext.InstantDate ?? LogContext.StartDate, LogContext.EndDate);
        }
    }
}
