using System;

namespace XbrlConverter.Assertion
{
	/// <summary>
	/// Ошибка обработки XBRL
	/// </summary>
	public class XbrlException : Exception
	{
		public XbrlException(string message) : base(message) { }

		public XbrlException(string message, Exception innerException) : base(message, innerException) { }
	}
}
