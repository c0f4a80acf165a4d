/*
 * Progress snapshot read as JSON from the checker's /xbrl-csv/progress endpoint; ReceiveLogRecords
 * keeps it in Progress, stops on COMPLETED or INTERRUPTED, and compares ErrorsCount with the
 * configured error limit.
 */
namespace XbrlConverter.XbrlCsv
{
    public class ProgressStatus
    {
        public string CurrentPackageId { get; set; }
        public string CurrenttableId { get; set; }
        public int TablesRemain { get; set; }
        public int TotalTablesChecked { get; set; }
        public int TableRowsRaname { get; set; }
        public int TableRowsChecked { get; set; }
        public int TotalRowsRemain { get; set; }
        public int TotalRowsChecked { get; set; }
        public int ErrorsCount { get; set; }

        public ProgressStatusEnum Status { get; set; }
    }
}
