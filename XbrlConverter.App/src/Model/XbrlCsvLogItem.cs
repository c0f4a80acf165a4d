/*
 * One entry of the XBRL-CSV check log, shaped for an Excel tab through the ExcelTab and
 * ExcelColumn attributes. TechMessage has no column attribute and only decides the text of the
 * derived MessageType column.
 */
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    [ExcelTab("Журнал проверки XBRL-CSV")]
    public class XbrlCsvLogItem
    {
        [ExcelColumn("Таблица", 200)]
        public string Table { get; set; }
        [ExcelColumn("Номер строки", 200)]
        public long? Row { get; set; }
        [ExcelColumn("Колонка", 200)]
        public string Column { get; set; }
        [ExcelColumn("Код контроля", 200)]
        public string AssertionId { get; set; }
        // Является ли запись технического уровня
        public bool TechMessage { get; set; }
        // Колонка «Тип сообщения»
        [ExcelColumn("Тип сообщения", 200)]
        public string MessageType { get { return (TechMessage ? "Техническое сообщение" : "Ошибка"); } }
        // Колонка «Сообщение»: текст ошибки (message)
        [ExcelColumn("Сообщение", 300)]
        public string Message { get; set; }
    }
}
