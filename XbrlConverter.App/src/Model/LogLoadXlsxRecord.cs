using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    /// <summary>
    /// One row of the Excel load log: the sheet and cell of a value that was not loaded, and why.
    /// </summary>
    [ExcelTab("Журнал загрузки")]
    public class LogLoadXlsxRecord
    {
        [ExcelColumn("Лист", 250)]
        public string SheetName { get; set; }

        [ExcelColumn("Ячейка", 150)]
        public string CellAddress { get; set; }

        [ExcelColumn("Сообщение", 500)]
        public string Comment { get; set; }
    }
}
