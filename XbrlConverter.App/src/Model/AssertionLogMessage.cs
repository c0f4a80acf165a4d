using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    /// <summary>
    /// One message of a checked assertion, as shown in the assertion log.
    /// </summary>
    [ExcelTab("Сообщения")]
    public class AssertionLogMessage
    {
        [ExcelColumn("Код проверки", 150)]
        public string AssertionId { get; set; }

        public MessageRoleEnum Role { get; set; }

        [ExcelColumn("Вид сообщения", 150)]
        public string RoleName { get; set; }

        [ExcelColumn("Язык", 50)]
        public string Lang { get; set; }

        [ExcelColumn("Сообщение", 500)]
        public string Message { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
