/*
 * One entry read as JSON from the checker's /xbrl-csv/log endpoint, plus three shared instances
 * with all fields unset that ReceiveLogRecords enqueues as the last item: check finished, error
 * limit passed, or polling failed.
 */
namespace XbrlConverter.XbrlCsv
{
    public class LogRecord
    {
        public string TableId { get; set; }
        public string RowNumber { get; set; }
        public string ValueHeader { get; set; }
        public string AssertionName { get; set; }
        public string Message { get; set; }
        public bool TechMessage { get; set; }

        public static LogRecord CHECK_FINISHED_LOG_RECORD = new LogRecord();
        public static LogRecord MAX_ERRORS_EXCEEDED_LOG_RECORD = new LogRecord();
        public static LogRecord ERROR_LOG_RECORD = new LogRecord();
    }
}
