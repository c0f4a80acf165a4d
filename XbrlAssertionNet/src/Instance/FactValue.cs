/*
 * Wraps a computed XdmValue as a fact item; Value is the value's ToString text, with no link to
 * any element.
 */
using Saxon.Api;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Instance
{
    public class FactValue: IFactItem
    {
        private readonly XdmValue xdmValue;

        public FactValue(XdmValue xdmValue)
        {
            this.xdmValue = xdmValue;
        }

        public string Value => xdmValue.ToString();

        public XdmValue GetXdmValue()
        {
            return xdmValue;
        }
    }
}
