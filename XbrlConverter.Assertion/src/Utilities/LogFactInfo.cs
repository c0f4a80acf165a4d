namespace XbrlConverter.Assertion.Utilities
{
	public class LogFactInfo
	{
		/// <summary>
		/// Данные о концепции
		/// </summary>
		public LogConceptData Concept { get; set; }

		/// <summary>
		/// Данные о контексте
		/// </summary>
		public LogContextData Context { get; set; }

		/// <summary>
		/// Значение из поля value
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Референс к метке
		/// </summary>
		public string LabelRole { get; set; }

		/// <summary>
		/// Название юнита из атрибута
		/// </summary>
		public string UnitName { get; set; }

		/// <summary>
		/// Пустой конструктор
		/// </summary>
		public LogFactInfo()
		{
			// Concept and Context are created here, so nested fields of a new instance can be set
			// without null checks.
			Concept = new LogConceptData();
			Context = new LogContextData();
		}
	}
}
