/*
 * Provides the cell objects of the period comparison grid. PeriodCompareLogTables wraps the report
 * tables found for a fact and shows them as a table title. PeriodCompareLogFirstColumnHeader is
 * used as the header object of the first column; its text is fixed, while the header passed in is
 * kept separately in Header.
 */
using System.Collections.Generic;
using XbrlConverter.Model;
using XbrlConverter.Services;

namespace XbrlConverter.App.Model.PeriodCompare
{
    public class PeriodCompareLogTables
    {
        private string tableName;
        
        [ExcelColumn("Заголовок таблицы", 400)]
        /// <summary>
        /// Возвращает заголовок таблицы
        /// </summary>
        public string TableName
        {
            get
            {
                // The title is worked out on the first read and cached. With a null Tables list it
                // stays empty.
                if (tableName == null)
                {
                    tableName = "";
                    if (Tables != null)
                    {
                        // Every table overwrites the title, so the result is the name of the last
                        // table in the list. For tables named A and B the title is B.
                        foreach (var item in Tables)
                        {
                            tableName = item.Name;
                        }
                    }
                }
                return tableName;
            }
        }

        /// <summary>
        /// Returning the title gives the cell text wherever this object is shown through ToString.
        /// </summary>
        public override string ToString()
        {
            return TableName;
        }

        public List<AssertionLogTable> Tables { get; private set; }

        /// <summary>
        /// The list may be null; TableName then returns "".
        /// </summary>
        public PeriodCompareLogTables(List<AssertionLogTable> tables)
        {
            Tables = tables;
        }
    }

    /// <summary>
    /// Класс для вывода первой колонки всегда
    /// </summary>
    public class PeriodCompareLogFirstColumnHeader
    {
        private string tableHeader;

        [ExcelColumn("Название показателя", 400)]
        /// <summary>
        /// Возвращает заголовок таблицы
        /// </summary>
        public string TableHeader
        {
            get
            {
                // The same fixed text is returned on every read, whatever header was passed to the
                // constructor.
                tableHeader = "Название показателя";
                return tableHeader;
            }
        }

        /// <summary>
        /// Shows the fixed title, not Header.
        /// </summary>
        public override string ToString()
        {
            return TableHeader;
        }

        /// <summary>
        /// Holds the header text passed in by the creator, for example
        /// LogTableHeaderManager.VariableLabelHeader.
        /// </summary>
        public string Header
        {
            get;
            private set;
        }

        public PeriodCompareLogFirstColumnHeader(string header)
        {
            Header = header;
        }
    }
}
