/*
 * Wraps a fixed XdmValue so it can be supplied wherever an IGetXdmValue is expected. One example
 * is the empty-string placeholders that EvaluateExpression binds.
 */
using Saxon.Api;
namespace XBRLConverter.Expression
{
    public class XPath2XdmValueAdapter : IGetXdmValue
    {
        private XdmValue _value;

        public XdmValue Value
        {
            set { _value = value; }
            get { return _value; }
        }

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
