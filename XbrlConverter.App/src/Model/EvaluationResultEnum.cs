namespace XbrlConverter.Enums
{
    /// <summary>
    /// Представляет результат срабатывания правила или утвержения
    /// </summary>
    public enum EvaluationResultEnum
    {
        /// <summary>
        /// Правило удовлетворено или утверждение подтверждено
        /// </summary>
        Satisfied,

        /// <summary>
        /// Правило не удовлетворено или утверждение не подтверждено
        /// </summary>
        NotSatsified,

        /// <summary>
        /// Правило пропущено или утверждение не проверялось
        /// </summary>
        NotEvaluated
    }
}
