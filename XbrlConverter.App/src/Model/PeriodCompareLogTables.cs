/*
 * Row model that exposes a table caption for a period comparison export. The caption is taken from
 * the wrapped list of assertion log tables and is computed only once.
 */
using System.Collections.Generic;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class PeriodCompareLogTables
    {
        string tableName = null;

        public PeriodCompareLogTables(List<AssertionLogTable> tables)
        {
            Tables = tables;
        }

        public List<AssertionLogTable> Tables { get; private set; }

        [ExcelColumn("Заголовок таблицы", 400)]
        public string TableName
        {
            get
            {
                // Computed on first read and then cached, so later changes to the list are not
                // reflected.
                if (tableName == null)
                {
                    tableName = "";
                    if (Tables != null)
                        foreach (var table in Tables)
                        {
                            // The loop keeps overwriting the name, so the last table wins: tables
                            // named "A" then "B" give "B". A null or empty list gives "".
                            tableName = table.Name;
                        }
                }
                return tableName;
            }
        }

        public override string ToString()
        {
            return TableName;
        }
    }
}
