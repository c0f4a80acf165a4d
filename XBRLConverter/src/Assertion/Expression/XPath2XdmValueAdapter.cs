/*
 * Wraps a settable XdmValue so a fixed value can be bound as a variable; XPath2Expression uses it
 * to bind empty-string placeholders.
 */
using Saxon.Api;
using System.Resources;

namespace XBRLConverter.Assertion.Expression {
    public class XPath2XdmValueAdapter : IGetXdmValue {
        private XdmValue _value;
        public XdmValue Value {
            get {
                return _value;
            }
            set {
                _value = value;
            }
        } 

        public XPath2XdmValueAdapter(XdmValue value) {
            _value = value;
        }

        public XdmValue GetXdmValue() {
            return _value;
        }
    }
}
