namespace XbrlConverter.Assertion.Utilities
{
	/// <summary>
	/// Данные о переменной-результате при вычислении утверждения
	/// </summary>
	public class LogAssertionVariableData:LogFactInfo
	{
		/// <summary>
		/// Имя переменной
		/// </summary>
		public string VariableName { get; set; }

		/// <summary>
		/// Пустой конструктор
		/// </summary>
		public LogAssertionVariableData()
		{
			// After construction Concept and Context always refer to new empty objects.
			Concept = new LogConceptData();
			Context = new LogContextData();
		}
	}
}
