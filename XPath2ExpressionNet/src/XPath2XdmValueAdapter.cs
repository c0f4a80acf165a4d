/*
 * Wraps a ready XdmValue so it can be passed wherever an IGetXdmValue source is expected.
 */
using Saxon.Api;

namespace XPath2ExpressionNet
{
	public class XPath2XdmValueAdapter : IGetXdmValue
	{
		private XdmValue _value;
		public XdmValue Value { get { return _value; } set { _value = value; } }

		public XPath2XdmValueAdapter(XdmValue value)
		{
			_value = value;
		}
		public XdmValue GetXdmValue()
		{
			return _value;
		}
	}
}
