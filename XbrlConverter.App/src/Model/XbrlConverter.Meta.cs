/*
 * Row shape for the CSV file tagged "context": a context ID, period, scheme and identifier, all
 * required, plus optional segment and scenario text.
 */
namespace XbrlConverter.Model
{
    [CsvFile("context")]
    public class XbrlCsvContext
    {
        /// <summary>
        /// Only this column passes explicit header text, "Context ID", which differs from the
        /// property name.
        /// </summary>
        [CsvColumn("Context ID", Required = true)]
        public string ContextID { get; set; }
        [CsvColumn(Required = true)]
        public string Period { get; set; }
        [CsvColumn(Required = true)]
        public string Scheme { get; set; }
        [CsvColumn(Required = true)]
        public string Identifier { get; set; }
        [CsvColumn()]
        public string Segment { get; set; }
        [CsvColumn()]
        public string Scenario { get; set; }
    }
}
