/*
 * Binds a named value to an XPath variable. Unless BindAsSequence is set, only the first item of a
 * value with several items is passed on. The numeric subclass also runs the result through
 * TryConvertToDecimal.
 */
using Saxon.Api;
using System.Xml;
using XBRLConverter.Expression.Utilities;

namespace XBRLConverter.Expression
{
    public class XPath2ExpressionVariable : IExpressionVariable, IGetXdmValue
    {

        public XmlQualifiedName Name { get; set; }
        public bool BindAsSequence { get; set; } 
        public IGetXdmValue Value { get; set; }

        public XPath2ExpressionVariable(XmlQualifiedName name, IGetXdmValue value, bool bindAsSequence = false)
        {
            this.Name = name;
            this.Value = value;
            this.BindAsSequence = bindAsSequence;
        }

        public virtual XdmValue GetXdmValue()
        {
            var value = Value.GetXdmValue();
            // Example: for the sequence (3, 5, 7), only 3 is bound when BindAsSequence is false.
            // Empty values and single items pass through unchanged.
            if (! BindAsSequence && value.Count > 1)
            {
                var tmp = value.GetEnumerator();
                value = tmp.GetFirst<XdmItem>();
            }
            return value;
        }
    }

    internal class XPath2ExpressionVariableNumeric : XPath2ExpressionVariable
    {
        public XPath2ExpressionVariableNumeric(XmlQualifiedName name, IGetXdmValue value, bool bindAsSequence = false) : base(name,value, bindAsSequence)
        { }
        public override XdmValue GetXdmValue()
        {
            // The conversion applies after the first-item trimming in the base class.
            return base.GetXdmValue().TryConvertToDecimal();
        }
    }
}
