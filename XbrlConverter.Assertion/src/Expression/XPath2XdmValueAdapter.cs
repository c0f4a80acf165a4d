/*
 * Wraps a ready XdmValue so it can be passed wherever IGetXdmValue is expected; setting Value
 * changes what GetXdmValue returns afterwards.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Expression
{
    public class XPath2XdmValueAdapter : IGetXdmValue
    {
        XdmValue _value;

        public XdmValue Value
        {
            get { return _value; }
            set { _value = value; }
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
