using System;

namespace XPath2ExpressionNet.Expression
{
	/// <summary>
	/// An error compiling or evaluating an XPath 2 expression, carrying the engine's message.
	/// </summary>
	public class XPath2Exception : Exception
	{
		public XPath2Exception(string message, Exception innerException) : base(message, innerException) { }
	}
}
