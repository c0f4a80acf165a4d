/*
 * Row model for the first column of a period comparison export. TableHeader always returns the
 * same fixed caption, whatever header is passed to the constructor.
 */
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class PeriodCompareLogFirstColumnHeader
    {
        string tableHeader = null;
        public PeriodCompareLogFirstColumnHeader(string header)
        {
            Header = header;
        }

        public string Header { get; private set; }

        [ExcelColumn("Название показателя", 400)]
        public string TableHeader
        {
            get
            {
                tableHeader = "Название показателя";
                return tableHeader;
            }
        }

        public override string ToString()
        {
            return TableHeader;
        }
    }
}
