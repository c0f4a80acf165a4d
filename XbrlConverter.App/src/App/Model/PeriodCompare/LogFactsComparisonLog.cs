/*
 * Holds the rows of a period comparison, one per fact, together with the number of compared
 * periods, a label for each period and a separate list of facts that are missing from another
 * period, and turns the rows into grid data. Period index 0 is the current report, and indexes 1
 * to PeriodsCount - 1 are the compared periods, both in Periods and in each row's Value array.
 * Both conversions build the same column layout. For each row they first link concept and axis
 * labels from the taxonomy of the data service, then read descriptions, dates and values, and
 * finally look up report tables that contain the fact through indexes held by the data service.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.App.Model.PeriodCompare
{
    public class LogFactsComparisonLog : List<LogFactsComparisonResult>
    {
        /// <summary>
        /// Возвращает количество периодов для которых строился журнал сравнения значений
        /// </summary>
        public int PeriodsCount { get; internal set; }
        /// <summary>
        /// Возвращает сведения для разных периодов для которых строился журнал сравнения значений
        /// </summary>
        public LogPeriodData[] Periods { get; }
        /// <summary>
        /// Перечень значений фактов, которые отсутствют в другом периоде
        /// </summary>
        public List<LogFactsComparisonResult> AbsentFacts { get; }

        /// <summary>
        /// PeriodsCount counts the current report as well, so 3 means the report plus two compared
        /// periods.
        /// </summary>
        public LogFactsComparisonLog(int periodsCount)
        {
            AbsentFacts = new List<LogFactsComparisonResult>();
            PeriodsCount = periodsCount;
            Periods = new LogPeriodData[PeriodsCount];
            // Every slot is filled with an empty LogPeriodData, so the conversions can read Label
            // without checking for a null entry.
            for (int i = 0; i < PeriodsCount; i++)
            {
                Periods[i] = new LogPeriodData();
            }
        }
        /// <summary>
        /// Поиск информации об отсутствующем факте по факту из основного периода
        /// </summary>
        public LogFactsComparisonResult FindAbsentFact(Fact modelFact)
        {
            // A linear scan that returns the first entry whose base fact has the same Metric
            // (compared with ==) and an equal Context. It returns null when no entry matches.
            foreach (LogFactsComparisonResult absentFact in AbsentFacts)
            {
                if (absentFact.baseFact.Metric == modelFact.Metric && absentFact.baseFact.Context.Equals(modelFact.Context))
                {
                    return absentFact;
                }
            }
            return null;
        }

        /// <summary>
        /// Конвертация журнал сравнения значений в таблицу DataTable
        /// </summary>
        public DataTable ConvertToDataTable(IDataService data, MainViewModel mvm)
        {
            DataTable dt = new DataTable();
            // Columns for PeriodsCount = 3: 0 is the label, 1 is the report period, 2 and 3 are
            // the compared period dates, 4 is the context description, 5 is the current value, 6
            // and 7 are the compared values, and 8 holds the tables. That makes 2 * PeriodsCount +
            // 3 columns. The row indexes below must follow the same order.
            dt.Columns.Add(new DataColumn(LogTableHeaderManager.VariableLabelHeader, typeof(string)));
            dt.Columns.Add(new DataColumn(LogTableHeaderManager.ReportPeriodHeader, typeof(string)));
            // Starts at 1 because period 0 is the current report, which already has its own
            // column. A blank label falls back to a numbered header.
            for (int i = 1; i < PeriodsCount; i++)
            {
                dt.Columns.Add(new DataColumn(!String.IsNullOrWhiteSpace(Periods[i].Label) ? Periods[i].Label : $"Сравнительный период {i}", typeof(string)));
            }
            dt.Columns.Add(new DataColumn(LogTableHeaderManager.ContextDescriptionHeader, typeof(string)));
            dt.Columns.Add(new DataColumn(LogTableHeaderManager.ReportPeriodValueHeader, typeof(string)));
            for (int i = 1; i < PeriodsCount; i++)
            {
                dt.Columns.Add(new DataColumn(!string.IsNullOrWhiteSpace(Periods[i].Label) ? $"Значение, за период \"{Periods[i].Label}\"" : $"Значение соответствующее сравнительному периоду {i}", typeof(string)));
            }
            dt.Columns.Add(new DataColumn(LogTableHeaderManager.TableHeader, typeof(List<AssertionLogTable>)));
            // Each row is built inside its own try block. A row that throws, for example when an
            // item's Value array is shorter than PeriodsCount, is printed to the console and left
            // out, and the remaining rows are still built.
            foreach (LogFactsComparisonResult item in this)
            {
                try
                {
                    DataRow row = dt.NewRow();
                    // Labels are linked before GetBestDescription is called, so the description
                    // can use the taxonomy label for the row's label role.
                    LogUtilities.LinkConceptLabel(item.Сoncept, item.LabelRole, data.TaxonomyInfo.Taxonomy);
                    row[0] = item.Сoncept.GetBestDescription();
                    row[1] = item.Сontext.GetTimeAsSimpleString();
                    for (int i = 1; i < PeriodsCount; i++)
                    {
                        // Compared period i lands in column 1 + i, right after the report period
                        // in column 1.
                        row[1 + i] = FactDateToString(item.Value[i].FirstDate, item.Value[i].SecondDate);
                    }
                    LogUtilities.LinkContextConceptLabels(item.Сontext, data.TaxonomyInfo.Taxonomy);
                    // 1 + PeriodsCount is the first column after the last date column, which is 1
                    // + (PeriodsCount - 1).
                    row[1 + PeriodsCount] = item.Сontext.GetDimensionsDescription();
                    // Missing values are written as an empty string rather than null.
                    row[2 + PeriodsCount] = !String.IsNullOrEmpty(item.Value[0].Value) ? item.Value[0].Value : "";
                    for (int i = 1; i < PeriodsCount; i++)
                    {
                        row[2 + PeriodsCount + i] = !String.IsNullOrEmpty(item.Value[i].Value) ? item.Value[i].Value : "";
                    }
                    List<AssertionLogTable> tables = null;
                    // Tables are looked up only when the row has a fact in the current report.
                    // Otherwise the cell stays null.
                    if (item.currentReportFact != null)
                    {
                        tables = GetTables(item.Сoncept, item.Сontext, data, mvm);
                    }
                    // 2 + 2 * PeriodsCount is the last column. For PeriodsCount = 3 that is column
                    // 8.
                    row[2 + 2 * PeriodsCount] = tables;
                    dt.Rows.Add(row);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return dt;
        }

        /// <summary>
        /// Конвертация журнал сравнения значений в список строк и колонки таблицы
        /// </summary>
        public List<List<object>> ConvertToDataTable(IDataService data, MainViewModel mvm, out List<DataGridColumn> columns)
        {
            // The grid version returns each row as a list of cells and produces the columns
            // through the out parameter. Each column binds to a position in the row list.
            List<List<object>> items = new List<List<object>>();
            columns = new List<DataGridColumn>();

            // colIdx gives each column the next list index in the order the columns are added. The
            // row.Add calls below must add cells in exactly that order.
            int colIdx = 0;

            // The first header is a PeriodCompareLogFirstColumnHeader object instead of a string.
            columns.Add(new DataGridTextColumn() { Header = new PeriodCompareLogFirstColumnHeader(LogTableHeaderManager.VariableLabelHeader), Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Binding = new Binding($"[{colIdx++}]") });
            columns.Add(new DataGridTextColumn() { Header = LogTableHeaderManager.ReportPeriodHeader, Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Binding = new Binding($"[{colIdx++}]") });

            for (int i = 1; i < PeriodsCount; i++)
            {
                columns.Add(new DataGridTextColumn() { Header = !String.IsNullOrWhiteSpace(Periods[i].Label) ? Periods[i].Label : $"Сравнительный период {i}", Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Binding = new Binding($"[{colIdx++}]") });
            }

            columns.Add(new DataGridTextColumn() { Header = LogTableHeaderManager.ContextDescriptionHeader, Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Binding = new Binding($"[{colIdx++}]") });
            columns.Add(new DataGridTextColumn() { Header = LogTableHeaderManager.ReportPeriodValueHeader, Width = new DataGridLength(250, DataGridLengthUnitType.Pixel), Binding = new Binding($"[{colIdx++}]") });

            for (int i = 1; i < PeriodsCount; i++)
            {
                columns.Add(new DataGridTextColumn() { Header = !string.IsNullOrWhiteSpace(Periods[i].Label) ? $"Значение, за период \"{Periods[i].Label}\"" : $"Значение соответствующее сравнительному периоду {i}", Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Binding = new Binding($"[{colIdx++}]") });
            }

            // The index is copied to a local so the cell template's binding keeps pointing at the
            // last position, which holds the PeriodCompareLogTables cell.
            int lastColIdx = colIdx++;

            // The tables column uses a template: each cell is a ContentControl whose content is
            // bound to the row's last entry.
            columns.Add(new DataGridTemplateColumn()
            {
                Header = LogTableHeaderManager.TableHeader,
                Width = new DataGridLength(200, DataGridLengthUnitType.Pixel),

                CellTemplate = new FuncDataTemplate<object>((value, namescope) =>
                new Avalonia.Controls.ContentControl
                {
                    [!Avalonia.Controls.ContentControl.ContentProperty] = new Binding($"[{lastColIdx}]"),
                })
            });

            // As in the DataTable version, a row that throws is printed to the console and
            // skipped.
            foreach (LogFactsComparisonResult item in this)
            {
                try
                {
                    List<object> row = new List<object>();

                    LogUtilities.LinkConceptLabel(item.Сoncept, item.LabelRole, data.TaxonomyInfo.Taxonomy);
                    row.Add(item.Сoncept.GetBestDescription());
                    row.Add(item.Сontext.GetTimeAsSimpleString());

                    for (int i = 1; i < PeriodsCount; i++)
                    {
                        row.Add(FactDateToString(item.Value[i].FirstDate, item.Value[i].SecondDate));
                    }
                    LogUtilities.LinkContextConceptLabels(item.Сontext, data.TaxonomyInfo.Taxonomy);
                    row.Add(item.Сontext.GetDimensionsDescription());
                    row.Add(!string.IsNullOrEmpty(item.Value[0].Value) ? item.Value[0].Value : "");
                    for (int i = 1; i < PeriodsCount; i++)
                    {
                        row.Add(!string.IsNullOrEmpty(item.Value[i].Value) ? item.Value[i].Value : "");
                    }
                    // A null cell is added when there is no current report fact, so the row keeps
                    // the same length as the column list.
                    PeriodCompareLogTables tables = null;

                    if (item.currentReportFact != null)
                    {
                        tables = new PeriodCompareLogTables(GetTables(item.Сoncept, item.Сontext, data, mvm));
                    }

                    row.Add(tables);

                    items.Add(row);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            return items;
        }

        /// <summary>
        /// Методы для создания дополнительных таблиц по значениям факта из журнала
        /// </summary>
        private List<AssertionLogTable> GetTables(LogConceptData concept, LogContextData context, IDataService data, MainViewModel mvm)
        {
            // Builds a context key from the row's stored axes, so the concept and context can be
            // found in the table index without the original XBRL context.
            TableIndexerXbrlContext.Builder builder = TableIndexerXbrlContext.Builder.Create();

            var qname = new System.Xml.XmlQualifiedName(concept.ConceptName, concept.ConceptNamespace);
            foreach (var item in context.ContextAxis)
            {
                var axisQname = new System.Xml.XmlQualifiedName(item.AxisConcept.ConceptName, item.AxisConcept.ConceptNamespace);
                DimensionMember member = null;
                // The axis type "explicitMember" is the value written by LogFactsComparisonResult.
                // Every other type is treated as a typed member.
                if (item.AxisType.Equals("explicitMember"))
                {
                    var coordinatQname = new System.Xml.XmlQualifiedName(item.AxisCoordinate.ConceptName, item.AxisCoordinate.ConceptNamespace);
                    member = new DimensionExplicitMember(axisQname, coordinatQname);
                }
                else
                {
                    member = new DimensionTypedMember(axisQname, "test"); //можно ничего не писать, т.к. нужно только для расчета хэша
                }
                builder.AddDimensionMember(member);
            }

            TableIndexerXbrlContext xbrlContext = builder.Build();
            TableIndexerXbrlCell xbrlCell = new TableIndexerXbrlCell(qname, xbrlContext);
            // The key is the concept QName together with the rebuilt context. Each table indexed
            // under that key becomes one AssertionLogTable.
            if (data.ConceptContextToTableIndex.Index.TryGetValue(xbrlCell, out HashSet<TableIndexerTable> tableIndexerTables))
            {
                return tableIndexerTables.Select(t => new AssertionLogTable(t, mvm)).ToList();
            }

            // Returns null, not an empty list, when the key is not in the index.
            return null;
        }

        /// <summary>
        /// Looks up tables by the fact's value key: its QName, context id and unit id, where a fact
        /// without a unit uses a null unit id.
        /// </summary>
        private List<AssertionLogTable> GetTables(Instance.Fact fact, IDataService data, MainViewModel mvm)
        {
            // Returns null when the context id, metric name or namespace is missing.
            if (fact.Context.Id != null && fact.Metric.Name != null && fact.Metric.Namespace != null)
            {
                string factName = fact.Metric.Name;
                // Only the part after the first colon is kept, so "prefix:local" becomes "local",
                // and the namespace comes from Metric.Namespace.
                string[] array = factName.Split(':');
                if (array.Length > 1) //запись без namespace, существует как вариант записи qname - просто формат имя тега:тег
                    factName = array[1];
                TableIndexerXbrlValue xbrlValue = new TableIndexerXbrlValue(new System.Xml.XmlQualifiedName(factName, fact.Metric.Namespace), fact.Context.Id, fact.Unit?.Id);
                if (data.ValueToTableIndex.Index.TryGetValue(xbrlValue, out HashSet<TableIndexerTable> tableIndexerTables))
                {
                    return tableIndexerTables.Select(t => new AssertionLogTable(t, mvm)).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// An instant gives one date in dd.MM.yyyy form, and a duration gives "start - end". With
        /// no first date the result is empty, even when a second date exists.
        /// </summary>
        private string FactDateToString(DateTime? firstDate, DateTime? secondDate)
        {
            string periodString = "";
            if (firstDate.HasValue)
            {
                periodString = firstDate.Value.ToString("dd.MM.yyyy");
                if (secondDate.HasValue)
                {
                    periodString += " - " + secondDate.Value.ToString("dd.MM.yyyy");
                }
            }
            return periodString;
        }
    }
}
