using System.Collections.Generic;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    /// <summary>
    /// One checked assertion in the assertion log, with its messages and the facts it used.
    /// </summary>
    [ExcelTab("Журнал проверки")]
    public class AssertionLogEntry
    {
        [ExcelColumn("Код проверки", 150)]
        public string AssertionId { get; set; }

        public Enums.EvaluationResultEnum EvaluationResult { get; set; }

        [ExcelColumn("Результат", 100)]
        public string EvaluationResultText { get; set; }

        public MessageSeverityEnum MessageSeverity { get; set; }

        [ExcelColumn("Уровень", 120)]
        public string MessageSeverityText { get; set; }

        public AssertionLogMessage Message { get; set; }

        [ExcelColumn("Сообщение", 500)]
        public string MessageText => Message?.Message;

        [ExcelColumn("Выражение", 300)]
        public string Test { get; set; }

        public List<AssertionLogMessage> Messages { get; set; }

        [ExcelNestedTab]
        public List<AssertionLogDetail> Details { get; set; }
    }
}
